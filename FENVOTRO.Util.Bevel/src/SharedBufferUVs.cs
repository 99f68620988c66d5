using FENVOTRO.Util.Primitives;
using System.Collections.Generic;

namespace FENVOTRO.Util.Bevel
{
	/// <summary>
	/// Six floats per face, (u, v) of A, B and C in the order SharedBufferTriangle writes them; a
	/// corner without a UV gives zeros. Count is the number of faces.
	/// </summary>
	public class SharedBufferUVs : SharedBuffer<Triangle, float>
	{
		public void Load(List<Triangle> faces, bool flip)
		{
			_data = new float[6 * faces.Count];
			for (var i = 0; i < faces.Count; i++)
			{
				var corners = flip
					? new[] { faces[i].A, faces[i].C, faces[i].B }
					: new[] { faces[i].A, faces[i].B, faces[i].C };
				for (var c = 0; c < 3; c++)
				{
					_data[6 * i + 2 * c] = corners[c].UV?.X ?? 0;
					_data[6 * i + 2 * c + 1] = corners[c].UV?.Y ?? 0;
				}
			}
			Count = faces.Count;
			CopyToMarshalled();
		}
	}
}
