/*
 * Holds one grid cell: the indices of the points in it, its corner coordinates, selection flags
 * and a lazily cached center.
 */
using System.Collections.Generic;
using OpenTK;

namespace BrivaNix
{
    public class VoxelBlock
    {
        public List<int> PointIndicies = new List<int>();
        public Vector3 median;
        public VoxelBlock Match;
        public bool Overlapping;
        public bool UseForSelection;
        public Vector3 startCorner;
        public Vector3 endCorner;
        Vector3 center;  // optimization

        public VoxelBlock()
        {

        }

        public Vector3 Center
        {
            get
            {
                // A zero center marks "not yet computed", so corner changes made after the first
                // read are not reflected.
                if (center == Vector3.Zero)
                {
                    center = Vector3.Divide(startCorner + endCorner, 2);

                }
                return center;
            }
        }
    }
}
