using System;
using OpenTK;

namespace FENVOTRO.Util
{
	/// <summary>
	/// A camera image (24-bit pixels, Width * 3 bytes a row) with the pose and the intrinsics of the
	/// camera that took it.
	/// </summary>
	public class ImageWithCameraInfo
	{
		public byte[] Image { get; }
		public int Width { get; }
		public int Height { get; }
		public Vector3 CameraPosition { get; }
		public Vector3 CameraNormal { get; }
		public Vector3 CameraUp { get; }
		public float Fx { get; }
		public float Fy { get; }
		public float Cx { get; }
		public float Cy { get; }
		public float K1 { get; }
		public float K2 { get; }
		public float P1 { get; }
		public float P2 { get; }
		public float K3 { get; }
		public float K4 { get; }
		public float K5 { get; }
		public float K6 { get; }

		public ImageWithCameraInfo(byte[] image, int width, int height, Vector3 cameraPosition, Vector3 cameraNormal, Vector3 cameraUp,
			float fx, float fy, float cx, float cy, float k1, float k2, float p1, float p2, float k3, float k4, float k5, float k6)
		{
			Image = image;
			Width = width;
			Height = height;
			CameraPosition = cameraPosition;
			CameraNormal = cameraNormal;
			CameraUp = cameraUp;
			Fx = fx;
			Fy = fy;
			Cx = cx;
			Cy = cy;
			K1 = k1;
			K2 = k2;
			P1 = p1;
			P2 = p2;
			K3 = k3;
			K4 = k4;
			K5 = k5;
			K6 = k6;
		}

		/// <summary>
		/// The pose as a world to camera transform: v is the rotation vector (axis times angle) and
		/// h the translation. The camera looks along +z with +y down, so x = normal x up, z =
		/// normal and y = z x x, and h = -R * position.
		/// </summary>
		public void ComputePose(out Vector3 v, out Vector3 h)
		{
			Vector3 z = Vector3.Normalize(CameraNormal);
			Vector3 x = Vector3.Normalize(Vector3.Cross(z, CameraUp));
			Vector3 y = Vector3.Cross(z, x);
			// Rows of R are the camera axes.
			float[,] r = { { x.X, x.Y, x.Z }, { y.X, y.Y, y.Z }, { z.X, z.Y, z.Z } };

			h = -new Vector3(Vector3.Dot(x, CameraPosition), Vector3.Dot(y, CameraPosition), Vector3.Dot(z, CameraPosition));

			double angle = Math.Acos(Math.Max(-1, Math.Min(1, (r[0, 0] + r[1, 1] + r[2, 2] - 1) / 2.0)));
			double sin = Math.Sin(angle);
			if (sin > 1e-4)
			{
				var axis = new Vector3(r[2, 1] - r[1, 2], r[0, 2] - r[2, 0], r[1, 0] - r[0, 1]);
				v = axis * (float)(angle / (2 * sin));
			}
			else if (angle < Math.PI / 2)
			{
				v = Vector3.Zero;
			}
			else
			{
				// A half turn: R = 2 a a^T - I, so the diagonal gives the axis magnitudes and the
				// row of the largest one gives the signs.
				int k = 0;
				for (int i = 1; i < 3; i++)
					if (r[i, i] > r[k, k]) k = i;
				float ak = (float)Math.Sqrt((r[k, k] + 1) / 2);
				var a = new float[3];
				for (int i = 0; i < 3; i++)
					a[i] = i == k ? ak : r[k, i] / (2 * ak);
				v = new Vector3(a[0], a[1], a[2]) * (float)angle;
			}
		}
	}
}
