using FENVOTRO.Util.Primitives;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FENVOTRO.Util.Bevel
{
	public static class Laser
	{
		/// <summary>
		/// Detects the laser position using Triclops
		/// </summary>
		/// <param name="imageData"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="itemsHandle"></param>
		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		public unsafe static extern int GetLaserPointsVertical(IntPtr imageData, int width, int height, out float* itemsHandle);

		/// <summary>
		/// Runs the blais-rioux algorithm on a set of maximums
		/// </summary>
		/// <param name="points"></param>
		/// <param name="numberOfPoints"></param>
		/// <param name="imageData"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="outItems"></param>
		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		public unsafe static extern int BlaisRioux(float* points, int numberOfPoints, IntPtr imageData, int width, int height, out float* outItems);

		/// <summary>
		/// Estimates the normals for a slice using three slices and the camera position
		/// </summary>
		/// <param name="numPoints"></param>
		/// <param name="leftSlice"></param>
		/// <param name="centerSlice"></param>
		/// <param name="rightSlice"></param>
		/// <param name="cameraPosition"></param>
		/// <param name="normalsOut"></param>
		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		public unsafe static extern void EstimateNormalsForSlice(
			int numPoints,
			float* leftSlice,
			float* centerSlice,
			float* rightSlice,
			float* cameraPosition,
			float* normalsOut);

		/// <summary>
		/// High level method to call Triclops.LaserDetector
		/// </summary>
		/// <param name="pixels">image pixels as bytes</param>
		/// <param name="width">width of the input image that contains laser</param>
		/// <param name="height">height of the input image that contains laser</param>
		/// <returns>an array of pixels</returns>
		public unsafe static Position2D[] GetLaserPointsVertical(byte[] pixels, int width, int height)
		{
			// Pixels are copied into unmanaged memory and freed right after the call, so the
			// native side must not keep that pointer.
			int i;
			int count;

			var data = Marshal.AllocHGlobal(pixels.Length);
			Marshal.Copy(pixels, 0, data, pixels.Length);
			
			float* itemsHandle;
			count = GetLaserPointsVertical(data, width, height, out itemsHandle);
			Marshal.FreeHGlobal(data);

			// The result holds count (x, y) pairs. Point i is read from indices 2 * i and 2 * i +
			// 1.
			var maxes = new Position2D[count];
			for (i = 0; i < count; i++)
			{
                maxes[i]= new Position2D (itemsHandle[2 * i],  itemsHandle[2 * i + 1]);
			}
			return maxes;
		}

		public unsafe static Position2D[] BlaisRioux(
			List<Position2D> maxPixels, 
			byte[] pixels,
			int width,
			int height)
		{
			// This return is required: taking &maxCoordinates[0] on an empty array would throw
			// IndexOutOfRangeException.
			if (maxPixels.Count == 0)
				return new Position2D[0];
			int i;
			var data = Marshal.AllocHGlobal(pixels.Length);
			Marshal.Copy(pixels, 0, data, pixels.Length);

			var maxCoordinates = new float[maxPixels.Count * 2];
			for (i = 0; i < maxPixels.Count; i++)
			{
				var p = maxPixels[i];
				// A null entry becomes a NaN pair, so entry i still lines up with maxPixels[i].
				maxCoordinates[2 * i] = p?.X ?? float.NaN;
				maxCoordinates[2 * i + 1] = p?.Y ?? float.NaN;
			}

			int count = 0;
			float* outBuffer;
			// The array is pinned only for the duration of the native call.
			fixed (float* maxes = &maxCoordinates[0])
			{
				count = Laser.BlaisRioux(
					maxes,
					maxPixels.Count,
					data,
					width,
					height,
					out outBuffer);
			}
			Marshal.FreeHGlobal(data);

			var buffer = new Position2D[count];
			for (i = 0; i < count; i++)
			{
				buffer[i] = new Position2D(outBuffer[2 * i], outBuffer[2 * i + 1]);
			}

			return buffer;
		}

		private static float[] GetArray(List<Point3D> points)
		{
			var m = new float[points.Count * 3];

			for (int i = 0; i < points.Count; i++)
			{
				// Three floats per point. A null point becomes three NaNs so later points keep
				// their offsets.
				m[3 * i] = points[i]?.x ?? float.NaN;
				m[3 * i + 1] = points[i]?.y ?? float.NaN;
				m[3 * i + 2] = points[i]?.z ?? float.NaN;
			}
			return m;
		}
	}
}
