// Part of the stand-in for the native engine BevelComponents.dll (see BevelComponents.h).
// Projects: the current scene graph, its file and its temporary folder.
//
// A project file is plain text of this stand-in's own: a keyword a line, then its values, separated
// by blanks; a name runs to the end of its line; every line but the first may be left out.
//   bevelproject 1
//   name <project name>
//   thumbnail <hex>                   256 x 256 pixels of 4 bytes, B G R A
//   cloud <name>   or   mesh <name>   starts a graphic; the lines after it describe it
//   visible <0|1>     aligned <0|1>     transform <16 floats, column-major>
//   points <n>, then n times: x y z status
//                                     status: 0 Default, 1 Selected_Brush, 2 Selected_Cropped,
//                                     3 Selected_Noisy, 4 Cleaned
//   image <width> <height> <21 floats> <hex>
//                                     a camera image: camera position, normal and up, fx fy cx cy,
//                                     k1 k2 p1 p2 k3 k4 k5 k6; width * height pixels of 3 bytes, B G R
//   vertices <n>, then n times: x y z
//   faces <n>, then n times: a b c    vertex indices from 0
//   uvs <n>, then n times: u v        one per vertex
//   texture <width> <height> <hex>    width * height pixels of 4 bytes, B G R A
// A hex value is one word, two digits a byte.
#include "Scene.h"
#include <filesystem>
#include <fstream>
#include <unistd.h>

namespace fs = std::filesystem;

namespace scene
{
	SceneGraph* g_current = nullptr;
	static bool g_dirty = false;
	void Touch() { g_dirty = true; }

	static std::string g_filePath;		// empty: no archive path
	static std::string g_tempFolder;
	static bool g_ownTempFolder;		// made here, so removed with the project
	static const char* TempFile = "project.bevel";

	static fs::path TempRoot() { return fs::temp_directory_path() / "BevelComponents"; }

	static bool ReadCount(std::istream& in, int& n) { return (in >> n) && n >= 0; }

	static bool ReadHex(std::istream& in, std::vector<uint8_t>& bytes, size_t count)
	{
		std::string text;
		if (!(in >> text) || text.size() != 2 * count || text.find_first_not_of("0123456789abcdefABCDEF") != std::string::npos) return false;
		bytes.resize(count);
		for (size_t i = 0; i < count; i++) bytes[i] = (uint8_t)std::stoi(text.substr(2 * i, 2), nullptr, 16);
		return true;
	}

	template <class T> static bool ReadValues(std::istream& in, T* values, size_t count)
	{
		for (size_t i = 0; i < count; i++) in >> values[i];
		return !in.fail();
	}

	// The graph in the file, or null when it can't be read.
	static SceneGraph* Read(const std::string& path)
	{
		std::ifstream in(path);
		std::string word;
		int version, n, width, height;
		if (!(in >> word >> version) || word != "bevelproject") return nullptr;
		auto* scene = new SceneGraph();
		Graphic* graphic = nullptr;
		bool ok = true;
		while (ok && in >> word)
		{
			auto* cloud = graphic && graphic->isCloud ? (PointCloud*)graphic : nullptr;
			auto* mesh = graphic && !graphic->isCloud ? (Mesh*)graphic : nullptr;
			if (word == "name" || word == "cloud" || word == "mesh")
			{
				std::string name;
				std::getline(in, name);
				if (!name.empty()) name.erase(0, 1);
				if (word == "name") scene->name = name;
				else graphic = word == "cloud" ? (Graphic*)scene->Add(scene->clouds, name) : scene->Add(scene->meshes, name);
			}
			else if (word == "thumbnail") ok = ReadHex(in, scene->thumbnail, scene->thumbnail.size());
			else if (word == "visible" && graphic) ok = ReadValues(in, &graphic->visible, 1);
			else if (word == "aligned" && graphic) ok = ReadValues(in, &graphic->aligned, 1);
			else if (word == "transform" && graphic) ok = ReadValues(in, graphic->transform, 16);
			else if (word == "points" && cloud && (ok = ReadCount(in, n)))
			{
				cloud->points.resize(3 * n);
				cloud->statuses.resize(n);
				for (int i = 0; i < n && ok; i++)
					ok = ReadValues(in, &cloud->points[3 * i], 3) && ReadValues(in, &cloud->statuses[i], 1) && cloud->statuses[i] >= Default && cloud->statuses[i] <= Cleaned;
			}
			else if (word == "image" && cloud && (ok = ReadCount(in, width) && ReadCount(in, height)))
			{
				AcquiredImage image{ width, height };
				ok = ReadValues(in, image.camera, 21) && ReadHex(in, image.pixels, (size_t)width * height * 3);
				cloud->images.push_back(image);
			}
			else if (word == "vertices" && mesh && (ok = ReadCount(in, n)))
				mesh->vertices.resize(3 * n), ok = ReadValues(in, mesh->vertices.data(), 3 * n);
			else if (word == "faces" && mesh && (ok = ReadCount(in, n)))
				mesh->faces.resize(3 * n), ok = ReadValues(in, mesh->faces.data(), 3 * n);
			else if (word == "uvs" && mesh && (ok = ReadCount(in, n)))
				mesh->uvs.resize(2 * n), ok = ReadValues(in, mesh->uvs.data(), 2 * n);
			else if (word == "texture" && mesh && (ok = ReadCount(in, mesh->textureWidth) && ReadCount(in, mesh->textureHeight)))
				ok = ReadHex(in, mesh->texture, (size_t)mesh->textureWidth * mesh->textureHeight * 4);
			else ok = false;
		}
		for (auto* mesh : scene->meshes)
		{
			int vertices = (int)mesh->vertices.size() / 3;
			for (int index : mesh->faces) ok &= index >= 0 && index < vertices;
			ok &= mesh->uvs.empty() || (int)mesh->uvs.size() == 2 * vertices;
		}
		if (ok) return scene;
		delete scene;
		return nullptr;
	}

