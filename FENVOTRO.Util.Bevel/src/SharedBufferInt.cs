using FENVOTRO.Util.Primitives;
using System.Collections.Generic;

namespace FENVOTRO.Util.Bevel
{
	public class SharedBufferInt : SharedBuffer<int, int>
	{
		public void Load(List<int> items)
		{
			_data = items.ToArray();
			Count = items.Count;
			CopyToMarshalled();
		}
	}
}
