// Part of the stand-in for the native engine BevelComponents.dll (see BevelComponents.h).
// Scene graph: graphics and their observers, point clouds with their point statuses, meshes, and
// the marking of points across the visible clouds (crop, noise, clean).
#include "Scene.h"
#include <algorithm>
#include <cfloat>
#include <cmath>
#include <cstdio>

namespace scene
{
	static uint64_t g_nextUid = 1;

	Graphic::Graphic(bool cloud) : uid(g_nextUid++), isCloud(cloud) {}

	void Graphic::Notify(int property)
	{
		// A callback may unregister itself, so a copy is called.
		std::vector<ObserverCallback> callbacks;
		for (auto& o : observers) callbacks.push_back(o.second);
		for (auto callback : callbacks) callback(property);
	}

	void Graphic::Transform(const float* p, float* out) const
	{
		for (int r = 0; r < 3; r++)
			out[r] = transform[r] * p[0] + transform[4 + r] * p[1] + transform[8 + r] * p[2] + transform[12 + r];
	}

	StatusSnapshot SceneGraph::Snapshot(bool visibleOnly) const
	{
		StatusSnapshot snapshot;
		for (auto* cloud : clouds)
			if (cloud->visible || !visibleOnly) snapshot.emplace_back(cloud, cloud->statuses);
		return snapshot;
	}

	SceneGraph::~SceneGraph()
	{
		for (auto* graphic : owned)
		{
			graphic->Notify(Deletion);
			delete graphic;
		}
	}

	void SetStatuses(PointCloud* cloud, const std::vector<int>& statuses)
	{
		bool cleaning = false;
		for (size_t i = 0; i < statuses.size(); i++)
			cleaning |= (statuses[i] == Cleaned) != (cloud->statuses[i] == Cleaned);
		cloud->statuses = statuses;
		Touch();
		cloud->Notify(cleaning ? StatusCleaned : StatusSelection);
	}

	void SetVisible(Graphic* graphic, bool visible)
	{
		graphic->visible = visible;
		Touch();
		graphic->Notify(Visibility);
	}

	void SetName(Graphic* graphic, const std::string& name)
	{
		graphic->name = name;
		Touch();
		graphic->Notify(Name);
	}

	void SetTransform(Graphic* graphic, const float* matrix)
	{
		memcpy(graphic->transform, matrix, sizeof graphic->transform);
		Touch();
		graphic->Notify(TransformMat);
	}

	template <class T> static void InsertAt(std::vector<T*>& list, Graphic* graphic, int index)
	{
		list.insert(list.begin() + std::min((size_t)index, list.size()), (T*)graphic);
	}

	void Insert(SceneGraph* scene, Graphic* graphic, int index)
	{
		if (graphic->isCloud) InsertAt(scene->clouds, graphic, index);
		else InsertAt(scene->meshes, graphic, index);
		Touch();
	}

	template <class T> static int RemoveFrom(std::vector<T*>& list, Graphic* graphic)
	{
		auto at = std::find(list.begin(), list.end(), (T*)graphic);
		if (at == list.end()) return -1;
		int index = (int)(at - list.begin());
		list.erase(at);
		return index;
	}

	int Remove(SceneGraph* scene, Graphic* graphic)
	{
		Touch();
		return graphic->isCloud ? RemoveFrom(scene->clouds, graphic) : RemoveFrom(scene->meshes, graphic);
	}
}

using namespace scene;
typedef std::map<std::string, ObserverCallback> Observers;

static bool IsSelected(int status) { return status == Brush || status == Cropped || status == Noisy; }

// ---- Graphic ----

BEVEL_API uint64_t Graphic_GetUID(Graphic* graphic) { return graphic->uid; }
BEVEL_API BOOL32 Graphic_GetVisible(Graphic* graphic) { return graphic->visible; }
BEVEL_API BOOL32 Graphic_IsAligned(Graphic* graphic) { return graphic->aligned; }
BEVEL_API char16_t* Graphic_GetName(Graphic* graphic) { return ToBstr(graphic->name); }
BEVEL_API float* Graphic_GetTransformData(Graphic* graphic) { return graphic->transform; }
BEVEL_API void Graphic_SetTransformData(Graphic* graphic, const float* matrix) { SetTransform(graphic, matrix); }
BEVEL_API void* Graphic_GetGraphicObserver(Graphic* graphic) { return &graphic->observers; }

// Nothing is drawn here.
BEVEL_API int Graphic_Bind(Graphic*) { return 0; }
BEVEL_API void Graphic_Draw(Graphic*) {}
BEVEL_API int Graphic_UnBind(Graphic*) { return 0; }

