using FENVOTRO.Util.Primitives;
using OpenTK;

namespace FENVOTRO.Util.Bevel
{
	/// <summary>
	/// Three floats per vector; Count is the number of vectors.
	/// </summary>
	public class SharedBufferVector3 : SharedBuffer<Vector3, float>
	{
		public void Load(Vector3[] items)
		{
			_data = new float[3 * items.Length];
			for (var i = 0; i < items.Length; i++)
			{
				_data[3 * i] = items[i].X;
				_data[3 * i + 1] = items[i].Y;
				_data[3 * i + 2] = items[i].Z;
			}
			Count = items.Length;
			CopyToMarshalled();
		}
	}
}
