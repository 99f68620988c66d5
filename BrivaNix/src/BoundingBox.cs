/*
 * Stores a box as two corner points set once in the constructor and derives its size along each
 * axis by subtracting Min from Max.
 */
using FENVOTRO.Util.Primitives;

namespace BrivaNix
{
    public class BoundingBox
    {
        public BoundingBox(Point3D min, Point3D max)
        {
            this.Min = min;
            this.Max = max;
        }

        public Point3D Min
        {
            get
            {
                return this.min;
            }
            private set
            {
                this.min = value;
            }
        }

        public Point3D Max
        {
            get
            {
                return this.max;
            }
            private set
            {
                this.max = value;
            }
        }

        /// <summary>
        /// Gives the extent along x, for example 4 when Min.x is 1 and Max.x is 5; the constructor
        /// does not order the corners, so swapped corners give negative sizes.
        /// </summary>
        public float Width
        {
            get
            {
                return this.Max.x - this.Min.x;
            }
        }

        public float Height
        {
            get
            {
                return this.Max.y - this.Min.y;
            }
        }

        public float Depth
        {
            get
            {
                return this.Max.z - this.Min.z;
            }
        }

        private Point3D min;
        private Point3D max;
    }
}