BEVEL_API void Graphic_SetVisible(Graphic* graphic, BOOL32 visible, BOOL32 canUndo)
{
	if (graphic->visible == (bool)visible) return;
	if (canUndo) Record(new Command{ VisibilityCmd, graphic, {}, { graphic->visible, (bool)visible } });
	SetVisible(graphic, visible);
}

BEVEL_API void Graphic_SetName(Graphic* graphic, const char16_t* name)
{
	std::string value = FromUtf16(name);
	if (value == graphic->name) return;
	Record(new Command{ NameCmd, graphic, { graphic->name, value } });
	SetName(graphic, value);
}

BEVEL_API void Graphic_Translate(Graphic* graphic, float tx, float ty, float tz)
{
	float matrix[16];
	memcpy(matrix, graphic->transform, sizeof matrix);
	matrix[12] += tx;
	matrix[13] += ty;
	matrix[14] += tz;
	SetTransform(graphic, matrix);
}

BEVEL_API void Graphic_SetPosition(Graphic* graphic, float x, float y, float z)
{
	float matrix[16];
	memcpy(matrix, graphic->transform, sizeof matrix);
	matrix[12] = x;
	matrix[13] = y;
	matrix[14] = z;
	SetTransform(graphic, matrix);
}

BEVEL_API void Graphic_TransformChangeStart(Graphic* graphic)
{
	memcpy(graphic->transformAtStart, graphic->transform, sizeof graphic->transform);
}

BEVEL_API void Graphic_TransformChangeStop(Graphic* graphic)
{
	if (!memcmp(graphic->transformAtStart, graphic->transform, sizeof graphic->transform)) return;
	auto* command = new Command{ TransformCmd, graphic };
	memcpy(command->transform[0], graphic->transformAtStart, sizeof graphic->transform);
	memcpy(command->transform[1], graphic->transform, sizeof graphic->transform);
	Record(command);
}

// A name is valid when it is not empty and holds no path characters.
BEVEL_API BOOL32 Graphic_IsNameValid(const char16_t* name)
{
	std::string value = FromUtf16(name);
	return !value.empty() && value.find_first_of("/\\:*?\"<>|") == std::string::npos;
}

BEVEL_API int GraphicObserver_RegisterCallback(Observers* observers, const char16_t* id, ObserverCallback callback)
{
	(*observers)[FromUtf16(id)] = callback;
	return 0;
}

BEVEL_API int GraphicObserver_UnregisterCallback(Observers* observers, const char16_t* id)
{
	observers->erase(FromUtf16(id));
	return 0;
}

// ---- SceneGraph ----

BEVEL_API void SceneGraph_Delete(SceneGraph* scene)
{
	if (scene == g_current)
	{
		ClearHistory();
		g_current = nullptr;
	}
	delete scene;
}

BEVEL_API void SceneGraph_ToConsole(SceneGraph* scene)
{
	printf("SceneGraph '%s'\n", scene->name.c_str());
	for (auto* cloud : scene->clouds)
		printf("  cloud %llu '%s' visible %d aligned %d: %zu points, %zu images\n", (unsigned long long)cloud->uid,
			cloud->name.c_str(), cloud->visible, cloud->aligned, cloud->Count(), cloud->images.size());
	for (auto* mesh : scene->meshes)
		printf("  mesh %llu '%s' visible %d: %zu vertices, %zu faces, texture %d x %d\n", (unsigned long long)mesh->uid,
			mesh->name.c_str(), mesh->visible, mesh->vertices.size() / 3, mesh->faces.size() / 3, mesh->textureWidth, mesh->textureHeight);
	fflush(stdout);
}

BEVEL_API char16_t* SceneGraph_GetName(SceneGraph* scene) { return ToBstr(scene->name); }

BEVEL_API void SceneGraph_SetName(SceneGraph* scene, const char16_t* name)
{
	scene->name = FromUtf16(name);
	Touch();
}

// The image's rows are 4-byte aligned (a locked bitmap); it is scaled to the 256 x 256 BGRA
// thumbnail. Only 3 or 4 channels are read.
BEVEL_API void SceneGraph_UpdateThumbnail(SceneGraph* scene, const uint8_t* image, int width, int height, int channels)
{
	if (channels != 3 && channels != 4) return;
	int stride = (width * channels + 3) & ~3;
	for (int y = 0; y < 256; y++)
		for (int x = 0; x < 256; x++)
		{
			const uint8_t* source = image + (y * height / 256) * stride + (x * width / 256) * channels;
			uint8_t* target = &scene->thumbnail[(y * 256 + x) * 4];
			memcpy(target, source, 3);
			target[3] = channels == 4 ? source[3] : 255;
		}
	Touch();
}

