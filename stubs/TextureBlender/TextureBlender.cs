// Stand-in for the maker's texture blending library (namespace fenvotro), which is not in the
// project: the members that TexturingTask uses. Blend lays the camera images side by side in an
// atlas and maps each face into the image of the camera that faces it best.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using OpenTK;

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

        /// <summary>
        /// width and height are the camera frame that the intrinsics are given for; each image is
        /// scaled from it. A face winds clockwise seen from its front. The faces come back in the
        /// same order with three UVs each (v counted from the bottom), and the texture as 24-bit
        /// rows from the bottom up. Returns null once cancelled. tempPath is not needed here.
        /// </summary>
        public FinishedObj Blend(int width, int height, Vector3f[] vertices, PolyFace[] faces, TextureData[] data, string tempPath)
        {
            // The images go in a grid of equal cells; the atlas width is kept a multiple of 4 so
            // its 24-bit rows have no padding.
            Image[] images = data.Select(d => Image.FromFile(d.ImageFile)).ToArray();
            Size[] sizes = images.Select(image => image.Size).ToArray();
            int columns = (int)Math.Ceiling(Math.Sqrt(data.Length)), cellWidth = sizes.Max(s => s.Width), cellHeight = sizes.Max(s => s.Height);
            int atlasWidth = (columns * cellWidth + 3) / 4 * 4, atlasHeight = (data.Length + columns - 1) / columns * cellHeight;
            var atlas = new Bitmap(atlasWidth, atlasHeight, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(atlas))
                for (int i = 0; i < data.Length; i++)
                    using (images[i])
                        g.DrawImage(images[i], new Rectangle(i % columns * cellWidth, i / columns * cellHeight, sizes[i].Width, sizes[i].Height));

            var frame = new Size(width, height);
            var result = new FinishedObj { faces = new PolyFace[faces.Length], uvs = new Vector3f[3 * faces.Length] };
            for (int f = 0; f < faces.Length; f++)
            {
                if (_cancelled) return null;
                PolyFace face = faces[f];
                Vector3[] corners = { V(vertices[face.aVertIndex]), V(vertices[face.bVertIndex]), V(vertices[face.cVertIndex]) };
                Vector3 normal = Vector3.Cross(corners[2] - corners[0], corners[1] - corners[0]).Normalized();
                Vector3 centre = (corners[0] + corners[1] + corners[2]) / 3;

                // Cameras that see the whole face come first, then the one it turns to most.
                int best = 0;
                float bestScore = float.MinValue;
                var pixels = new Vector2[3];
                for (int c = 0; c < data.Length; c++)
                {
                    bool inside = true;
                    for (int k = 0; k < 3; k++)
                        inside &= Project(data[c], frame, sizes[c], corners[k], out pixels[k]);
                    float score = Vector3.Dot(normal, (V(data[c].CameraPosition) - centre).Normalized()) + (inside ? 2 : 0);
                    if (score > bestScore)
                    {
                        bestScore = score;
                        best = c;
                    }
                }

                for (int k = 0; k < 3; k++)
                {
                    Project(data[best], frame, sizes[best], corners[k], out Vector2 p);
                    float u = best % columns * cellWidth + Math.Max(0, Math.Min(sizes[best].Width, p.X));
                    float v = best / columns * cellHeight + Math.Max(0, Math.Min(sizes[best].Height, p.Y));
                    result.uvs[3 * f + k] = new Vector3f { x = u / atlasWidth, y = 1 - v / atlasHeight };
                }
                result.faces[f] = new PolyFace
                {
                    aVertIndex = face.aVertIndex, bVertIndex = face.bVertIndex, cVertIndex = face.cVertIndex,
                    aUvIndex = 3 * f, bUvIndex = 3 * f + 1, cUvIndex = 3 * f + 2
                };
            }

            atlas.RotateFlip(RotateFlipType.Rotate180FlipX);
            BitmapData bits = atlas.LockBits(new Rectangle(0, 0, atlasWidth, atlasHeight), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            result.textureData = new byte[bits.Stride * atlasHeight];
            Marshal.Copy(bits.Scan0, result.textureData, 0, result.textureData.Length);
            atlas.UnlockBits(bits);
            atlas.Dispose();
            result.textureWidth = atlasWidth;
            result.textureHeight = atlasHeight;
            return result;
        }

        private static Vector3 V(Vector3f v) => new Vector3(v.x, v.y, v.z);

        /// <summary>
        /// The camera looks along its normal with image y down: x = normal x up, y = normal x x.
        /// The pixel is scaled from the frame to the image. Returns whether the point is in front
        /// of the camera and inside the image.
        /// </summary>
        private static bool Project(TextureData camera, Size frame, Size image, Vector3 point, out Vector2 pixel)
        {
            Vector3 z = V(camera.CameraNormal).Normalized();
            Vector3 x = Vector3.Cross(z, V(camera.CameraUp)).Normalized();
            Vector3 y = Vector3.Cross(z, x);
            Vector3 d = point - V(camera.CameraPosition);
            float depth = Vector3.Dot(z, d);
            pixel = new Vector2((camera.fx * Vector3.Dot(x, d) / depth + camera.cx) * image.Width / frame.Width,
                (camera.fy * Vector3.Dot(y, d) / depth + camera.cy) * image.Height / frame.Height);
            return depth > 0 && pixel.X >= 0 && pixel.Y >= 0 && pixel.X <= image.Width && pixel.Y <= image.Height;
        }
    }
}
