// Laser detection for the BevelComponents.dll stand-in (see BevelComponents.h): the brightest
// pixel of each row, its sub-pixel refinement and the normals of a slice of laser points.
#include "BevelComponents.h"
#include <cmath>
#include <vector>

// A pixel's brightness is the sum of its three channels; a laser pixel reaches at least one
// saturated channel's worth.
static const int kLaserThreshold = 255;

static std::vector<float> g_maxima;
static std::vector<float> g_refined;

static int Brightness(const uint8_t* image, int width, int x, int y)
{
	const uint8_t* p = image + ((size_t)y * width + x) * 3;
	return p[0] + p[1] + p[2];
}

// Pixels are 24-bit, width * 3 bytes a row. The result stays ours until the next call.
BEVEL_API int GetLaserPointsVertical(const uint8_t* image, int width, int height, float** points)
{
	g_maxima.clear();
	for (int y = 0; y < height; y++)
	{
		int best = 0, bestValue = -1;
		for (int x = 0; x < width; x++)
		{
			int value = Brightness(image, width, x, y);
			if (value > bestValue) { best = x; bestValue = value; }
		}
		if (bestValue >= kLaserThreshold)
		{
			g_maxima.push_back((float)best);
			g_maxima.push_back((float)y);
		}
	}
	*points = g_maxima.data();
	return (int)g_maxima.size() / 2;
}

// Blais and Rioux's fourth-order detector g(x) = f(x-2) + f(x-1) - f(x+1) - f(x+2) changes sign
// at the line centre: it is found between x and x + 1 (or x - 1 and x, where g(x) > 0) by linear
// interpolation. Points too near the border, and NaN pairs, are returned as they are.
BEVEL_API int BlaisRioux(const float* points, int count, const uint8_t* image, int width, int height, float** refined)
{
	g_refined.assign(points, points + 2 * count);
	for (int i = 0; i < count; i++)
	{
		if (std::isnan(points[2 * i]) || std::isnan(points[2 * i + 1])) continue;
		int x = (int)points[2 * i], y = (int)points[2 * i + 1];
		if (y < 0 || y >= height || x < 3 || x + 3 >= width) continue;
		auto g = [&](int c) {
			return Brightness(image, width, c - 2, y) + Brightness(image, width, c - 1, y)
				- Brightness(image, width, c + 1, y) - Brightness(image, width, c + 2, y);
		};
		if (g(x) > 0) x--;
		float g0 = (float)g(x), g1 = (float)g(x + 1);
		if (g0 != g1) g_refined[2 * i] = x + g0 / (g0 - g1);
	}
	*refined = g_refined.data();
	return count;
}

// Three floats a point. The normal of centre point i is across x along, across from the left to
// the right slice and along between its neighbours in the centre slice, turned toward the camera.
BEVEL_API void EstimateNormalsForSlice(int count, const float* left, const float* center, const float* right,
	const float* camera, float* normals)
{
	for (int i = 0; i < count; i++)
	{
		const float* prev = center + 3 * (i > 0 ? i - 1 : i);
		const float* next = center + 3 * (i + 1 < count ? i + 1 : i);
		const float* p = center + 3 * i;
		float a[3], b[3], n[3];
		for (int k = 0; k < 3; k++)
		{
			a[k] = right[3 * i + k] - left[3 * i + k];
			b[k] = next[k] - prev[k];
		}
		n[0] = a[1] * b[2] - a[2] * b[1];
		n[1] = a[2] * b[0] - a[0] * b[2];
		n[2] = a[0] * b[1] - a[1] * b[0];
		float length = std::sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
		float facing = n[0] * (camera[0] - p[0]) + n[1] * (camera[1] - p[1]) + n[2] * (camera[2] - p[2]);
		if (facing < 0) length = -length;
		for (int k = 0; k < 3; k++) normals[3 * i + k] = n[k] / length;
	}
}
