// Part of the stand-in for the native engine BevelComponents.dll (see BevelComponents.h).
// Calibration: camera and laser plane values, the frame size and camera intrinsics handles.
#include "BevelComponents.h"
#include <vector>

int g_frameWidth = 1280;
int g_frameHeight = 960;

static float g_camera[12];
static float g_laserPlane[6];

BEVEL_API void LoadCameraCalibration(float fx, float fy, float cx, float cy, float k1, float k2,
	float p1, float p2, float k3, float k4, float k5, float k6)
{
	float values[12] = { fx, fy, cx, cy, k1, k2, p1, p2, k3, k4, k5, k6 };
	memcpy(g_camera, values, sizeof values);
}

BEVEL_API void LoadLaserCalibration(float nx, float ny, float nz, float px, float py, float pz)
{
	float values[6] = { nx, ny, nz, px, py, pz };
	memcpy(g_laserPlane, values, sizeof values);
}

BEVEL_API int Calibration_FrameWidth() { return g_frameWidth; }
BEVEL_API int Calibration_FrameHeight() { return g_frameHeight; }

BEVEL_API void* CameraIntrinsicsWrapper_Load(const float* intrinsics, int count)
{
	return new std::vector<float>(intrinsics, intrinsics + 12 * count);
}

BEVEL_API void CameraIntrinsics_Delete(void* handle)
{
	delete (std::vector<float>*)handle;
}
