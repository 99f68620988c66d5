/*
 * Holds a scanner's calibration (bed plane, two laser planes, lead screw direction, camera
 * intrinsics and eight distortion terms) and turns it into a per-image camera pose. Measured
 * values start as NaN, and IsValid stays false until each is set to something other than NaN or
 * zero. ToString writes a readable dump and then a tab-separated header and data row.
 * BuildImageWithCameraInfo requires IsValid to pass. It raises the camera by the head height along
 * the lead screw, moves the origin to the bed, rotates by the bed angle, levels the bed normal to
 * +Y, and hands the pose and lens terms to ImageWithCameraInfo.
 */
using System;
using System.Text;
using System.Linq;

using OpenCvSharp;

using OpenTK;

using FENVOTRO.Util;

namespace FENVOTRO.Scanner
{
	public class Calibration
	{
		/// <summary>
		/// Each vector starts as NaN so IsValid fails until it is assigned; an all-zero vector is
		/// rejected too.
		/// </summary>
		public Vector3 BedOrigin = new Vector3(float.NaN, float.NaN, float.NaN), BedNormal = new Vector3(float.NaN, float.NaN, float.NaN);
		public Vector3 Laser1Origin = new Vector3(float.NaN, float.NaN, float.NaN), Laser1Normal = new Vector3(float.NaN, float.NaN, float.NaN);
		public Vector3 Laser2Origin = new Vector3(float.NaN, float.NaN, float.NaN), Laser2Normal = new Vector3(float.NaN, float.NaN, float.NaN);
		public Vector3 LeadScrewNormal = new Vector3(float.NaN, float.NaN, float.NaN);

		/// <summary>
		/// Intrinsics is a 3x3 single-channel float matrix and Distortion is a 1x8 row, both
		/// NaN-filled; the accessors below read fixed positions in them.
		/// </summary>
		public CvMat Intrinsics = new CvMat(3, 3, MatrixType.F32C1, double.NaN), Distortion = new CvMat(1, 8, MatrixType.F32C1, double.NaN);
		/// <summary>
		/// The default pose sits at the origin, looks along -Z with +Y up, and is not checked by
		/// IsValid.
		/// </summary>
		public Vector3 CameraOrigin = Vector3.Zero, CameraNormal = new Vector3(0, 0, -1), CameraUp = new Vector3(0, 1, 0);

		/// <summary>
		/// Sets the skew and bottom-row entries of a pinhole camera matrix, leaving only fx, fy, cx
		/// and cy as NaN for calibration to fill.
		/// </summary>
		public Calibration()
		{
			Intrinsics[0, 1] = 0;
			Intrinsics[1, 0] = 0;
			Intrinsics[2, 0] = 0;
			Intrinsics[2, 1] = 0;
			Intrinsics[2, 2] = 1;
		}

