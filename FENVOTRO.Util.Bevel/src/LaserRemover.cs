/*
 * Drives a native laser-removal object through its life: Create returns a handle, Initialize gives
 * it frame sizes, texture indices and mesh and camera-path handles, ProcessNewFrame feeds it one
 * bitmap per call, GetLaserlessFrames copies its results into new bitmaps, and Delete frees it.
 * The handle is passed to every call and carries all state between them. Bitmaps are locked only
 * while a native call reads or writes their pixels.
 */
using FENVOTRO.Util.Primitives;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace FENVOTRO.Util.Bevel
{
	public static class LaserRemover
	{
		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern IntPtr LaserRemover_Create();

		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern void LaserRemover_Initialize(
			IntPtr laserRemover,
			int frameWidth,
			int frameHeight,
			int frameCount,
			IntPtr texturesIndices,
			int numberOfTextures,
			IntPtr mesh,
			IntPtr cameraPath);

		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern void LaserRemover_ProcessNewFrame(
			IntPtr laserRemover,
			IntPtr frameData,
			int width,
			int height,
			IntPtr mesh,
			IntPtr cameraPath);

		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern int LaserRemover_GetTextureCout(IntPtr laserRemover);

		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern IntPtr LaserRemover_GetLaserlessFramesPtr(IntPtr laserRemover);

		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern void LaserRemover_GetLaserlessFrames(IntPtr laserRemover, IntPtr result);

		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern void FramesVector_Delete(IntPtr frameVec);

		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern void LaserRemover_Delete(IntPtr laserRemover);

		public static IntPtr Create()
		{
			return LaserRemover_Create();
		}

		public static void Initialize(
			IntPtr laserRemover,
			int frameWidth,
			int frameHeight,
			int frameCount,
			List<int> texturesIndices,
			IntPtr mesh,
			IntPtr cameraPath)
		{
			var ptrTexturesIndices = new SharedBufferInt();
			// The texture indices are copied into an unmanaged int buffer whose handle and count
			// go to the native call, and that buffer is released right after, so it only lives for
			// that call.
			ptrTexturesIndices.Load(texturesIndices);

			// Initialize the PMD laser remover
			LaserRemover_Initialize(laserRemover, frameWidth, frameHeight, frameCount, ptrTexturesIndices.Handle, ptrTexturesIndices.Count, mesh, cameraPath);
			ptrTexturesIndices.Release();
		}

		public static void ProcessNewFrame(IntPtr laserRemover, Bitmap bmp, IntPtr mesh, IntPtr cameraPath)
		{
			Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
			// The bitmap is locked in its own pixel format with no conversion, so native code gets
			// the pixel layout as it is. Scan0 is valid only until UnlockBits, which is why
			// unlocking waits for the native call.
			BitmapData data = bmp.LockBits(rect, ImageLockMode.ReadWrite, bmp.PixelFormat);

			// Run one iteration of the PMD algorithm
			LaserRemover_ProcessNewFrame(laserRemover, data.Scan0, bmp.Width, bmp.Height, mesh, cameraPath);

			bmp.UnlockBits(data);
		}

		public static unsafe List<Bitmap> GetLaserlessFrames(IntPtr laserRemover)
		{
			// One output bitmap is made per texture the remover reports, and each is sized to the
			// calibrated frame width and height rather than to any input bitmap.
			int texturesCount = LaserRemover_GetTextureCout(laserRemover);

			int w = Calibration.Calibration_FrameWidth();
			int h = Calibration.Calibration_FrameHeight();

			IntPtr[] buffers;
			BitmapData[] bmpData;
			Rectangle rect = new Rectangle(0, 0, w, h);
			List<Bitmap> images = new List<Bitmap>();
			for (int i = 0; i < texturesCount; i++)
			{
				images.Add(new Bitmap(w, h, PixelFormat.Format24bppRgb));
			}

			buffers = new IntPtr[images.Count];
			bmpData = new BitmapData[images.Count];
			for(int i = 0; i < texturesCount; i++)
			{
				bmpData[i] = images[i].LockBits(rect, ImageLockMode.ReadWrite, images[i].PixelFormat);
				buffers[i] = bmpData[i].Scan0;
			}


			// Each locked bitmap's Scan0 is packed into an unmanaged pointer array so native code
			// can write every result straight into bitmap memory. With 3 textures in a 64-bit
			// process this is 3 × 8 = 24 bytes.
			IntPtr buffer = Marshal.AllocCoTaskMem(IntPtr.Size * (texturesCount));

			Marshal.Copy(buffers, 0, buffer, texturesCount);

			LaserRemover_GetLaserlessFrames(laserRemover, buffer);

			for(int i=0; i < texturesCount; i++)
			{
				// The bitmaps stay locked until native writing is done, and the pointer array is
				// freed only after that; the caller owns the returned bitmaps.
				images[i].UnlockBits(bmpData[i]);
			}

			Marshal.FreeCoTaskMem(buffer);
			buffer = IntPtr.Zero;

			return images;
		}

		public static void Delete(IntPtr laserRemover)
		{
			LaserRemover_Delete(laserRemover);
		}
	}
}
