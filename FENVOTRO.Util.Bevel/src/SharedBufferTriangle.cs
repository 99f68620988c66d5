using FENVOTRO.Util.Primitives;
using System.Collections.Generic;

namespace FENVOTRO.Util.Bevel
{
	/// <summary>
	/// Three vertex indices per face, as Mesh.GetFromBuffers reads them; flip reverses the winding
	/// (A, C, B). Count is the number of faces.
	/// </summary>
	public class SharedBufferTriangle : SharedBuffer<Triangle, int>
	{
		public void Load(List<Triangle> faces, bool flip)
		{
			_data = new int[3 * faces.Count];
			for (var i = 0; i < faces.Count; i++)
			{
				_data[3 * i] = faces[i].A.Index;
				_data[3 * i + 1] = flip ? faces[i].C.Index : faces[i].B.Index;
				_data[3 * i + 2] = flip ? faces[i].B.Index : faces[i].C.Index;
			}
			Count = faces.Count;
			CopyToMarshalled();
		}
	}
}
