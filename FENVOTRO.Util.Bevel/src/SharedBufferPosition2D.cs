using FENVOTRO.Util.Primitives;

namespace FENVOTRO.Util.Bevel
{
	/// <summary>
	/// Two floats per position; Count is the number of positions.
	/// </summary>
	public class SharedBufferPosition2D : SharedBuffer<Position2D, float>
	{
		public void Load(Position2D[] items)
		{
			_data = new float[2 * items.Length];
			for (var i = 0; i < items.Length; i++)
			{
				_data[2 * i] = items[i].X;
				_data[2 * i + 1] = items[i].Y;
			}
			Count = items.Length;
			CopyToMarshalled();
		}
	}
}
