// Laser removal and frame sets for the BevelComponents.dll stand-in (see BevelComponents.h).
// Frames are 24-bit with rows padded to 4 bytes, as System.Drawing locks a 24bpp bitmap.
#include "BevelComponents.h"
#include <algorithm>
#include <vector>

struct Frames
{
	int width, height;
	std::vector<std::vector<uint8_t>> images;
};

static size_t FrameBytes(int width, int height)
{
	return (size_t)((width * 3 + 3) & ~3) * height;
}

// images holds frameCount pointers to the frames' pixels, as SharedBufferBitmap packs them.
BEVEL_API void* FramesVector_LoadFrames(uint8_t** images, int frameCount, int width, int height)
{
	auto frames = new Frames{ width, height };
	for (int i = 0; i < frameCount; i++)
		frames->images.emplace_back(images[i], images[i] + FrameBytes(width, height));
	g_frameWidth = width;
	g_frameHeight = height;
	return frames;
}

BEVEL_API void FramesVector_Delete(void* frames)
{
	delete (Frames*)frames;
}

// Keeps the frames whose indices are texture indices and, for each, the per-pixel minimum of the
// other frames. The laser sweeps, so a pixel of a texture frame that is clearly brighter than that
// minimum is laser, and the minimum takes its place. The mesh and the camera path are not
// needed for that.
struct LaserRemoverData
{
	int width = 0, height = 0, processed = 0;
	std::vector<int> textureIndices;
	std::vector<std::vector<uint8_t>> textures;
	std::vector<std::vector<uint8_t>> minimums;	// one a texture
};

// In sums of the three channels.
static const int kLaserMargin = 60;

static void Laserless(const LaserRemoverData& remover, size_t texture, uint8_t* out)
{
	const uint8_t* frame = remover.textures[texture].data();
	const uint8_t* minimum = remover.minimums[texture].data();
	size_t stride = FrameBytes(remover.width, 1);
	for (size_t row = 0; row < remover.minimums[texture].size(); row += stride)
		for (size_t i = row; i < row + remover.width * 3; i += 3)
		{
			bool laser = frame[i] + frame[i + 1] + frame[i + 2] > minimum[i] + minimum[i + 1] + minimum[i + 2] + kLaserMargin;
			memcpy(out + i, (laser ? minimum : frame) + i, 3);
		}
}

BEVEL_API void* LaserRemover_Create()
{
	return new LaserRemoverData;
}

BEVEL_API void LaserRemover_Initialize(void* handle, int frameWidth, int frameHeight, int frameCount,
	const int* textureIndices, int textureCount, void* mesh, void* cameraPath)
{
	auto& remover = *(LaserRemoverData*)handle;
	size_t bytes = FrameBytes(frameWidth, frameHeight);
	remover.width = frameWidth;
	remover.height = frameHeight;
	remover.processed = 0;
	remover.textureIndices.assign(textureIndices, textureIndices + textureCount);
	remover.textures.assign(textureCount, std::vector<uint8_t>(bytes));
	remover.minimums.assign(textureCount, std::vector<uint8_t>(bytes, 255));
	g_frameWidth = frameWidth;
	g_frameHeight = frameHeight;
}

BEVEL_API void LaserRemover_ProcessNewFrame(void* handle, const uint8_t* frame, int width, int height, void* mesh, void* cameraPath)
{
	auto& remover = *(LaserRemoverData*)handle;
	for (size_t t = 0; t < remover.textureIndices.size(); t++)
		if (remover.textureIndices[t] == remover.processed)
			memcpy(remover.textures[t].data(), frame, remover.textures[t].size());
		else
			for (size_t i = 0; i < remover.minimums[t].size(); i++)
				remover.minimums[t][i] = std::min(remover.minimums[t][i], frame[i]);
	remover.processed++;
}

BEVEL_API int LaserRemover_GetTextureCout(void* handle)
{
	return (int)((LaserRemoverData*)handle)->textures.size();
}

// result holds one pointer per texture, to a bitmap of the frame size.
BEVEL_API void LaserRemover_GetLaserlessFrames(void* handle, uint8_t** result)
{
	auto& remover = *(LaserRemoverData*)handle;
	for (size_t t = 0; t < remover.textures.size(); t++)
		Laserless(remover, t, result[t]);
}

BEVEL_API void* LaserRemover_GetLaserlessFramesPtr(void* handle)
{
	auto& remover = *(LaserRemoverData*)handle;
	auto frames = new Frames{ remover.width, remover.height };
	frames->images.assign(remover.textures.size(), std::vector<uint8_t>(FrameBytes(remover.width, remover.height)));
	for (size_t t = 0; t < remover.textures.size(); t++)
		Laserless(remover, t, frames->images[t].data());
	return frames;
}

BEVEL_API void LaserRemover_Delete(void* handle)
{
	delete (LaserRemoverData*)handle;
}