BEVEL_API void SceneGraph_GetThumbnail(SceneGraph* scene, uint8_t* image)
{
	memcpy(image, scene->thumbnail.data(), scene->thumbnail.size());
}

BEVEL_API void* SceneGraph_CreatePointCloud(SceneGraph* scene, const char16_t* name)
{
	Touch();
	return scene->Add(scene->clouds, FromUtf16(name));
}

BEVEL_API void* SceneGraph_CreateMesh(SceneGraph* scene, const char16_t* name)
{
	Touch();
	return scene->Add(scene->meshes, FromUtf16(name));
}

BEVEL_API int SceneGraph_PointCloudCount(SceneGraph* scene) { return (int)scene->clouds.size(); }
BEVEL_API int SceneGraph_MeshCount(SceneGraph* scene) { return (int)scene->meshes.size(); }
BEVEL_API void* SceneGraph_GetPointCloud(SceneGraph* scene, int index) { return scene->clouds[index]; }
BEVEL_API void* SceneGraph_GetMesh(SceneGraph* scene, int index) { return scene->meshes[index]; }

BEVEL_API void SceneGraph_GetPointClouds(SceneGraph* scene, void** handles)
{
	std::copy(scene->clouds.begin(), scene->clouds.end(), handles);
}

BEVEL_API void SceneGraph_GetMeshes(SceneGraph* scene, void** handles)
{
	std::copy(scene->meshes.begin(), scene->meshes.end(), handles);
}

// A graphic removed with undo is kept for the command; without, its observers learn of the
// deletion. Either way it lives on until its graph is deleted.
static void* RemoveGraphic(SceneGraph* scene, Graphic* graphic, BOOL32 canUndo)
{
	int index = Remove(scene, graphic);
	if (canUndo) Record(new Command{ DeleteCmd, graphic, {}, {}, {}, {}, {}, scene, index });
	else graphic->Notify(Deletion);
	return nullptr;
}

BEVEL_API void* SceneGraph_RemovePointCloud(SceneGraph* scene, int index, BOOL32 canUndo)
{
	return RemoveGraphic(scene, scene->clouds[index], canUndo);
}

BEVEL_API void* SceneGraph_RemoveMesh(SceneGraph* scene, int index, BOOL32 canUndo)
{
	return RemoveGraphic(scene, scene->meshes[index], canUndo);
}

// ---- Point statuses across the graph ----

BEVEL_API void SceneGraph_PointStatusUpdateStart(SceneGraph* scene)
{
	scene->updating = true;
	scene->statusesAtStart = scene->Snapshot(false);
}

BEVEL_API void SceneGraph_PointStatusUpdateStartWithUI(SceneGraph* scene, float autoClean, float cropTop, float cropBottom, float cropRadius)
{
	SceneGraph_PointStatusUpdateStart(scene);
	float ui[4] = { autoClean, cropTop, cropBottom, cropRadius };
	memcpy(scene->uiAtStart, ui, sizeof ui);
}

static void StopUpdate(SceneGraph* scene, int code, const float* ui)
{
	if (!scene->updating) return;
	scene->updating = false;
	RecordStatusChange(scene->statusesAtStart, code, scene->uiAtStart, ui);
	scene->statusesAtStart.clear();
}

BEVEL_API void SceneGraph_PointStatusUpdateStop(SceneGraph* scene) { StopUpdate(scene, StatusCmd, nullptr); }

// The entry point's name is spelt as BrivaNix declares it.
BEVEL_API void SceneGraph_PointStatusUpdateStoptWithUI(SceneGraph* scene, float autoClean, float cropTop, float cropBottom, float cropRadius)
{
	float ui[4] = { autoClean, cropTop, cropBottom, cropRadius };
	StopUpdate(scene, StatusUICmd, ui);
}

