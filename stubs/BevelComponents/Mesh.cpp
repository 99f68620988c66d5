// Meshes and OBJ export for the BevelComponents.dll stand-in (see BevelComponents.h).
#include "BevelComponents.h"
#include <fstream>
#include <set>
#include <vector>

// The buffers Mesh.Load packs: 3 floats a vertex and, per face, 3 vertex indices, 6 UV floats (u, v
// of each corner) and a texture id, negative for an untextured face.
struct MeshData
{
	std::vector<float> vertices;
	std::vector<int> faces;
	std::vector<float> uvs;
	std::vector<int> textureIds;
};

BEVEL_API void* Mesh_LoadMesh(const float* vertices, int vertCount, const int* faces, int faceCount,
	const float* uvs, int uvCount, const int* textureIds, int textureCount)
{
	return new MeshData{ { vertices, vertices + 3 * vertCount }, { faces, faces + 3 * faceCount },
		{ uvs, uvs + 6 * uvCount }, { textureIds, textureIds + textureCount } };
}

BEVEL_API void Mesh_Delete(void* mesh)
{
	delete (MeshData*)mesh;
}

// Writes outputFolder/meshName.obj and its .mtl, where material k maps textureNames[k]. The faces
// are grouped by texture id, untextured ones first; the UVs of face i are vt 3i+1 to 3i+3.
BEVEL_API void MeshExporter_ExportObj(void* handle, const char* outputFolder, const char* meshName,
	const char** textureNames, int textureCount)
{
	auto& mesh = *(MeshData*)handle;
	std::string path = std::string(outputFolder) + "/" + meshName;
	std::ofstream mtl(path + ".mtl");
	for (int k = 0; k < textureCount; k++)
		mtl << "newmtl texture" << k << "\nmap_Kd " << textureNames[k] << "\n";

	std::ofstream obj(path + ".obj");
	obj.precision(9);	// the significant digits that read a float back unchanged
	obj << "mtllib " << meshName << ".mtl\n";
	for (size_t i = 0; i < mesh.vertices.size(); i += 3)
		obj << "v " << mesh.vertices[i] << ' ' << mesh.vertices[i + 1] << ' ' << mesh.vertices[i + 2] << '\n';
	for (size_t i = 0; i < mesh.uvs.size(); i += 2)
		obj << "vt " << mesh.uvs[i] << ' ' << mesh.uvs[i + 1] << '\n';
	for (int id : std::set<int>(mesh.textureIds.begin(), mesh.textureIds.end()))
	{
		if (id >= 0) obj << "usemtl texture" << id << '\n';
		for (size_t i = 0; i < mesh.textureIds.size(); i++)
		{
			if (mesh.textureIds[i] != id) continue;
			obj << 'f';
			for (size_t c = 3 * i; c < 3 * i + 3; c++)
			{
				obj << ' ' << mesh.faces[c] + 1;
				if (id >= 0) obj << '/' << c + 1;
			}
			obj << '\n';
		}
	}
}
