// Part of the stand-in for the native engine BevelComponents.dll (see BevelComponents.h).
// Tasks (MFTask): alignment, meshing, texturing and the export of the visible point clouds. A task
// holds its work, which runs on the caller's thread when the task is joined; a task stopped before
// that is cancelled. Progress goes to the registered callbacks.
#include "Scene.h"
#include <algorithm>
#include <cmath>
#include <fstream>
#include <functional>
#include <numeric>

namespace scene
{
	struct Task
	{
		std::function<uint32_t(Task&)> work;
		bool stopped = false, joined = false;
		uint32_t result = No_Error;
		void (*progress)(float) = nullptr;
		void (*verbose)(float, const char*) = nullptr;

		void Report(float value, const char* message)
		{
			if (progress) progress(value);
			if (verbose) verbose(value, message);
		}
	};

	// The non-cleaned points of the visible clouds under their transforms, x, y, z a point.
	static std::vector<float> VisiblePoints(SceneGraph* scene)
	{
		std::vector<float> points;
		MarkVisiblePoints(scene, [&](PointCloud*, std::vector<int>&, size_t, const float* p) { points.insert(points.end(), p, p + 3); });
		return points;
	}

	// The angle of each point around the vertical axis through the points' centre.
	static std::vector<float> Angles(const std::vector<float>& points)
	{
		size_t n = points.size() / 3;
		float cx = 0, cz = 0;
		for (size_t i = 0; i < n; i++)
		{
			cx += points[3 * i] / n;
			cz += points[3 * i + 2] / n;
		}
		std::vector<float> angles(n);
		for (size_t i = 0; i < n; i++) angles[i] = std::atan2(points[3 * i + 2] - cz, points[3 * i] - cx);
		return angles;
	}

	// The points sorted by height fall into about sqrt(n) rows, each sorted by angle; each pair of
	// neighbouring rows is zipped into a strip of triangles.
	static std::vector<int> Triangulate(const std::vector<float>& points)
	{
		size_t n = points.size() / 3, rows = (size_t)std::lround(std::sqrt((double)n));
		std::vector<float> angles = Angles(points);
		std::vector<int> order(n), faces;
		std::iota(order.begin(), order.end(), 0);
		std::stable_sort(order.begin(), order.end(), [&](int a, int b) { return points[3 * a + 1] < points[3 * b + 1]; });
		for (size_t r = 0; r < rows; r++)
			std::stable_sort(order.begin() + r * n / rows, order.begin() + (r + 1) * n / rows, [&](int a, int b) { return angles[a] < angles[b]; });
		for (size_t r = 0; r + 1 < rows; r++)
		{
			const int* a = &order[r * n / rows];
			const int* b = &order[(r + 1) * n / rows];
			size_t i = 0, j = 0, na = (r + 1) * n / rows - r * n / rows, nb = (r + 2) * n / rows - (r + 1) * n / rows;
			while (i + 1 < na || j + 1 < nb)
			{
				bool advanceA = j + 1 >= nb || (i + 1 < na && angles[a[i + 1]] <= angles[b[j + 1]]);
				faces.insert(faces.end(), { a[i], b[j], advanceA ? a[++i] : b[++j] });
			}
		}
		return faces;
	}

	static Task* Export(SceneGraph* scene, const char16_t* file, bool ply)
	{
		std::string path = FromUtf16(file);
		return new Task{ [=](Task& task) -> uint32_t
		{
			std::vector<float> points = VisiblePoints(scene);
			std::ofstream out(path);
			out.precision(9);	// the significant digits that read a float back unchanged
			task.Report(0, "Exporting point clouds");
			if (ply)
				out << "ply\nformat ascii 1.0\nelement vertex " << points.size() / 3
					<< "\nproperty float x\nproperty float y\nproperty float z\nend_header\n";
			for (size_t i = 0; i < points.size(); i += 3)
				out << points[i] << ' ' << points[i + 1] << ' ' << points[i + 2] << '\n';
			if (!out.flush()) return File_Write_Error;
			task.Report(1, "Point clouds exported");
			return No_Error;
		} };
	}
}

using namespace scene;

BEVEL_API void MFTask_Stop(Task* task) { task->stopped = true; }
BEVEL_API void MFTask_Delete(Task* task) { delete task; }

