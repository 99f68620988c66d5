// Stand-in for SharpGL's OpenGL (a renderer binding, not served on NuGet): no drawing, only the
// calls that Lines makes. Each buffer keeps the data it was given, so a caller can read it back.
using System;
using System.Collections.Generic;

namespace SharpGL
{
    public class OpenGL
    {
        public const uint GL_ARRAY_BUFFER = 0x8892;
        public const uint GL_FLOAT = 0x1406;
        public const uint GL_DYNAMIC_DRAW = 0x88E8;

        private uint _lastBuffer;
        private readonly Dictionary<uint, uint> _boundBuffers = new Dictionary<uint, uint>();
        private readonly Dictionary<uint, float[]> _bufferData = new Dictionary<uint, float[]>();

        public void GenBuffers(int n, uint[] buffers)
        {
            for (int i = 0; i < n; i++)
                buffers[i] = ++_lastBuffer;
        }

        public void BindBuffer(uint target, uint buffer)
        {
            _boundBuffers[target] = buffer;
        }

        public void BufferData(uint target, float[] data, uint usage)
        {
            _bufferData[_boundBuffers[target]] = (float[])data.Clone();
        }

        public void VertexPointer(int size, uint type, int stride, IntPtr pointer)
        {
        }

        public void ColorPointer(int size, uint type, int stride, IntPtr pointer)
        {
        }

        /// <summary>
        /// The data last given to a buffer, or null.
        /// </summary>
        public float[] GetBufferData(uint buffer)
        {
            return _bufferData.TryGetValue(buffer, out float[] data) ? data : null;
        }
    }
}
