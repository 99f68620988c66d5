using FENVOTRO.Util.Primitives;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FENVOTRO.Util.Bevel
{
	public static class Mesh
	{
		/// <summary>
		/// Load mesh
		/// </summary>
		/// <param name="vertices"></param>
		/// <param name="vertCount"></param>
		/// <param name="faces"></param>
		/// <param name="faceCount"></param>
		/// <param name="uvs"></param>
		/// <param name="uvCount"></param>
		/// <param name="textureId"></param>
		/// <param name="textureIdCount"></param>
		/// <returns>Handle to a mesh internally allocated to a temp buffer</returns>
		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern IntPtr Mesh_LoadMesh(
			IntPtr vertices,
			int vertCount,
			IntPtr faces,
			int faceCount,
			IntPtr uvs,
			int uvCount,
			IntPtr textureId,
			int textureIdCount);

		/// <summary>
		/// Deletes the temp internal mesh
		/// </summary>
		/// <param name="mesh"></param>
		[DllImport("BevelComponents.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, ExactSpelling = true)]
		private static extern void Mesh_Delete(IntPtr mesh);

		public static void Delete(IntPtr mesh)
		{
			Mesh_Delete(mesh);
			mesh = IntPtr.Zero;
		}


		/// <summary>
		/// The four temporary buffers are released right after Mesh_LoadMesh, so the native mesh
		/// must not depend on them afterwards.
		/// </summary>
		public static IntPtr Load(Point3D[] vertices, List<Triangle> faces, bool flipFaces)
		{

			// Load mesh in unmanaged memory
			var faceBuffer = new SharedBufferTriangle();
			faceBuffer.Load(faces, flipFaces);

			var vertexBuffer = new SharedBufferPoint3D();
			vertexBuffer.Load(vertices);

			// UVs and texture ids are read from the same face list, so their counts follow the
			// faces.
			var uvBuffer = new SharedBufferUVs();
			uvBuffer.Load(faces, flipFaces);

			var textureBuffer = new SharedBufferTextureId();
			textureBuffer.Load(faces);

			// Allocate the unmanaged mesh
			IntPtr ptrMesh = Mesh_LoadMesh(
				vertexBuffer.Handle,
				vertexBuffer.Count,
				faceBuffer.Handle,
				faceBuffer.Count,
				uvBuffer.Handle,
				uvBuffer.Count,
				textureBuffer.Handle,
				textureBuffer.Count
				);

			// Release the unmanaged buffers, no longer needed
			vertexBuffer.Release();
			faceBuffer.Release();
			uvBuffer.Release();
			textureBuffer.Release();

			return ptrMesh;
		}

		/// <summary>
		/// Gets mesh data after beveling process
		/// </summary>
		/// <param name="faceCount"></param>
		/// <param name="facesPointer"></param>
		/// <param name="uvsPointer"></param>
		/// <param name="textureIdsPointer"></param>
		/// <param name="mesh"></param>
		public static unsafe void GetFromBuffers(int faceCount, IntPtr facesPointer, IntPtr uvsPointer, IntPtr textureIdsPointer, out List<Triangle> mesh)
		{
			mesh = new List<Triangle>();

			// Per face there are 3 ints of vertex indices, 6 floats of UVs (u, v for A, B and C)
			// and 1 int of texture id. Face 2, for example, uses faces[6..8] and uvs[12..17].
			var faces = (int*)facesPointer.ToPointer();
			var uvs = (float*)uvsPointer.ToPointer();
			var textureIds = (int*)textureIdsPointer.ToPointer();

			for (int i = 0; i < faceCount; i++)
			{
				Triangle tri = new Triangle(faces[3 * i], faces[3 * i + 1], faces[3 * i + 2]);
				// A negative texture id leaves the triangle untextured, and its UVs are not read.
				if (textureIds[i] >= 0)
				{
					// The id is narrowed to short, so values above 32767 wrap.
					tri.TextureIndex = (short)textureIds[i];
					tri.A.UpdateUV(uvs[6 * i], uvs[6 * i + 1]);
					tri.B.UpdateUV(uvs[6 * i + 2], uvs[6 * i + 3]);
					tri.C.UpdateUV(uvs[6 * i + 4], uvs[6 * i + 5]);
				}

				mesh.Add(tri);
			}
		}
	}
}