BEVEL_API uint32_t MFTask_Join(Task* task)
{
	if (!task->joined)
	{
		task->joined = true;
		task->result = task->stopped ? MFTask_TaskCancelled : task->work(*task);
	}
	return task->result;
}

BEVEL_API int MFTask_RegisterProgressCallback(Task* task, void (*callback)(float))
{
	task->progress = callback;
	return 0;
}

BEVEL_API int MFTask_RegisterVerboseProgressCallback(Task* task, void (*callback)(float, const char*))
{
	task->verbose = callback;
	return 0;
}

BEVEL_API Task* SceneGraph_ToggleAlignCloudByUID(SceneGraph* scene, uint64_t uid)
{
	return new Task{ [=](Task& task) -> uint32_t
	{
		for (auto* cloud : scene->clouds)
			if (cloud->uid == uid)
			{
				task.Report(0, "Aligning");
				cloud->aligned = !cloud->aligned;
				Touch();
				cloud->Notify(Alignment);
				task.Report(1, "Aligned");
				return No_Error;
			}
		return MFTask_AlignmentFailed;
	} };
}

// The mesh's vertices are the visible clouds' non-cleaned points; the octree depth goes unused.
BEVEL_API Task* SceneGraph_MeshVisiblePointClouds(SceneGraph* scene, int octreeDepth)
{
	return new Task{ [=](Task& task) -> uint32_t
	{
		std::vector<float> points = VisiblePoints(scene);
		if (points.size() < 9) return MFTask_MeshingFailed;
		task.Report(0, "Meshing");
		Mesh* mesh = scene->Add(scene->meshes, "Mesh");
		mesh->faces = Triangulate(points);
		mesh->vertices = std::move(points);
		Touch();
		task.Report(1, "Meshed");
		return No_Error;
	} };
}

// The first mesh's UVs unwrap its vertices around the vertical axis (u the angle, v the height);
// its 64 x 64 texture is grey, with each vertex's texel coloured by its place in the mesh's box.
BEVEL_API Task* SceneGraph_TexturizeMesh(SceneGraph* scene)
{
	return new Task{ [=](Task& task) -> uint32_t
	{
		if (scene->meshes.empty() || scene->meshes[0]->vertices.empty()) return MFTask_TexturingFailed;
		task.Report(0, "Texturing");
		Mesh* mesh = scene->meshes[0];
		const std::vector<float>& v = mesh->vertices;
		const int size = 64;
		float lo[3], hi[3];
		for (int k = 0; k < 3; k++)
		{
			lo[k] = hi[k] = v[k];
			for (size_t i = k; i < v.size(); i += 3) lo[k] = std::min(lo[k], v[i]), hi[k] = std::max(hi[k], v[i]);
		}
		auto place = [&](size_t i, int k) { return hi[k] > lo[k] ? (v[3 * i + k] - lo[k]) / (hi[k] - lo[k]) : 0; };
		std::vector<float> angles = Angles(v);
		mesh->uvs.resize(v.size() / 3 * 2);
		mesh->texture.assign(size * size * 4, 128);
		for (size_t i = 0; i < v.size() / 3; i++)
		{
			float u = (angles[i] + (float)M_PI) / (2 * (float)M_PI), t = place(i, 1);
			mesh->uvs[2 * i] = u;
			mesh->uvs[2 * i + 1] = t;
			uint8_t* texel = &mesh->texture[(std::min(size - 1, (int)(t * size)) * size + std::min(size - 1, (int)(u * size))) * 4];
			for (int k = 0; k < 3; k++) texel[2 - k] = (uint8_t)(255 * place(i, k));
		}
		for (size_t p = 3; p < mesh->texture.size(); p += 4) mesh->texture[p] = 255;
		mesh->textureWidth = mesh->textureHeight = size;
		Touch();
		task.Report(1, "Textured");
		return No_Error;
	} };
}

BEVEL_API Task* FileExporter_ExportVisiblePointClouds_PLY_Threaded(SceneGraph* scene, const char16_t* file) { return Export(scene, file, true); }
BEVEL_API Task* FileExporter_ExportVisiblePointClouds_XYZ_Threaded(SceneGraph* scene, const char16_t* file) { return Export(scene, file, false); }