// The cylinder stands on the Y axis through the centre of the visible points' bounding box: its
// bottom and top lie at those fractions of the box's height, its radius is that fraction of the
// box's half diagonal in X and Z. Default points outside become Selected_Cropped; cropped points
// inside go back to Default. Other statuses are kept.
BEVEL_API void SceneGraph_MarkSelectedOutsideRelativeBBRangeInVisiblePointCloud(SceneGraph* scene, float top, float bottom, float radius)
{
	float lo[3] = { FLT_MAX, FLT_MAX, FLT_MAX }, hi[3] = { -FLT_MAX, -FLT_MAX, -FLT_MAX };
	MarkVisiblePoints(scene, [&](PointCloud*, std::vector<int>&, size_t, const float* p)
	{
		for (int k = 0; k < 3; k++)
		{
			lo[k] = std::min(lo[k], p[k]);
			hi[k] = std::max(hi[k], p[k]);
		}
	});
	float cx = (lo[0] + hi[0]) / 2, cz = (lo[2] + hi[2]) / 2;
	float halfDiagonal = std::hypot(hi[0] - lo[0], hi[2] - lo[2]) / 2;
	const float e = 1e-5f;
	MarkVisiblePoints(scene, [&](PointCloud*, std::vector<int>& statuses, size_t i, const float* p)
	{
		float height = (p[1] - lo[1]) / (hi[1] - lo[1]);
		bool outside = height > top + e || height < bottom - e || std::hypot(p[0] - cx, p[2] - cz) > radius * halfDiagonal * (1 + e);
		if (outside && statuses[i] == Default) statuses[i] = Cropped;
		else if (!outside && statuses[i] == Cropped) statuses[i] = Default;
	});
}

// In each visible cloud, that percentage (0 to 100) of the non-cleaned points, the farthest from
// their centroid, become Selected_Noisy if they are Default. The work is done when the call
// returns: no task.
BEVEL_API void* SceneGraph_MarkNoisyPointsThreaded(SceneGraph* scene, float percent)
{
	for (auto* cloud : scene->clouds)
	{
		if (!cloud->visible) continue;
		std::vector<size_t> kept;
		double centre[3] = { 0, 0, 0 };
		for (size_t i = 0; i < cloud->Count(); i++)
			if (cloud->statuses[i] != Cleaned)
			{
				kept.push_back(i);
				for (int k = 0; k < 3; k++) centre[k] += cloud->points[3 * i + k];
			}
		if (kept.empty()) continue;
		auto distance = [&](size_t i)
		{
			double d = 0;
			for (int k = 0; k < 3; k++) d += std::pow(cloud->points[3 * i + k] - centre[k] / kept.size(), 2);
			return d;
		};
		std::stable_sort(kept.begin(), kept.end(), [&](size_t a, size_t b) { return distance(a) > distance(b); });
		std::vector<int> statuses = cloud->statuses;
		size_t noisy = std::min(kept.size(), (size_t)std::lround(kept.size() * percent / 100));
		for (size_t n = 0; n < noisy; n++)
			if (statuses[kept[n]] == Default) statuses[kept[n]] = Noisy;
		if (statuses != cloud->statuses) SetStatuses(cloud, statuses);
	}
	return nullptr;
}

BEVEL_API void SceneGraph_MarkSelectedPointsInVisiblePointCloudsAsCleaned(SceneGraph* scene)
{
	StatusSnapshot before = scene->Snapshot(true);
	MarkVisiblePoints(scene, [](PointCloud*, std::vector<int>& statuses, size_t i, const float*)
	{
		if (IsSelected(statuses[i])) statuses[i] = Cleaned;
	});
	RecordStatusChange(before, StatusCmd, nullptr, nullptr);
}

// ---- PointCloud ----

BEVEL_API int PointCloud_GetPointCount(PointCloud* cloud) { return (int)cloud->Count(); }

BEVEL_API int PointCloud_GetNonCleanedPointCount(PointCloud* cloud)
{
	return (int)std::count_if(cloud->statuses.begin(), cloud->statuses.end(), [](int s) { return s != Cleaned; });
}

BEVEL_API int PointCloud_GetSelectedPointCount(PointCloud* cloud)
{
	return (int)std::count_if(cloud->statuses.begin(), cloud->statuses.end(), IsSelected);
}

BEVEL_API void PointCloud_GetTransformedPoints(PointCloud* cloud, float* xyz, int* statuses)
{
	for (size_t i = 0; i < cloud->Count(); i++)
	{
		cloud->Transform(&cloud->points[3 * i], xyz + 3 * i);
		statuses[i] = cloud->statuses[i];
	}
}

BEVEL_API void PointCloud_UpdatePointStatus(PointCloud* cloud, const int* indices, int count, int status, BOOL32 canUndo)
{
	StatusSnapshot before = { { cloud, cloud->statuses } };
	std::vector<int> statuses = cloud->statuses;
	for (int n = 0; n < count; n++) statuses[indices[n]] = status;
	if (statuses == cloud->statuses) return;
	SetStatuses(cloud, statuses);
	if (canUndo) RecordStatusChange(before, StatusCmd, nullptr, nullptr);
}

