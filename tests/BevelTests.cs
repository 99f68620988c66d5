/*
 * Checks the laser-line steps on small frames built in memory: finding peaks and refining them to
 * sub-pixel positions in raw buffers of 3 bytes a pixel, normals from three neighbouring slices,
 * laser removal across a frame sequence, the frame size the engine records, and OBJ and MTL
 * output. Each expected value is traced from the input that the test builds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using FENVOTRO.Util.Bevel;
using FENVOTRO.Util.Primitives;
using Xunit;

namespace Tests
{
    // The frame size is the engine's global state: these tests run one at a time in this class.
    public class BevelTests
    {
        /// <summary>
        /// Width in pixels of the raw buffers that Paint fills; a row is W * 3 bytes with no
        /// padding.
        /// </summary>
        private const int W = 20;

        [Fact]
        public void LaserPointsFollowADrawnLineAndNoneOnADimFrame()
        {
            // Row y gets one grey 200 pixel at x = 5 + y, a diagonal with one clear maximum in
            // each row.
            var pixels = new byte[W * 3 * 6];
            for (int y = 0; y < 6; y++)
                Paint(pixels, 5 + y, y, 200);

            var points = Laser.GetLaserPointsVertical(pixels, W, 6);

            Assert.Equal(new float[] { 5, 6, 7, 8, 9, 10 }, points.Select(p => p.X));
            Assert.Equal(new float[] { 0, 1, 2, 3, 4, 5 }, points.Select(p => p.Y));

            // A vertical line of grey 40 is expected to give no points at all.
            var dim = new byte[W * 3 * 6];
            for (int y = 0; y < 6; y++)
                Paint(dim, 5, y, 40);
            Assert.Empty(Laser.GetLaserPointsVertical(dim, W, 6));
        }

        [Fact]
        public void BlaisRiouxMovesEachMaximumTowardTheLineCentre()
        {
            // Row 0's line is centred at 11.37, right of its maximum 11; row 1's at 11.63, left of 12.
            var pixels = new byte[W * 3 * 2];
            byte[] profile = { 100, 200, 180, 60 };
            for (int i = 0; i < 4; i++)
            {
                Paint(pixels, 10 + i, 0, profile[i]);
                // Row 1 mirrors row 0 about x = 11.5, so its maximum is at 12 and its expected
                // centre 11.63 is 23 - 11.37.
                Paint(pixels, 13 - i, 1, profile[i]);
            }
            var maxima = Laser.GetLaserPointsVertical(pixels, W, 2);

            // The null entry is expected back as a point with NaN X; the other entries keep their
            // row as Y.
            var refined = Laser.BlaisRioux(new List<Position2D> { maxima[0], null, maxima[1] }, pixels, W, 2);

            Assert.Equal(11.37, refined[0].X, 2);
            Assert.True(float.IsNaN(refined[1].X));
            Assert.Equal(11.63, refined[2].X, 2);
            Assert.Equal(1, refined[2].Y);
        }

        [Fact]
        public unsafe void NormalsAreTurnedTowardTheCamera()
        {
            // Each slice is two points at y = 0 and 1 with z = 0, so all lie in the plane z = 0
            // and any normal can only point along z.
            float[] left = { -1, 0, 0, -1, 1, 0 }, center = { 0, 0, 0, 0, 1, 0 }, right = { 1, 0, 0, 1, 1, 0 };
            var normals = new float[6];
            foreach (float z in new[] { 5f, -5f })
            {
                var camera = new[] { 0, 0, z };
                // fixed pins the arrays for the pointer call; 2 is the number of points in each
                // slice.
                fixed (float* l = left, c = center, r = right, cam = camera, n = normals)
                    Laser.EstimateNormalsForSlice(2, l, c, r, cam, n);
                // With the camera at z = 5 both normals are expected to be (0, 0, 1); at z = -5
                // both flip to (0, 0, -1).
                Assert.Equal(new[] { 0, 0, Math.Sign(z), 0, 0, Math.Sign(z) }, normals.Select(v => (int)Math.Round(v)));
            }
        }

        [Fact]
        public void LaserRemovalTakesTheLineFromTheOtherFrames()
        {
            // 5 pixels are 15 bytes a row, padded to 16. Frame f has its line at x = f + 1, red and
            // darker than the grey in blue, so a minimum over its own frame would give blue 40.
            var remover = LaserRemover.Create();
            // Three 5 by 3 frames, of which only frames 0 and 2 are asked for, so two textures are
            // expected.
            LaserRemover.Initialize(remover, 5, 3, 3, new List<int> { 0, 2 }, IntPtr.Zero, IntPtr.Zero);
            for (int f = 0; f < 3; f++)
            {
                using (var frame = new Bitmap(5, 3, PixelFormat.Format24bppRgb))
                {
                    for (int x = 0; x < 5; x++)
                        for (int y = 0; y < 3; y++)
                            frame.SetPixel(x, y, x == f + 1 ? Color.FromArgb(255, 40, 40) : Color.FromArgb(50 + 2 * f, 50 + 2 * f, 50 + 2 * f));
                    LaserRemover.ProcessNewFrame(remover, frame, IntPtr.Zero, IntPtr.Zero);
                }
            }
            Assert.Equal(5, Calibration.Calibration_FrameWidth());
            Assert.Equal(3, Calibration.Calibration_FrameHeight());

            var textures = LaserRemover.GetLaserlessFrames(remover);
            LaserRemover.Delete(remover);

            // Blue of one row: at x = 1 frame 0 expects 52, the smaller grey of frames 1 and 2
            // there; at x = 3 frame 2 expects 50, frame 0's grey; other pixels keep their frame's
            // own grey.
            int[][] expected = { new[] { 50, 52, 50, 50, 50 }, new[] { 54, 54, 54, 50, 54 } };
            Assert.Equal(2, textures.Count);
            for (int t = 0; t < 2; t++)
                for (int y = 0; y < 3; y++)
                    Assert.Equal(expected[t], Enumerable.Range(0, 5).Select(x => (int)textures[t].GetPixel(x, y).B));
        }

        [Fact]
        public void LoadedFramesSetTheCalibratedFrameSize()
        {
            var buffer = new SharedBufferBitmap();
            buffer.Load(new[] { new Bitmap(7, 2, PixelFormat.Format24bppRgb), new Bitmap(7, 2, PixelFormat.Format24bppRgb) });
            // 7 by 2 is expected back from Calibration instead of the 5 by 3 that an earlier test
            // may have left.
            var frames = CameraPath.FramesVector_LoadFrames(buffer.Handle, buffer.Count, 7, 2);
            buffer.Release();
            LaserRemover.FramesVector_Delete(frames);

            Assert.Equal(7, Calibration.Calibration_FrameWidth());
            Assert.Equal(2, Calibration.Calibration_FrameHeight());
        }

        [Fact]
        public void ObjExportWritesFacesGroupedByTextureAndTheTextureNames()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // -1227.5625 is exact in a float, so the written text can be compared digit for digit.
            var vertices = new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(0, 1, 0), new Point3D(1, 1, -1227.5625f) };
            var first = new Triangle(0, 1, 2) { TextureIndex = 1 };
            first.A.UpdateUV(0.25f, 0.5f);
            // One face with texture 1 and a UV on its first corner, one with texture 0, and one
            // with no texture index set.
            var faces = new List<Triangle> { first, new Triangle(1, 3, 2) { TextureIndex = 0 }, new Triangle(0, 2, 3) };

            MeshExporter.ExportObj(vertices, faces, folder, "scan", new List<string> { "a.png", "b.png" });

            var obj = File.ReadAllLines(Path.Combine(folder, "scan.obj"));
            // With vertex and UV lines dropped, the face without a texture comes first with plain
            // 1-based indices, then each texture's faces under its usemtl; UV numbers follow the
            // list order, so the texture-1 face uses vt 1 to 3 and the texture-0 face vt 4 to 6.
            Assert.Equal(new[] { "mtllib scan.mtl", "f 1 3 4", "usemtl texture0", "f 2/4 4/5 3/6", "usemtl texture1", "f 1/1 2/2 3/3" },
                obj.Where(l => !l.StartsWith("v")));
            // obj[0] is the mtllib line and obj[1] to obj[4] are the four vertices, so obj[5] is
            // the first UV.
            Assert.Equal("v 1 1 -1227.5625", obj[4]);
            Assert.Equal("vt 0.25 0.5", obj[5]);
            Assert.Equal(new[] { "newmtl texture0", "map_Kd a.png", "newmtl texture1", "map_Kd b.png" },
                File.ReadAllLines(Path.Combine(folder, "scan.mtl")));
            Directory.Delete(folder, true);
        }

        // A grey pixel of the given value in a frame W pixels wide, 3 bytes a pixel.
        private static void Paint(byte[] pixels, int x, int y, byte value)
        {
            // The offset is (y * W + x) * 3; for x = 5, y = 1 that gives bytes 75 to 77.
            for (int c = 0; c < 3; c++)
                pixels[(y * W + x) * 3 + c] = value;
        }
    }
}
