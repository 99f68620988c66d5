using System;
using System.Linq;
using BrivaNix;
using FENVOTRO.Util.Primitives;
using SharpGL;
using Xunit;

namespace Tests
{
    public class ExportTests
    {
        [Fact]
        public void XYZCrossUploadsThreeColouredAxes()
        {
            var gl = new OpenGL();
            var cross = new XYZCross();
            cross.BindBuffers(gl);

            Assert.Equal(3, cross.LineCount);
            Assert.Equal(new float[] { 0, 0, 0, 30, 0, 0, 0, 0, 0, 0, 30, 0, 0, 0, 0, 0, 0, 30 }, gl.GetBufferData(1));
            Assert.Equal(new float[] { 1, 0, 0, 1, 1, 0, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 0, 0, 1, 1, 0, 0, 1, 1 }, gl.GetBufferData(2));
        }

        [Fact]
        public void CylinderRebuildsItsRingsWhenResized()
        {
            var gl = new OpenGL();
            var cylinder = new Cylinder(2, -1, 3, true);
            cylinder.BindBuffers(gl);
            cylinder.Radius = 5;
            cylinder.BindBuffers(gl);

            Assert.Equal(48, cylinder.LineCount);
            float[] vertices = gl.GetBufferData(1);
            Assert.Equal(48 * 2 * 3, vertices.Length);
            Assert.Equal(48 * 2 * 4, gl.GetBufferData(2).Length);
            for (int i = 0; i < vertices.Length; i += 3)
            {
                Assert.Equal(5, Math.Sqrt(vertices[i] * vertices[i] + vertices[i + 2] * vertices[i + 2]), 4);
                Assert.Contains(vertices[i + 1], new[] { -1f, 3f });
            }
            // One vertical edge a side: the third line of each step goes from bottom to top.
            Assert.Equal(16, Enumerable.Range(0, 48).Count(l => vertices[6 * l + 1] == -1 && vertices[6 * l + 4] == 3));
        }

        [Fact]
        public void BoundingBoxExtentsAreMaxMinusMin()
        {
            var box = new BoundingBox(new Point3D(1.5f, -2, 0), new Point3D(4, 1, -1));

            Assert.Equal(2.5f, box.Width);
            Assert.Equal(3, box.Height);
            Assert.Equal(-1, box.Depth);
        }
    }
}
