/*
 * Packs camera intrinsics and distortion coefficients into twelve floats per frame, in the order
 * fx, fy, cx, cy, k1, k2, p1, p2, k3, k4, k5, k6, which is also the parameter order of
 * Calibration.LoadCameraCalibration, and then copies them to unmanaged memory.
 */
using FENVOTRO.Util.Primitives;
using OpenCvSharp;

namespace FENVOTRO.Util.Bevel
{
	using System.Collections.Generic;

	public class SharedBufferCameraIntrinsicDisto : SharedBuffer<ImageWithCameraInfo, float>
	{
		#region SharedBuffer's abstract method implementation

		public override void Allocate(int frameCount)
		{
			AllocateInternal(12 * frameCount);
		}


		public void Load(List<ImageWithCameraInfo> items)
		{
			_data = new float[12 * items.Count];
			for (var i = 0; i < items.Count; i++)
			{
				_data[12 * i] = items[i].Fx;
				_data[12 * i + 1] = items[i].Fy;
				_data[12 * i + 2] = items[i].Cx;
				_data[12 * i + 3] = items[i].Cy;
				_data[12 * i + 4] = items[i].K1;
				_data[12 * i + 5] = items[i].K2;
				_data[12 * i + 6] = items[i].P1;
				_data[12 * i + 7] = items[i].P2;
				_data[12 * i + 8] = items[i].K3;
				_data[12 * i + 9] = items[i].K4;
				_data[12 * i + 10] = items[i].K5;
				_data[12 * i + 11] = items[i].K6;
			}

			// Count is the number of frames, not floats, so three items fill 36 floats and set
			// Count to 3.
			Count = items.Count;

			CopyToMarshalled();
		}

        public void Load(CvMat Intrinsics, CvMat Distortions)
        {
            _data = new float[12];
            // Focal lengths come from the diagonal of the 3×3 camera matrix and the principal
            // point from its third column.
            _data[0] = (float)Intrinsics[0, 0];
            _data[1] = (float)Intrinsics[1, 1];
            _data[2] = (float)Intrinsics[0, 2];
            _data[3] = (float)Intrinsics[1, 2];

            // Needs at least eight distortion coefficients, read in OpenCV's k1, k2, p1, p2, k3,
            // k4, k5, k6 order.
            _data[4] = (float)(double)Distortions[0];
            _data[5] = (float)(double)Distortions[1];
            _data[6] = (float)(double)Distortions[2];
            _data[7] = (float)(double)Distortions[3];
            _data[8] = (float)(double)Distortions[4];
            _data[9] = (float)(double)Distortions[5];
            _data[10] = (float)(double)Distortions[6];
            _data[11] = (float)(double)Distortions[7];

            Count = 1;

            CopyToMarshalled();
        }


        #endregion
    }
}
