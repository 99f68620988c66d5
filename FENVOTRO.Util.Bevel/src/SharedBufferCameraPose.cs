/*
 * Packs one pose per item as six floats, the two vectors from ComputePose in the order v then h,
 * and copies them to unmanaged memory. Count is the item count, so two items give 12 floats.
 */
using FENVOTRO.Util.Primitives;
using OpenTK;

namespace FENVOTRO.Util.Bevel
{
	using System.Collections.Generic;

	public class SharedBufferCameraPose : SharedBuffer<ImageWithCameraInfo, float>
	{
		#region SharedBuffer's abstract method implementation

		public override void Allocate(int frameCount)
		{
			AllocateInternal(6 * frameCount);
		}


		public void Load(List<ImageWithCameraInfo> items)
		{
			_data = new float[6 * items.Count];
			for (var i = 0; i < items.Count; i++)
			{
				Vector3 v, h;
				items[i].ComputePose(out v, out h);
				_data[6 * i] = v.X;
				_data[6 * i + 1] = v.Y;
				_data[6 * i + 2] = v.Z;
				_data[6 * i + 3] = h.X;
				_data[6 * i + 4] = h.Y;
				_data[6 * i + 5] = h.Z;
			}

			Count = items.Count;

			CopyToMarshalled();
		}
		#endregion
	}
}
