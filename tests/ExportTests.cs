using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BrivaNix;
using FENVOTRO.Util.Primitives;
using SharpGL;
using Xunit;

namespace Tests
{
    [Collection("Engine")]
    public class ExportTests
    {
        private static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ExportTests")).FullName;

        // A unit square in z = 0 that faces +z, as two triangles; vertex 4 repeats vertex 0.
        private const string Square = "mesh square\nvertices 5\n0 0 0\n1 0 0\n1 1 0\n0 1 0\n0 0 0\nfaces 2\n0 1 2\n4 2 3\n";

        private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Dir, Guid.NewGuid().ToString())).FullName;

        /// <summary>
        /// A 64 x 48 camera image line, 3 bytes a pixel (B G R) and rows bottom up, of a camera
        /// on the z axis of the square, 2 away, with its intrinsics for the 1280 x 960 frame.
        /// </summary>
        private static string Image(float z, Func<int, int, Color> colour) =>
            FormattableString.Invariant($"image 64 48 0.5 0.5 {z} 0 0 {-Math.Sign(z)} 0 1 0 1600 1600 640 480 0 0 0 0 0 0 0 0 ") +
            string.Concat(from row in Enumerable.Range(0, 48) from column in Enumerable.Range(0, 64)
                          let c = colour(column, row) select $"{c.B:x2}{c.G:x2}{c.R:x2}") + "\n";

        private static void AssertColour(Color expected, Bitmap texture, Position2D[] uvs, params int[] corners)
        {
            float u = corners.Average(c => uvs[c].X), v = corners.Average(c => uvs[c].Y);
            Color found = texture.GetPixel((int)(u * texture.Width), (int)((1 - v) * texture.Height));
            Assert.True(Math.Abs(found.R - expected.R) + Math.Abs(found.G - expected.G) + Math.Abs(found.B - expected.B) < 100, $"{found} at ({u}, {v})");
        }

        [Fact]
        public void ExportMeshThreadedWritesEachFormat()
        {
            // What shows that vertex 4 was joined to vertex 0 (STL has no shared vertices).
            var formats = new[] { (ExportFileType.OBJ, "obj", "^v ", 4), (ExportFileType.PLY, "ply", "^element vertex 4$", 1),
                (ExportFileType.STL, "stl", "^facet normal 0 0 1$", 2), (ExportFileType.GLTF2, "gltf", "\"count\":4,\"type\":\"VEC3\"", 1),
                (ExportFileType.DAE, "dae", "count=\"4\" stride=\"3\"", 1) };
            // The project's second mesh is exported, not its first; its depth needs 9 significant digits.
            foreach (bool textured in new[] { false, true })
                BrivaNixTests.WithProject("mesh other\nvertices 3\n5 5 5\n6 5 5\n5 6 5\nfaces 1\n0 1 2\n" + Square.Replace(" 0\n", " -1227.56789\n") + (textured ? "uvs 5\n0 0\n1 0\n1 1\n0 1\n0 0\ntexture 2 2 " + new string('f', 32) + "\n" : ""), scene =>
                {
                    foreach (var (type, extension, pattern, count) in formats)
                    {
                        string folder = NewFolder(), path = Path.Combine(folder, "square." + extension);
                        FileExporter.ExportMeshThreaded(scene.Meshes[1], type, path);

                        string text = File.ReadAllText(path);
                        Assert.Equal(count, Regex.Matches(text, pattern, RegexOptions.Multiline).Count);
                        if (type == ExportFileType.OBJ)
                            Assert.Equal(scene.Meshes[1].Vertices.Take(4).SelectMany(p => new[] { p.x, p.y, p.z }), File.ReadAllLines(path)
                                .Where(l => l.StartsWith("v ")).SelectMany(l => l.Split(' ').Skip(1).Select(n => float.Parse(n, CultureInfo.InvariantCulture))));
                        bool namesTexture = textured && type != ExportFileType.PLY && type != ExportFileType.STL;
                        Assert.Equal(namesTexture, File.Exists(Path.Combine(folder, "square.jpg")));
                        string material = type == ExportFileType.OBJ ? File.ReadAllText(Path.Combine(folder, "square.mtl")) : text;
                        Assert.Equal(namesTexture, material.Contains("square.jpg"));
                    }
                });
        }

        [Fact]
        public void ExportMeshThreadedFailsWithoutAMeshOrAFolder()
        {
            BrivaNixTests.WithProject("name empty\n", scene => Assert.Equal("No meshes to export.",
                Assert.Throws<Exception>(() => FileExporter.ExportMeshThreaded(null, ExportFileType.OBJ, Path.Combine(NewFolder(), "a.obj"))).Message));
            BrivaNixTests.WithProject(Square, scene => Assert.Equal("Export failed.",
                Assert.Throws<Exception>(() => FileExporter.ExportMeshThreaded(scene.Meshes[0], ExportFileType.STL, Path.Combine(Dir, "missing", "a.stl"))).Message));
        }

        [Fact]
        public void TexturingTaskTexturesTheMeshFromTheCameraThatFacesIt()
        {
            // Behind the square a grey view; in front the upper left of the view is red and the
            // lower right blue (the upper half is the second half of the rows). A third face, the back
            // of the first, shares its three vertices and takes the grey view.
            string cloud = "cloud scan\npoints 1\n0 0 0 0\n" + Image(-2, (column, row) => Color.Gray) +
                Image(2, (column, row) => row >= 24 && column < 32 ? Color.Red : row < 24 && column >= 32 ? Color.Blue : Color.Lime);
            BrivaNixTests.WithProject(Square.Replace("faces 2", "faces 3") + "2 1 0\n" + cloud, scene =>
            {
                Mesh mesh = scene.Meshes[0];
                var stopped = new TexturingTask();
                stopped.SetData(mesh, scene.PointClouds);
                stopped.Stop();
                Assert.Equal(BrivaNixErrorCode.MFTask_TaskCancelled, stopped.Join());
                Assert.False(mesh.HasTexture);

                var task = new TexturingTask();
                task.SetData(mesh, scene.PointClouds);
                Assert.Equal(BrivaNixErrorCode.No_Error, task.Join());
                Assert.True(mesh.HasTexture);
                mesh.GetTexture(out Bitmap texture);
                Position2D[] uvs = mesh.UVs;
                Assert.All(uvs, uv => Assert.True(uv.X >= 0 && uv.X <= 1 && uv.Y >= 0 && uv.Y <= 1));
                AssertColour(Color.Blue, texture, uvs, 0, 1, 2);
                AssertColour(Color.Red, texture, uvs, 4, 2, 3);
                AssertColour(Color.Gray, texture, uvs, 5, 6, 7);
            });
        }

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
