// Stand-in for the maker's texture blending library (namespace fenvotro), which is not in the
// project: the members that TexturingTask uses.
using System;

namespace fenvotro
{
    public struct Vector3f
    {
        public float x, y, z;
    }

    public struct PolyFace
    {
        public int aVertIndex, bVertIndex, cVertIndex;
        public int aUvIndex, bUvIndex, cUvIndex;
    }

    public class TextureData
    {
        public Vector3f CameraPosition, CameraNormal, CameraUp;
        public string ImageFile;
        public float fx, fy, cx, cy;
        public float k1, k2, p1, p2, k3, k4, k5, k6;
    }

    public class FinishedObj
    {
        public Vector3f[] uvs;
        public PolyFace[] faces;
        public int textureWidth, textureHeight;
        public byte[] textureData;
    }

    public class TextureBlender
    {
        private volatile bool _cancelled;

        public void CancelTexturing() { _cancelled = true; }

        public bool IsCancelled() { return _cancelled; }

        public FinishedObj Blend(int width, int height, Vector3f[] vertices, PolyFace[] faces, TextureData[] data, string tempPath)
        {
            throw new NotImplementedException();
        }
    }
}
