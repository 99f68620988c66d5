// Camera paths for the BevelComponents.dll stand-in (see BevelComponents.h): the rotation and
// translation vectors of each camera, 3 floats each.
#include "BevelComponents.h"
#include <vector>

struct CameraPathData
{
	std::vector<float> rvecs, tvecs;
};

BEVEL_API void* CameraPath_LoadVecs(const float* rvecs, const float* tvecs, int count)
{
	return new CameraPathData{ { rvecs, rvecs + 3 * count }, { tvecs, tvecs + 3 * count } };
}

// 6 floats a camera, as SharedBufferCameraPose packs them: the rotation vector, then the translation.
BEVEL_API void* CameraPath_LoadVecFromCameraParameters(const float* cameras, int count)
{
	auto path = new CameraPathData;
	for (int i = 0; i < count; i++)
	{
		path->rvecs.insert(path->rvecs.end(), cameras + 6 * i, cameras + 6 * i + 3);
		path->tvecs.insert(path->tvecs.end(), cameras + 6 * i + 3, cameras + 6 * i + 6);
	}
	return path;
}

BEVEL_API void CameraPath_Delete(void* path)
{
	delete (CameraPathData*)path;
}
