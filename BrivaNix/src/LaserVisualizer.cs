/*
 * Draws one or two laser point sets into a bitmap through a single native call. The points are
 * first copied into shared buffers. Every bitmap is then locked as 32-bit ARGB so its raw pixels
 * can be passed as Scan0 pointers. After the call returns, the buffers are released and then the
 * bitmaps are unlocked.
 */
using FENVOTRO.Util.Bevel;
using FENVOTRO.Util.Primitives;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BrivaNix
{
    public class LaserVisualizer
    {
        #region p/invoke
        [DllImport("BevelComponents.dll")]
        private static extern void LaserVisualizer_DrawPoints(int imageInOut_width, int imageInOut_height, IntPtr imageInOut_pixels,
                                                  bool rotateImage,
                                                  IntPtr laserPoints_1, int laserPoints_1_length,
                                                  IntPtr laserImg_1_pixels,
                                                  IntPtr laserPoints_2, int laserPoints_2_length,
                                                  IntPtr laserImg_2_pixels,
                                                  IntPtr laserImgAlt_1_pixels,
                                                  IntPtr laserImgAlt_2_pixels);
        #endregion

        /// <summary>
        /// imageLaserA and every optional image are locked with imageInOut's full rectangle, so
        /// each must be at least as large as imageInOut. rotateImage is always passed as false.
        /// </summary>
        public static void DrawPoints(Bitmap imageInOut, Position2D[] pointsl1, Bitmap imageLaserA,
            Position2D[] pointsl2 = null, Bitmap imageLaserB = null, Bitmap imageLaserAAlt = null, Bitmap imageLaserBAlt = null)
        {
            // pointsl1 is required; its buffer handle and Count are passed in every call shape.
            SharedBufferPosition2D sharedBufPoints1 = new SharedBufferPosition2D();
            sharedBufPoints1.Load(pointsl1);

            SharedBufferPosition2D sharedBufPoints2 = null;
            if (pointsl2 != null)
            {
                sharedBufPoints2 = new SharedBufferPosition2D();
                sharedBufPoints2.Load(pointsl2);
            }

            // Only width and height are passed, not stride; with 32bpp ARGB each row holds width ×
            // 4 bytes, e.g. 640 pixels give 2560 bytes.
            var fullSizeRect = new Rectangle(0, 0, imageInOut.Width, imageInOut.Height);
            // imageInOut is read as well as written, so its pixels come with the lock.
            var bdata = imageInOut.LockBits(fullSizeRect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            // The laser images are locked read-only; an image in another pixel format is converted
            // to 32bpp ARGB for the lock.
            var bdataLaserA = imageLaserA.LockBits(fullSizeRect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData bdataLaserB = null;
            if (imageLaserB != null)
                bdataLaserB = imageLaserB.LockBits(fullSizeRect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData bdataLaserAAlt = null;
            if (imageLaserAAlt != null)
                bdataLaserAAlt = imageLaserAAlt.LockBits(fullSizeRect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData bdataLaserBAlt = null;
            if (imageLaserBAlt != null)
                bdataLaserBAlt = imageLaserBAlt.LockBits(fullSizeRect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            // The call shape follows which images are present: laser B decides whether the second
            // point set is passed, and alternate A decides whether both alternates are. Passing
            // pointsl2 without imageLaserB leaves it unused; a missing pointsl2 or alternate B is
            // passed as empty.
            if (bdataLaserB == null)
                LaserVisualizer_DrawPoints(fullSizeRect.Width, fullSizeRect.Height, bdata.Scan0, false,
                    sharedBufPoints1.Handle, sharedBufPoints1.Count, bdataLaserA.Scan0, IntPtr.Zero, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            else if (bdataLaserAAlt == null)
                LaserVisualizer_DrawPoints(fullSizeRect.Width, fullSizeRect.Height, bdata.Scan0, false,
                    sharedBufPoints1.Handle, sharedBufPoints1.Count, bdataLaserA.Scan0, sharedBufPoints2?.Handle ?? IntPtr.Zero, sharedBufPoints2?.Count ?? 0, bdataLaserB.Scan0, IntPtr.Zero, IntPtr.Zero);
            else
                LaserVisualizer_DrawPoints(fullSizeRect.Width, fullSizeRect.Height, bdata.Scan0, false,
                    sharedBufPoints1.Handle, sharedBufPoints1.Count, bdataLaserA.Scan0, sharedBufPoints2?.Handle ?? IntPtr.Zero, sharedBufPoints2?.Count ?? 0, bdataLaserB.Scan0, bdataLaserAAlt.Scan0, bdataLaserBAlt?.Scan0 ?? IntPtr.Zero);

            // Buffers are released once the native call has returned, and before any bitmap is
            // unlocked.
            sharedBufPoints1.Release();
            if (sharedBufPoints2 != null)
                sharedBufPoints2.Release();

            // Unlocking a read-write lock writes the native changes back into imageInOut.
            imageInOut.UnlockBits(bdata);
            imageLaserA.UnlockBits(bdataLaserA);
            if (bdataLaserB != null)
                imageLaserB.UnlockBits(bdataLaserB);
            if (bdataLaserAAlt != null)
                imageLaserAAlt.UnlockBits(bdataLaserAAlt);
            if (bdataLaserBAlt != null)
                imageLaserBAlt.UnlockBits(bdataLaserBAlt);
        }
    }
}