BEVEL_API void PointCloud_DeselectNoisyPoints(PointCloud* cloud)
{
	std::vector<int> statuses = cloud->statuses;
	std::replace(statuses.begin(), statuses.end(), (int)Noisy, (int)Default);
	if (statuses != cloud->statuses) SetStatuses(cloud, statuses);
}

BEVEL_API int PointCloud_GetAcquiredImagesCount(PointCloud* cloud) { return (int)cloud->images.size(); }

BEVEL_API void PointCloud_GetAcquiredImageSize(PointCloud* cloud, int index, int* width, int* height)
{
	*width = cloud->images[index].width;
	*height = cloud->images[index].height;
}

BEVEL_API void PointCloud_GetAcquiredImage(PointCloud* cloud, int index, uint8_t* pixels, float* camera)
{
	const AcquiredImage& image = cloud->images[index];
	memcpy(pixels, image.pixels.data(), image.pixels.size());
	memcpy(camera, image.camera, sizeof image.camera);
}

// ---- Mesh ----

BEVEL_API int Mesh_GetVerticesCount(Mesh* mesh) { return (int)mesh->vertices.size() / 3; }
BEVEL_API int Mesh_GetFacesCount(Mesh* mesh) { return (int)mesh->faces.size() / 3; }
BEVEL_API BOOL32 Mesh_HasTexture(Mesh* mesh) { return mesh->textureWidth > 0; }

BEVEL_API void Mesh_GetVertices(Mesh* mesh, float* xyz) { std::copy(mesh->vertices.begin(), mesh->vertices.end(), xyz); }
BEVEL_API void Mesh_GetFaces(Mesh* mesh, int* indices) { std::copy(mesh->faces.begin(), mesh->faces.end(), indices); }

// Vertices without UVs give zeros.
BEVEL_API void Mesh_GetUVs(Mesh* mesh, float* uvs)
{
	std::fill(uvs, uvs + mesh->vertices.size() / 3 * 2, 0.0f);
	std::copy(mesh->uvs.begin(), mesh->uvs.end(), uvs);
}

// Six floats a face, the (u, v) of its three corners. A corner's UV becomes its vertex's; where the
// vertex already has another UV (a texture seam), the corner takes a copy of the vertex with its
// own UV, so the mesh may gain vertices.
BEVEL_API void Mesh_UpdateUVs(Mesh* mesh, const float* uvs, int count)
{
	size_t vertexCount = mesh->vertices.size() / 3;
	mesh->uvs.assign(vertexCount * 2, 0.0f);
	std::vector<bool> hasUV(vertexCount);
	std::vector<std::vector<int>> copies(vertexCount);
	for (size_t f = 0; f < mesh->faces.size() / 3 && (int)(6 * f + 6) <= count; f++)
		for (int c = 0; c < 3; c++)
		{
			int& vertex = mesh->faces[3 * f + c];
			const float* uv = uvs + 6 * f + 2 * c;
			auto sameUV = [&](int v) { return mesh->uvs[2 * v] == uv[0] && mesh->uvs[2 * v + 1] == uv[1]; };
			if (!hasUV[vertex])
			{
				hasUV[vertex] = true;
				std::copy(uv, uv + 2, &mesh->uvs[2 * vertex]);
			}
			else if (!sameUV(vertex))
			{
				auto copy = std::find_if(copies[vertex].begin(), copies[vertex].end(), sameUV);
				if (copy != copies[vertex].end())
				{
					vertex = *copy;
					continue;
				}
				int added = (int)(mesh->vertices.size() / 3);
				float position[3] = { mesh->vertices[3 * vertex], mesh->vertices[3 * vertex + 1], mesh->vertices[3 * vertex + 2] };
				mesh->vertices.insert(mesh->vertices.end(), position, position + 3);
				mesh->uvs.insert(mesh->uvs.end(), uv, uv + 2);
				copies[vertex].push_back(added);
				vertex = added;
			}
		}
	Touch();
}

BEVEL_API void Mesh_GetTextureSize(Mesh* mesh, int* width, int* height)
{
	*width = mesh->textureWidth;
	*height = mesh->textureHeight;
}

BEVEL_API void Mesh_GetTexture(Mesh* mesh, uint8_t* pixels)
{
	std::copy(mesh->texture.begin(), mesh->texture.end(), pixels);
}

BEVEL_API void Mesh_UpdateTexture(Mesh* mesh, const uint8_t* pixels, int width, int height)
{
	mesh->textureWidth = width;
	mesh->textureHeight = height;
	mesh->texture.assign(pixels, pixels + width * height * 4);
	Touch();
}
