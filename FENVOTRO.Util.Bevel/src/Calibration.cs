using FENVOTRO.Util.Primitives;
using System;
using System.Runtime.InteropServices;

namespace FENVOTRO.Util.Bevel
{
	/// <summary>
	/// LoadCameraCalibration takes its twelve values in the same order that
	/// SharedBufferCameraIntrinsicDisto packs per camera: fx, fy, cx, cy, then k1, k2, p1, p2, k3
	/// to k6.
	/// </summary>
	public static class Calibration
	{
		#region Calibration methods

		/// <summary>
		/// Load camera intrinsics from calibration
		/// </summary>
		/// <param name="fx"></param>
		/// <param name="fy"></param>
		/// <param name="cx"></param>
		/// <param name="cy"></param>
		/// <param name="k1"></param>
		/// <param name="k2"></param>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <param name="k3"></param>
		/// <param name="k4"></param>
		/// <param name="k5"></param>
		/// <param name="k6"></param>
		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern void LoadCameraCalibration(
			float fx,
			float fy,
			float cx,
			float cy,
			float k1,
			float k2,
			float p1,
			float p2,
			float k3,
			float k4,
			float k5,
			float k6);

		/// <summary>
		/// Loads laser plane calibration values
		/// </summary>
		/// <param name="nx"></param>
		/// <param name="ny"></param>
		/// <param name="nz"></param>
		/// <param name="px"></param>
		/// <param name="py"></param>
		/// <param name="pz"></param>
		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern void LoadLaserCalibration(
			float nx,
			float ny,
			float nz,
			float px,
			float py,
			float pz);

		/// <summary>
		/// Returns the number of columns in each frame
		/// </summary>
		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern int Calibration_FrameWidth();

		/// <summary>
		/// Returns the numbers of rows in each frame
		/// </summary>
		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern int Calibration_FrameHeight();

		/// <summary>
		/// The count is the number of cameras whose 12-float intrinsic blocks are laid out in the
		/// buffer.
		/// </summary>
		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern IntPtr CameraIntrinsicsWrapper_Load(IntPtr intrinsics, int count);

		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern void CameraIntrinsics_Delete(IntPtr intrinsics);

		/// <summary>
		/// The native side receives the handle together with the number of cameras, not the number
		/// of floats (12 per camera).
		/// </summary>
		public static IntPtr LoadIntrinsics(SharedBufferCameraIntrinsicDisto intrinsics)
		{
			return CameraIntrinsicsWrapper_Load(intrinsics.Handle, intrinsics.Count);
		}
		#endregion
	}
}
