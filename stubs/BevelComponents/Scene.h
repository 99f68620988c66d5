// The editor's half of the engine stand-in (see BevelComponents.h): the scene graph of point
// clouds and meshes, their observers, the undo history, the project and the tasks. Everything
// runs on the calling thread; observers are called there too.
#pragma once

#include "BevelComponents.h"
#include <map>
#include <vector>

namespace scene
{
	// BrivaNix's ObservableProperty, PointStatus, BrivaNixCommandReturnCode and BrivaNixErrorCode.
	enum Property { Visibility = 10, Name, TransformMat, Alignment, Deletion, StatusSelection = 22, StatusCleaned };
	enum Status { Default, Brush, Cropped, Noisy, Cleaned };
	enum Code { NameCmd = 1, TransformCmd, VisibilityCmd, StatusCmd, StatusUICmd, DeleteCmd, NoUndo = -1, NoRedo = -2 };
	enum Error : uint32_t { No_Error, File_Read_Error, File_Write_Error, File_Creation_Error, SceneGraph_NoSceneGraph = 9,
		MFTask_NoTask, MFTask_AlignmentFailed, MFTask_MeshingFailed, MFTask_TexturingFailed, MFTask_TaskCancelled };

	typedef void (*ObserverCallback)(int property);

	struct Graphic
	{
		uint64_t uid;
		bool visible = true;
		bool aligned = false;
		bool isCloud;
		std::string name;
		float transform[16] = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
		float transformAtStart[16] = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
		std::map<std::string, ObserverCallback> observers;

		explicit Graphic(bool cloud);
		virtual ~Graphic() {}
		void Notify(int property);
		// p under the transform (column-major, so the translation is transform[12..14]).
		void Transform(const float* p, float* out) const;
	};

	// A camera image: width * height * 3 bytes of BGR rows; camera holds position, normal, up,
	// fx, fy, cx, cy, k1, k2, p1, p2, k3, k4, k5, k6.
	struct AcquiredImage
	{
		int width, height;
		std::vector<uint8_t> pixels;
		float camera[21];
	};

	struct PointCloud : Graphic
	{
		std::vector<float> points;	// x, y, z a point
		std::vector<int> statuses;
		std::vector<AcquiredImage> images;
		PointCloud() : Graphic(true) {}
		size_t Count() const { return statuses.size(); }
	};

	struct Mesh : Graphic
	{
		std::vector<float> vertices;	// x, y, z a vertex
		std::vector<int> faces;			// three vertex indices a face
		std::vector<float> uvs;			// u, v a vertex, or empty
		int textureWidth = 0, textureHeight = 0;
		std::vector<uint8_t> texture;	// BGRA rows
		Mesh() : Graphic(false) {}
	};

	typedef std::vector<std::pair<PointCloud*, std::vector<int>>> StatusSnapshot;

	struct SceneGraph
	{
		std::string name;
		std::vector<PointCloud*> clouds;
		std::vector<Mesh*> meshes;
		std::vector<Graphic*> owned;	// every graphic made for this graph, freed with it
		std::vector<uint8_t> thumbnail = std::vector<uint8_t>(256 * 256 * 4);
		bool updating = false;			// between PointStatusUpdateStart and Stop
		StatusSnapshot statusesAtStart;
		float uiAtStart[4];

		// Makes a graphic of this graph at the end of its list (clouds or meshes).
		template <class T> T* Add(std::vector<T*>& list, const std::string& graphicName)
		{
			auto* graphic = new T();
			graphic->name = graphicName;
			owned.push_back(graphic);
			list.push_back(graphic);
			return graphic;
		}
		StatusSnapshot Snapshot(bool visibleOnly) const;
		~SceneGraph();
	};

	// The project holds the current scene graph; Touch marks it as needing a save.
	extern SceneGraph* g_current;
	void Touch();

	// An undoable change: side 0 of each pair is before it, side 1 after it.
	struct Command
	{
		int code;
		Graphic* graphic;
		std::string names[2];
		bool visible[2];
		float transform[2][16];
		StatusSnapshot statuses[2];
		float ui[2][4];
		SceneGraph* scene;
		int index;

		void Apply(int side);
	};

	// Adds a command to the history and drops the redo list.
	void Record(Command* command);
	void ClearHistory();
	// Records the statuses changed since the snapshot as one command, if any changed.
	void RecordStatusChange(const StatusSnapshot& before, int code, const float* uiBefore, const float* uiAfter);

	// Graph changes shared by the calls and undo/redo; each notifies observers and touches.
	void SetStatuses(PointCloud* cloud, const std::vector<int>& statuses);
	void SetVisible(Graphic* graphic, bool visible);
	void SetName(Graphic* graphic, const std::string& name);
	void SetTransform(Graphic* graphic, const float* matrix);
	void Insert(SceneGraph* scene, Graphic* graphic, int index);
	int Remove(SceneGraph* scene, Graphic* graphic);

	// Calls mark(cloud, statuses, i, point) for each non-cleaned point of each visible cloud, with the
	// point under its cloud's transform, then sets the statuses of each cloud that mark changed.
	template <class F> void MarkVisiblePoints(SceneGraph* scene, F mark)
	{
		for (auto* cloud : scene->clouds)
		{
			if (!cloud->visible) continue;
			std::vector<int> statuses = cloud->statuses;
			for (size_t i = 0; i < cloud->Count(); i++)
			{
				if (statuses[i] == Cleaned) continue;
				float p[3];
				cloud->Transform(&cloud->points[3 * i], p);
				mark(cloud, statuses, i, p);
			}
			if (statuses != cloud->statuses) SetStatuses(cloud, statuses);
		}
	}
}
