using OpenTK;

namespace BrivaNix
{
    /// <summary>
    /// A 30-unit axis marker at the origin.
    /// </summary>
    public class XYZCross : Lines
    {
        public XYZCross() : base(true)
        {
            // x axis red, y axis green, z axis blue
            float len = 30;
            AddLine(new Vector3(0, 0, 0), new Vector3(len, 0, 0), new Vector4(1, 0, 0, 1));
            AddLine(new Vector3(0, 0, 0), new Vector3(0, len, 0), new Vector4(0, 1, 0, 1));
            AddLine(new Vector3(0, 0, 0), new Vector3(0, 0, len), new Vector4(0, 0, 1, 1));
        }
    }
}