	static std::string Hex(const std::vector<uint8_t>& bytes)
	{
		static const char digits[] = "0123456789abcdef";
		std::string text;
		for (uint8_t b : bytes) text += { digits[b >> 4], digits[b & 15] };
		return text;
	}

	template <class T> static void WriteRows(std::ostream& out, const char* keyword, const std::vector<T>& values, size_t perRow)
	{
		out << keyword << ' ' << values.size() / perRow << '\n';
		for (size_t i = 0; i < values.size(); i++) out << values[i] << (i % perRow == perRow - 1 ? '\n' : ' ');
	}

	static bool Write(const SceneGraph* scene, const std::string& path)
	{
		std::ofstream out(path);
		out.precision(9);
		out << "bevelproject 1\nname " << scene->name << "\nthumbnail " << Hex(scene->thumbnail) << '\n';
		std::vector<Graphic*> graphics(scene->clouds.begin(), scene->clouds.end());
		graphics.insert(graphics.end(), scene->meshes.begin(), scene->meshes.end());
		for (auto* graphic : graphics)
		{
			out << (graphic->isCloud ? "cloud " : "mesh ") << graphic->name << "\nvisible " << graphic->visible
				<< "\naligned " << graphic->aligned << "\ntransform";
			for (float value : graphic->transform) out << ' ' << value;
			out << '\n';
			if (graphic->isCloud)
			{
				auto* cloud = (PointCloud*)graphic;
				out << "points " << cloud->Count() << '\n';
				for (size_t i = 0; i < cloud->Count(); i++)
					out << cloud->points[3 * i] << ' ' << cloud->points[3 * i + 1] << ' ' << cloud->points[3 * i + 2] << ' ' << cloud->statuses[i] << '\n';
				for (auto& image : cloud->images)
				{
					out << "image " << image.width << ' ' << image.height;
					for (float value : image.camera) out << ' ' << value;
					out << ' ' << Hex(image.pixels) << '\n';
				}
				continue;
			}
			auto* mesh = (Mesh*)graphic;
			WriteRows(out, "vertices", mesh->vertices, 3);
			WriteRows(out, "faces", mesh->faces, 3);
			if (!mesh->uvs.empty()) WriteRows(out, "uvs", mesh->uvs, 2);
			if (mesh->textureWidth > 0)
				out << "texture " << mesh->textureWidth << ' ' << mesh->textureHeight << ' ' << Hex(mesh->texture) << '\n';
		}
		return (bool)out.flush();
	}

	// Drops the current graph (its graphics' observers learn of their deletion) and its history.
	static void Release(const std::string& keepFolder = "")
	{
		ClearHistory();
		delete g_current;
		g_current = nullptr;
		std::error_code error;
		if (g_ownTempFolder && g_tempFolder != keepFolder) fs::remove_all(g_tempFolder, error);
		g_filePath.clear();
		g_tempFolder.clear();
		g_dirty = false;
	}

	// Makes the graph current, with a temporary folder of its own unless one is given.
	static void Install(SceneGraph* scene, const std::string& filePath, std::string tempFolder = "")
	{
		static int projects = 0;
		Release(tempFolder);
		g_ownTempFolder = tempFolder.empty();
		if (g_ownTempFolder)
		{
			tempFolder = (TempRoot() / (std::to_string(getpid()) + "-" + std::to_string(++projects))).string();
			std::error_code error;
			fs::create_directories(tempFolder, error);
		}
		g_current = scene;
		g_filePath = filePath;
		g_tempFolder = tempFolder;
	}

	// Writes the project to the file and a copy to the temporary folder.
	static uint32_t Save(const std::string& path)
	{
		if (!g_current) return SceneGraph_NoSceneGraph;
		if (!Write(g_current, path)) return File_Write_Error;
		Write(g_current, (fs::path(g_tempFolder) / TempFile).string());
		g_dirty = false;
		return No_Error;
	}

