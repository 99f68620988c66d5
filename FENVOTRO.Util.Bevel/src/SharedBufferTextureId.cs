using FENVOTRO.Util.Primitives;
using System.Collections.Generic;

namespace FENVOTRO.Util.Bevel
{
	/// <summary>
	/// One texture id per face, negative for an untextured face. Count is the number of faces.
	/// </summary>
	public class SharedBufferTextureId : SharedBuffer<Triangle, int>
	{
		public void Load(List<Triangle> faces)
		{
			_data = new int[faces.Count];
			for (var i = 0; i < faces.Count; i++)
			{
				_data[i] = faces[i].TextureIndex;
			}
			Count = faces.Count;
			CopyToMarshalled();
		}
	}
}
