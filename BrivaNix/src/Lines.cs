/*
 * Holds line segments as pairs of vertices, with one colour per vertex, and uploads them into two
 * OpenGL buffers for drawing. Adding or clearing marks the data dirty. BindBuffers creates the
 * buffers on first use, re-uploads both only when the data is dirty, and points the vertex and
 * colour arrays at them.
 */
using OpenTK;
using SharpGL;
using System;
using System.Collections.Generic;

namespace BrivaNix
{
    public abstract class Lines
    {
        /// <summary>
        /// Zero means not yet generated; GenBuffers never returns 0 as a buffer name.
        /// </summary>
        uint _VBOvertices, _VBOcolours;

        List<Vector3> m_vertices = new List<Vector3>();
        List<Vector4> m_colours = new List<Vector4>();
        /// <summary>
        /// Starts true so the first BindBuffers uploads data even for an empty set.
        /// </summary>
        bool m_dirtyRegion = true;

        bool m_visible;

        public Lines(bool visible)
        {
            Visible = visible;
        }

        public bool Visible
        {
            get
            {
                return m_visible;
            }
            set
            {
                m_visible = value;
            }
        }

        /// <summary>
        /// Fixed at 1 unless a subclass overrides it.
        /// </summary>
        public virtual float Width
        {
            get
            {
                return 1;
            }
        }

        protected void Clear()
        {
            m_vertices.Clear();
            m_colours.Clear();
            m_dirtyRegion = true;
        }

        /// <summary>
        /// The colour is stored once per endpoint, so both lists stay the same length with two
        /// entries per line.
        /// </summary>
        public void AddLine(Vector3 A, Vector3 B, Vector4 colour)
        {
            m_vertices.Add(A);
            m_vertices.Add(B);
            m_colours.Add(colour);
            m_colours.Add(colour);
            m_dirtyRegion = true;
        }

        public void AddLine(FENVOTRO.Util.Primitives.Point3D A, FENVOTRO.Util.Primitives.Point3D B, Vector4 colour)
        {
            m_vertices.Add(A.toVector3);
            m_vertices.Add(B.toVector3);
            m_colours.Add(colour);
            m_colours.Add(colour);
            m_dirtyRegion = true;
        }

        /// <summary>
        /// Each line adds two vertices, e.g. 6 vertices give 3 lines.
        /// </summary>
        public int LineCount
        {
            get
            {
                return m_vertices.Count / 2;
            }
        }

        private uint vbo_vertices(OpenGL gl)
        {
            if (_VBOvertices == 0)
            {
                uint[] vbos = new uint[1];
                gl.GenBuffers(1, vbos);
                _VBOvertices = vbos[0];
            }

            return _VBOvertices;
        }

        private uint vbo_colours(OpenGL gl)
        {
            if (_VBOcolours == 0)
            {
                uint[] vbos = new uint[1];
                gl.GenBuffers(1, vbos);
                _VBOcolours = vbos[0];
            }

            return _VBOcolours;
        }

        /// <summary>
        /// Packs data tightly: 2 lines give 4 vertices, so 12 floats at a 12-byte stride, plus 16
        /// colour floats at a 16-byte stride. Both pointers use offset 0 into the buffer bound just
        /// before them. The dirty flag is cleared only after both uploads, and the colour buffer is
        /// left bound.
        /// </summary>
        public void BindBuffers(OpenGL gl)
        {
            uint b = vbo_vertices(gl);
            gl.BindBuffer(OpenGL.GL_ARRAY_BUFFER, b);
            if (m_dirtyRegion)
            {
                List<float> buffer = new List<float>();
                m_vertices.ForEach(v =>
                {
                    buffer.Add(v.X);
                    buffer.Add(v.Y);
                    buffer.Add(v.Z);
                });
                gl.BufferData(OpenGL.GL_ARRAY_BUFFER, buffer.ToArray(), OpenGL.GL_DYNAMIC_DRAW);
            }
            gl.VertexPointer(3, OpenGL.GL_FLOAT, Vector3.SizeInBytes, IntPtr.Zero);

            b = vbo_colours(gl);
            gl.BindBuffer(OpenGL.GL_ARRAY_BUFFER, b);
            if (m_dirtyRegion)
            {
                List<float> buffer = new List<float>();
                m_colours.ForEach(v =>
                {
                    buffer.Add(v.X);
                    buffer.Add(v.Y);
                    buffer.Add(v.Z);
                    buffer.Add(v.W);
                });
                gl.BufferData(OpenGL.GL_ARRAY_BUFFER, buffer.ToArray(), OpenGL.GL_DYNAMIC_DRAW);
            }
            gl.ColorPointer(4, OpenGL.GL_FLOAT, Vector4.SizeInBytes, IntPtr.Zero);

            m_dirtyRegion = false;
        }
    }
}