		/// <summary>
		/// Focal lengths come from the diagonal and the principal point from the third column.
		/// </summary>
		public float Fx { get { return (float)Intrinsics[0, 0]; } }
		public float Fy { get { return (float)Intrinsics[1, 1]; } }
		public float Cx { get { return (float)Intrinsics[0, 2]; } }
		public float Cy { get { return (float)Intrinsics[1, 2]; } }
		/// <summary>
		/// Distortion terms are read by column in the order k1, k2, p1, p2, k3, k4, k5, k6.
		/// </summary>
		public float K1 { get { return (float)Distortion[0]; } }
		public float K2 { get { return (float)Distortion[1]; } }
		public float P1 { get { return (float)Distortion[2]; } }
		public float P2 { get { return (float)Distortion[3]; } }
		public float K3 { get { return (float)Distortion[4]; } }
		public float K4 { get { return (float)Distortion[5]; } }
		public float K5 { get { return (float)Distortion[6]; } }
		public float K6 { get { return (float)Distortion[7]; } }
		public override string ToString()
		{
			var ret = new StringBuilder();
			ret.AppendLine($"Bed Origin:{BedOrigin}");
			ret.AppendLine($"Bed Normal:{BedNormal}");
			ret.AppendLine($"Laser 1 Origin:{Laser1Origin}");
			ret.AppendLine($"Laser 1 Normal:{Laser1Normal}");
			ret.AppendLine($"Laser 2 Origin:{Laser2Origin}");
			ret.AppendLine($"Laser 2 Normal:{Laser2Normal}");
			ret.AppendLine($"Lead Screw Normal:{LeadScrewNormal}");
			ret.AppendLine($"Camera Intrinsics:{Intrinsics}");
			ret.AppendLine($"Camera Distortion:{Distortion}");
			// Header columns must match the value order below: four intrinsics, eight distortion
			// terms, bed origin and normal, an empty B column, lead screw normal, then both lasers.
			ret.AppendLine("Fx\tFy\tCx\tCy\tK1\tK2\tP1\tP2\tK3\tK4\tK5\tK6\tX\tY\tZ\tBnX\tBnY\tBnZ\tB\tDnX\tDnY\tDnZ\tL1X\tL1Y\tL1Z\tL1nX\tL1nY\tL1nZ\tL2X\tL2Y\tL2Z\tL2nX\tL2nY\tL2nZ");
			ret.Append(Intrinsics[0, 0]);
			ret.Append('\t');
			ret.Append(Intrinsics[1, 1]);
			ret.Append('\t');
			ret.Append(Intrinsics[0, 2]);
			ret.Append('\t');
			ret.Append(Intrinsics[1, 2]);
			ret.Append('\t');
            // Each distortion value is followed by a tab, so the last one also separates K6 from
            // the bed origin X.
            for (int i = 0; i < Distortion.Cols; i++)
            {
				ret.Append((double)Distortion[i]);
				ret.Append('\t');
            }
            ret.Append(BedOrigin.X);
			ret.Append('\t');
			ret.Append(BedOrigin.Y);
			ret.Append('\t');
			ret.Append(BedOrigin.Z);
			ret.Append('\t');
			ret.Append(BedNormal.X);
			ret.Append('\t');
			ret.Append(BedNormal.Y);
			ret.Append('\t');
			ret.Append(BedNormal.Z);
			// This extra tab leaves the B column empty.
			ret.Append('\t');
			ret.Append('\t');
			ret.Append(LeadScrewNormal.X);
			ret.Append('\t');
			ret.Append(LeadScrewNormal.Y);
			ret.Append('\t');
			ret.Append(LeadScrewNormal.Z);
			ret.Append('\t');
			ret.Append(Laser1Origin.X);
			ret.Append('\t');
			ret.Append(Laser1Origin.Y);
			ret.Append('\t');
			ret.Append(Laser1Origin.Z);
			ret.Append('\t');
			ret.Append(Laser1Normal.X);
			ret.Append('\t');
			ret.Append(Laser1Normal.Y);
			ret.Append('\t');
			ret.Append(Laser1Normal.Z);
			ret.Append('\t');
			ret.Append(Laser2Origin.X);
			ret.Append('\t');
			ret.Append(Laser2Origin.Y);
			ret.Append('\t');
			ret.Append(Laser2Origin.Z);
			ret.Append('\t');
			ret.Append(Laser2Normal.X);
			ret.Append('\t');
			ret.Append(Laser2Normal.Y);
			ret.Append('\t');
			ret.Append(Laser2Normal.Z);
			ret.AppendLine();
			return ret.ToString();
		}
		/// <summary>
		/// A zero distortion row is allowed, but an all-zero intrinsics matrix is not; a single NaN
		/// anywhere fails the check.
		/// </summary>
		public bool IsValid
		{
			get
			{
				if (IsNaNOrZero(BedOrigin) ||
					IsNaNOrZero(BedNormal) ||
					IsNaNOrZero(Laser1Origin) ||
					IsNaNOrZero(Laser1Normal) ||
					IsNaNOrZero(Laser2Origin) ||
					IsNaNOrZero(Laser2Normal) ||
					IsNaNOrZero(LeadScrewNormal) ||                    
					HasNaN(Intrinsics) ||
                    IsZero(Intrinsics) ||
					HasNaN(Distortion))
					return false;

				return true;
			}
		}
		/// <summary>
		/// Uses exact equality, so a vector with tiny nonzero components passes.
		/// </summary>
		static bool IsNaNOrZero(Vector3 value)
		{
			if (float.IsNaN(value.X) || float.IsNaN(value.Y) || float.IsNaN(value.Z) || value == Vector3.Zero)
				return true;

			return false;
		}
		static bool HasNaN(CvMat value)
		{
			for (int y = 0; y< value.Rows; y++)
				for (int x = 0; x < value.Cols; x++)
					if (float.IsNaN((float)value[y, x]))
						return true;

			return false;
		}
		/// <summary>
		/// True only when every element is exactly zero; because the constructor sets [2,2] to 1,
		/// this needs that entry overwritten.
		/// </summary>
		static bool IsZero(CvMat value)
		{
			for (int y = 0; y < value.Rows; y++)
				for (int x = 0; x < value.Cols; x++)
					if ((float)value[y, x] != 0.0f)
						return false;

			return true;
		}

