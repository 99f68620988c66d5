// Part of the stand-in for the native engine BevelComponents.dll (see BevelComponents.h).
// LaserVisualizer: the detected laser points drawn over the laser images.
#include "BevelComponents.h"
#include <algorithm>

// All images are width x height BGRA. The output takes the brightest of the given laser images,
// byte by byte, then the points of laser 1 in red and of laser 2 in green; points are (x, y) pixel
// pairs, and those off the image are skipped. rotateImage goes unused: BrivaNix passes false.
BEVEL_API void LaserVisualizer_DrawPoints(int width, int height, uint8_t* image, BOOL32 rotateImage,
	const float* points1, int count1, const uint8_t* laser1,
	const float* points2, int count2, const uint8_t* laser2,
	const uint8_t* laserAlt1, const uint8_t* laserAlt2)
{
	size_t bytes = (size_t)width * height * 4;
	memcpy(image, laser1, bytes);
	for (const uint8_t* other : { laser2, laserAlt1, laserAlt2 })
		for (size_t i = 0; other && i < bytes; i++) image[i] = std::max(image[i], other[i]);
	auto mark = [&](const float* points, int count, uint32_t bgra)
	{
		for (int n = 0; n < count; n++)
		{
			float x = points[2 * n], y = points[2 * n + 1];
			if (x >= 0 && x < width && y >= 0 && y < height) memcpy(image + ((size_t)(int)y * width + (int)x) * 4, &bgra, 4);
		}
	};
	mark(points1, count1, 0xFFFF0000);
	mark(points2, count2, 0xFF00FF00);
}
