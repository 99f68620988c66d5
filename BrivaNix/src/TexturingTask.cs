/*
 * Textures a mesh from the camera images stored with a set of point clouds. The constructor
 * registers the task with MFTaskManager. SetData must supply the mesh and clouds before Join,
 * which runs the whole job synchronously and then unregisters the task. Stop can cancel the work
 * through the shared TextureBlender. The job copies the mesh geometry into the blender's arrays
 * and writes each image as a JPEG, with its camera pose and intrinsics, into a temporary folder.
 * It then blends, writes per-face UVs and the resulting texture bitmap back into the mesh, and
 * deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using fenvotro;
using FENVOTRO.Util;
using FENVOTRO.Util.Primitives;

namespace BrivaNix
{
    public class TexturingTask : IMFTask
    {
        private IEnumerable<PointCloud> pointClouds;
        private Mesh mesh;
        private TextureBlender textureBlender;
        /// <summary>
        /// Set when Join starts, so from then on unregistration is left to Join's finally block.
        /// </summary>
        private bool stopped;

        public TexturingTask()
        {
            MFTaskManager.RegisterCurrentTask(this);
            textureBlender = new TextureBlender();
        }
        public void SetData(Mesh mesh, IEnumerable<PointCloud> pointClouds )
        {
            this.mesh = mesh;
            this.pointClouds = pointClouds;
        }

        public BrivaNixErrorCode Join()
        {
            // Because this is set before any work starts, a Stop that arrives during DoTexture
            // only cancels the blender and does not unregister the task itself.
            stopped = true;
            try
            {
                return DoTexture(mesh, pointClouds);
            }
            finally
            {
                // Unregistered even when DoTexture throws.
                textureBlender = null;
                MFTaskManager.UnregisterTask(this);
            }
        }


        public void Stop()
        {
            // The null check covers a Stop that comes after Join has finished and released the
            // blender.
            textureBlender?.CancelTexturing();
            if (!stopped)
                MFTaskManager.UnregisterTask(this);
        }
        
        /// <summary>
        /// Texture the mesh
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="pointClouds"></param>
        /// <returns></returns>
        private BrivaNixErrorCode DoTexture(Mesh mesh, IEnumerable<PointCloud> pointClouds)
        {
            // Cancellation is polled here, once per image, before blending and after blending, and
            // each check returns MFTask_TaskCancelled.
            if(textureBlender.IsCancelled()) return BrivaNixErrorCode.MFTask_TaskCancelled;

            string projectPath = ProjectManager.Instance.TempFolderPath;
            if (!Directory.Exists(projectPath)) return BrivaNixErrorCode.MFTask_TexturingFailed;
            // The folder name is appended directly to TempFolderPath, with no separator added.
            var tempPath = projectPath + "Temp";

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            else
            {
                Logger.Log("Path already exists", LogLevel.Error);
            }

            var vertexCount = mesh.VerticesCount;
            var verts = mesh.Vertices;
            var vertices = new Vector3f[vertexCount];
            for (var i = 0; i < vertexCount; i++)
            {
                vertices[i] = new Vector3f {x = verts[i].x, y = verts[i].y, z = verts[i].z};
            }

            var faceCount = mesh.FacesCount;
            var triangles = mesh.Faces;
            var faces = new PolyFace[faceCount];
            for (var i = 0; i < faceCount; i++)
            {
                // A and B are swapped, which reverses each triangle's winding for the blender; the
                // UV loop below reads b, a, c, which undoes the swap.
                faces[i] =
                    new PolyFace
                    {
                        aVertIndex = triangles[i].B.Index, bVertIndex = triangles[i].A.Index,
                        cVertIndex = triangles[i].C.Index
                    };
            }

            // Images from all clouds are concatenated in enumeration order, so index i picks the
            // same image for the bitmap, the file i.jpg and data[i]; pointClouds is enumerated
            // twice and must yield the same items both times.
            var rgbCount = pointClouds.Sum(pt => pt.AcquiredImagesCount);
            var actualImages = new List<ImageWithCameraInfo>();
            foreach (var pt in pointClouds)
            {
                actualImages.AddRange(pt.AcquiredImages);
            }

            var data = new TextureData[rgbCount];
            for (var i = 0; i < rgbCount; i++)
            {
                if(textureBlender.IsCancelled()) return BrivaNixErrorCode.MFTask_TaskCancelled;

                using var rgbImage = new Bitmap(actualImages[i].Width, actualImages[i].Height, PixelFormat.Format24bppRgb);
                var bitmapData = rgbImage.LockBits(new Rectangle(0, 0, rgbImage.Width, rgbImage.Height),
                    ImageLockMode.WriteOnly, rgbImage.PixelFormat);
                // The raw byte array is copied as-is into the locked 24-bit pixel buffer, so its
                // length and row layout must match that bitmap.
                System.Runtime.InteropServices.Marshal.Copy(actualImages[i].Image, 0, bitmapData.Scan0,
                    actualImages[i].Image.Length);
                rgbImage.UnlockBits(bitmapData);
                // Rotate180FlipX is equivalent to a vertical flip, turning the rows upside down
                // before saving; the finished texture gets the same flip.
                rgbImage.RotateFlip(RotateFlipType.Rotate180FlipX);
                rgbImage.Save(tempPath + "\\" + i + ".jpg", ImageFormat.Jpeg);

                data[i] = new TextureData
                {
                    CameraPosition = new Vector3f
                    {
                        x = actualImages[i].CameraPosition.X, y = actualImages[i].CameraPosition.Y,
                        z = actualImages[i].CameraPosition.Z
                    },
                    CameraNormal = new Vector3f
                    {
                        x = actualImages[i].CameraNormal.X, y = actualImages[i].CameraNormal.Y,
                        z = actualImages[i].CameraNormal.Z
                    },
                    CameraUp = new Vector3f
                    {
                        x = actualImages[i].CameraUp.X, y = actualImages[i].CameraUp.Y,
                        z = actualImages[i].CameraUp.Z
                    },
                    ImageFile = tempPath + "\\" + i + ".jpg",
                    fx = actualImages[i].Fx,
                    fy = actualImages[i].Fy,
                    cx = actualImages[i].Cx,
                    cy = actualImages[i].Cy,
                    k1 = actualImages[i].K1, k2 = actualImages[i].K2, p1 = actualImages[i].P1, p2 = actualImages[i].P2,
                    k3 = actualImages[i].K3, k4 = actualImages[i].K4, k5 = actualImages[i].K5, k6 = actualImages[i].K6
                };
            }

            if(textureBlender.IsCancelled()) return BrivaNixErrorCode.MFTask_TaskCancelled;

            FinishedObj bTexture;
            try
            {
                // If Blend throws, the temporary folder is deleted and TexturingFailed is
                // returned; a null result counts as cancellation and also deletes the folder.
                bTexture = textureBlender.Blend(1280, 960, vertices, faces, data, tempPath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                bTexture = null;
                DirectoryInfo di = new DirectoryInfo(tempPath);
                di.Delete(true);
                return BrivaNixErrorCode.MFTask_TexturingFailed;
            }

            if (bTexture == null)
            {
                DirectoryInfo di = new DirectoryInfo(tempPath);
                di.Delete(true);
                return BrivaNixErrorCode.MFTask_TaskCancelled;
            }

            if(textureBlender.IsCancelled()) return BrivaNixErrorCode.MFTask_TaskCancelled;

            // Each face fills six consecutive slots as x,y pairs; for example, face 2 writes
            // indices 12 to 17.
            var UVarray = new float[bTexture.uvs.Length * 2];
            for (var i = 0; i < bTexture.faces.Length; i++)
            {
                UVarray[6 * i] = bTexture.uvs[bTexture.faces[i].bUvIndex].x;
                UVarray[6 * i + 1] = bTexture.uvs[bTexture.faces[i].bUvIndex].y;
                UVarray[6 * i + 2] = bTexture.uvs[bTexture.faces[i].aUvIndex].x;
                UVarray[6 * i + 3] = bTexture.uvs[bTexture.faces[i].aUvIndex].y;
                UVarray[6 * i + 4] = bTexture.uvs[bTexture.faces[i].cUvIndex].x;
                UVarray[6 * i + 5] = bTexture.uvs[bTexture.faces[i].cUvIndex].y;
            }

            mesh.UpdateUVs(UVarray);

            var textureBitmap = new Bitmap(bTexture.textureWidth, bTexture.textureHeight, PixelFormat.Format24bppRgb);
            var bConvert = textureBitmap.LockBits(new Rectangle(0, 0, textureBitmap.Width, textureBitmap.Height), ImageLockMode.WriteOnly, textureBitmap.PixelFormat);
            System.Runtime.InteropServices.Marshal.Copy(bTexture.textureData, 0, bConvert.Scan0,
                bTexture.textureData.Length);
            textureBitmap.UnlockBits(bConvert);
            textureBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

            // The bitmap is handed to the mesh and is not disposed here.
            mesh.UpdateTexture(textureBitmap);

            DirectoryInfo directoryInfo = new DirectoryInfo(tempPath);
            directoryInfo.Delete(true);

            return BrivaNixErrorCode.No_Error;
        }
    }
}
