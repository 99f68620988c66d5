using FENVOTRO.Util.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace FENVOTRO.Util.Bevel
{
	public class MeshExporter
	{
		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		static extern void MeshExporter_ExportObj(
			IntPtr meshHandle,
			string outputFolder,
			string meshName,
			string[] textureNames,
			int textureCount);

		/// <summary>
		/// Use a .NET API to extract the data from an internal .NET list to a unamagedpointer, to be able to pass these
		/// structures back into native C++ .dll code.
		/// </summary>
		/// <param name="vertices">vertex buffer</param>
		/// <param name="faces">face buffer</param>
		public static void ExportObj(Point3D[] vertices, List<Triangle> faces, string outputFolder, string meshName, List<string> textureNames)
		{
			// The mesh handle comes from Mesh.Load, which copies the vertices and faces into
			// native memory first.
			var mesh = Mesh.Load(vertices, faces, false);

			// Use mesh exporter
			MeshExporter_ExportObj(
				mesh, 
				outputFolder, 
				meshName,
				textureNames.ToArray(),
				textureNames.Count);

			// The native mesh was only needed for the export.
			Mesh.Delete(mesh);
		}
	}
}
