/*
 * Builds native camera-path objects in BevelComponents.dll from poses already packed in a shared
 * buffer or from paired rotation and translation vector arrays. Each is returned as an opaque
 * handle that the caller keeps and later passes to Delete.
 */
using FENVOTRO.Util.Primitives;
using OpenTK;
using System;
using System.Runtime.InteropServices;

namespace FENVOTRO.Util.Bevel
{
	public static class CameraPath
	{
		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern IntPtr CameraPath_LoadVecs(IntPtr rvecs, IntPtr tvecs, int count);

		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern IntPtr CameraPath_LoadVecFromCameraParameters(IntPtr cameras, int count);

		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern void CameraPath_Delete(IntPtr path);

		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern IntPtr FramesVector_LoadFrames(IntPtr imagesData, int frameCount, int width, int height);

		public static void Delete(IntPtr path)
		{
			CameraPath_Delete(path);
			path = IntPtr.Zero;
		}

		/// <summary>
		/// Passes the pose buffer's handle with its Count, which is the number of poses, not the
		/// number of floats.
		/// </summary>
		public static IntPtr LoadCameras(SharedBufferCameraPose poses)
		{
			return CameraPath_LoadVecFromCameraParameters(poses.Handle, poses.Count);
		}

		public static IntPtr LoadCameras(Vector3[] rvecs, Vector3[] tvecs)
		{
			// Every rotation needs a matching translation, because the native call receives a
			// single count, taken from the rotation buffer.
			if (rvecs.Length != tvecs.Length)
				throw new Exception("Rvecs and Tvecs must have the same length");

			// Load vectors in unmanaged memory
			var rvecsBuffer = new SharedBufferVector3();
			var tvecsBuffer = new SharedBufferVector3();

			rvecsBuffer.Load(rvecs);
			tvecsBuffer.Load(tvecs);

			// Allocate the unmanaged camera path
			IntPtr path = CameraPath_LoadVecs(rvecsBuffer.Handle, tvecsBuffer.Handle, rvecsBuffer.Count);

			// Release the unmanaged vectors, no longer needed
			rvecsBuffer.Release();
			// The staging buffers are released right after the native call, so they only live for
			// that call, while the returned path handle stays with the caller.
			tvecsBuffer.Release();

			return path;
		}
	}
}