	// Mono on Linux can't marshal this; it is Windows' SAFEARRAY of one dimension.
	struct SafeArray
	{
		uint16_t dimensions, features;
		uint32_t elementSize, locks;
		void* data;
		uint32_t count;
		int32_t lowerBound;
	};
}

using namespace scene;

BEVEL_API void* ProjectManager_Instance()
{
	if (!g_current) Install(new SceneGraph(), "");
	return &g_current;
}

BEVEL_API void* ProjectManager_DeleteInstance()
{
	Release();
	return nullptr;
}

BEVEL_API void* ProjectManager_GetSceneGraph() { return g_current; }
BEVEL_API int ProjectManager_Thumbnail_Width() { return 256; }
BEVEL_API int ProjectManager_Thumbnail_Height() { return 256; }
BEVEL_API BOOL32 ProjectManager_ProjectNeedSaving() { return g_current && g_dirty; }
BEVEL_API BOOL32 ProjectManager_HasArchivePath() { return !g_filePath.empty(); }
BEVEL_API void ProjectManager_GetCurrentFilePath(char16_t** path) { *path = ToBstr(g_filePath); }
BEVEL_API void ProjectManager_GetTempFolderPath(char16_t** path) { *path = ToBstr(g_tempFolder); }

BEVEL_API uint32_t ProjectManager_CreateProject(const char16_t* filePath, const char16_t* projectName, SceneGraph** handle)
{
	auto* scene = new SceneGraph();
	scene->name = FromUtf16(projectName);
	std::string path = FromUtf16(filePath);
	if (!Write(scene, path))
	{
		delete scene;
		return File_Creation_Error;
	}
	Install(scene, path);
	*handle = scene;
	return No_Error;
}

BEVEL_API uint32_t ProjectManager_LoadProject(const char16_t* filePath, SceneGraph** handle)
{
	std::string path = FromUtf16(filePath);
	SceneGraph* scene = Read(path);
	if (!scene) return File_Read_Error;
	Install(scene, path);
	*handle = scene;
	return No_Error;
}

// Loads the copy that a save left in a temporary folder; the project has no archive path then.
BEVEL_API uint32_t ProjectManager_LoadProjectFromTempFolder(const char16_t* folderPath, SceneGraph** handle)
{
	std::string folder = FromUtf16(folderPath);
	SceneGraph* scene = Read((fs::path(folder) / TempFile).string());
	if (!scene) return File_Read_Error;
	Install(scene, "", folder);
	*handle = scene;
	return No_Error;
}

BEVEL_API uint32_t ProjectManager_UnloadProject()
{
	if (!g_current) return SceneGraph_NoSceneGraph;
	Release();
	return No_Error;
}

BEVEL_API uint32_t ProjectManager_SaveProject()
{
	return g_filePath.empty() && g_current ? File_Write_Error : Save(g_filePath);
}

// Saves to the file, making its folder, and makes that file the project's.
BEVEL_API uint32_t ProjectManager_SaveProjectToNewFolder(const char16_t* filePath)
{
	fs::path path = FromUtf16(filePath);
	std::error_code error;
	if (path.has_parent_path() && !fs::is_directory(path.parent_path()) && !fs::create_directories(path.parent_path(), error))
		return File_Creation_Error;
	uint32_t result = Save(path.string());
	if (result == No_Error) g_filePath = path.string();
	return result;
}

BEVEL_API uint32_t ProjectManager_ExtractThumbnailFromProjectFile(const char16_t* filePath, uint8_t* thumbnail)
{
	SceneGraph* scene = Read(FromUtf16(filePath));
	if (!scene) return File_Read_Error;
	memcpy(thumbnail, scene->thumbnail.data(), scene->thumbnail.size());
	delete scene;
	return No_Error;
}

BEVEL_API uint32_t ProjectManager_ExtractProjectNameFromProjectFile(const char16_t* filePath, char16_t** name)
{
	SceneGraph* scene = Read(FromUtf16(filePath));
	*name = ToBstr(scene ? scene->name : "");
	uint32_t result = scene ? No_Error : File_Read_Error;
	delete scene;
	return result;
}

// The temporary folders that hold a saved copy of a project, at most maxSize of them.
BEVEL_API uint32_t ProjectManager_GetTemporarySavedProjectsList(SafeArray** list, int maxSize)
{
	std::vector<char16_t*> folders;
	std::error_code error;
	for (auto& entry : fs::directory_iterator(TempRoot(), error))
		if ((int)folders.size() < maxSize && fs::exists(entry.path() / TempFile)) folders.push_back(ToBstr(entry.path().string()));
	auto** data = (char16_t**)calloc(folders.size() + 1, sizeof(char16_t*));
	std::copy(folders.begin(), folders.end(), data);
	*list = new SafeArray{ 1, 0x100 /* FADF_BSTR */, sizeof(char16_t*), 0, data, (uint32_t)folders.size(), 0 };
	return No_Error;
}
