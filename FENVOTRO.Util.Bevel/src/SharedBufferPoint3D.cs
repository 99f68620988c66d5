using FENVOTRO.Util.Primitives;

namespace FENVOTRO.Util.Bevel
{
	/// <summary>
	/// Three floats per point, a null point as three NaNs; Count is the number of points.
	/// </summary>
	public class SharedBufferPoint3D : SharedBuffer<Point3D, float>
	{
		public void Load(Point3D[] items)
		{
			_data = new float[3 * items.Length];
			for (var i = 0; i < items.Length; i++)
			{
				_data[3 * i] = items[i]?.x ?? float.NaN;
				_data[3 * i + 1] = items[i]?.y ?? float.NaN;
				_data[3 * i + 2] = items[i]?.z ?? float.NaN;
			}
			Count = items.Length;
			CopyToMarshalled();
		}
	}
}