		/// <summary>
		/// Throws before building anything if the calibration is invalid.
		/// </summary>
		public ImageWithCameraInfo BuildImageWithCameraInfo(byte[] pixels, int width, int height, Angle bedRotation, float headHeight)
		{
			if (!IsValid)
				throw new Exception("Calibration is invalid");

			//Convert the camera coords to coords relative to the head
			Vector3 cameraOriginRelativeToHead = CameraOrigin;
			Vector3 cameraNormalRelativeToHead = CameraNormal;
			Vector3 cameraUpRelativeToHead = CameraUp;
            // Only the origin moves with the head: for example, a lead screw normal of (0,1,0) and
            // a head height of 50 move (0,0,0) to (0,50,0). Normal and up are directions and stay
            // unchanged.
            cameraOriginRelativeToHead += LeadScrewNormal * headHeight;

			//Convert the camera coords to coords relative to the bed
			Vector3 cameraOriginRelativeToBed = cameraOriginRelativeToHead;
			Vector3 cameraNormalRelativeToBed = cameraNormalRelativeToHead;
			Vector3 cameraUpRelativeToBed = cameraUpRelativeToHead;

			// Subtracting the bed origin first makes the bed rotation turn the camera about the
			// bed centre rather than the world origin.
			cameraOriginRelativeToBed -= BedOrigin;
			
			//Compensate for bed rotation
			Matrix3 bedRotationMatrix = Matrix3.CreateFromAxisAngle(BedNormal, (float)bedRotation.Radians);
			cameraOriginRelativeToBed = Vector3.Transform(cameraOriginRelativeToBed, bedRotationMatrix);
			cameraNormalRelativeToBed = Vector3.Transform(cameraNormalRelativeToBed, bedRotationMatrix);
			cameraUpRelativeToBed = Vector3.Transform(cameraUpRelativeToBed, bedRotationMatrix);

			//Remove any tilt in the bed normal
			float rotationAngle = (float)Math.Acos(Vector3.Dot(BedNormal, Vector3.UnitY));
			// The axis is the cross of BedNormal with +Y, so when BedNormal is already +Y the axis
			// is zero and there is no tilt to remove. Dot with UnitY equals the cosine only if
			// BedNormal has unit length; values outside [-1, 1] make Acos return NaN.
			Vector3 tiltAxis = Vector3.Cross(BedNormal, Vector3.UnitY);
			Matrix3 bedNormalizeRotation = tiltAxis == Vector3.Zero ? Matrix3.Identity : Matrix3.CreateFromAxisAngle(tiltAxis, rotationAngle);
			// The same rotation is applied to origin, normal and up so the camera frame stays
			// rigid.
			cameraOriginRelativeToBed = Vector3.Transform(cameraOriginRelativeToBed, bedNormalizeRotation);
			cameraNormalRelativeToBed = Vector3.Transform(cameraNormalRelativeToBed, bedNormalizeRotation);
			cameraUpRelativeToBed = Vector3.Transform(cameraUpRelativeToBed, bedNormalizeRotation);

			// The twelve lens scalars are passed in the same order as the accessors above.
			return new ImageWithCameraInfo(pixels, width, height, cameraOriginRelativeToBed, cameraNormalRelativeToBed, cameraUpRelativeToBed,
										   Fx, Fy, Cx, Cy, K1, K2, P1, P2, K3, K4, K5, K6);
		}
	}
}
