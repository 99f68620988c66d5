// Stand-in for BevelComponents.dll, the scanner program's native engine, which is not in the
// project and can't be had. Built into libBevelComponents.so by the project's build (see
// BevelComponents.targets and README.md). It exports just the functions that the C# files
// declare, keeps its state in plain structures and computes every result from its input.
#pragma once

#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <string>

#define BEVEL_API extern "C" __attribute__((visibility("default")))

// Win32 BOOL: C# bool parameters and returns cross as 4-byte integers.
typedef int32_t BOOL32;

// Strings that C# passes with CharSet.Unicode arrive as UTF-16.
inline std::string FromUtf16(const char16_t* text)
{
	std::string out;
	if (!text) return out;
	for (; *text; ++text)
	{
		uint32_t c = *text;
		if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
		if (c < 0x80) out += (char)c;
		else if (c < 0x800) { out += (char)(0xC0 | c >> 6); out += (char)(0x80 | (c & 0x3F)); }
		else if (c < 0x10000) { out += (char)(0xE0 | c >> 12); out += (char)(0x80 | (c >> 6 & 0x3F)); out += (char)(0x80 | (c & 0x3F)); }
		else { out += (char)(0xF0 | c >> 18); out += (char)(0x80 | (c >> 12 & 0x3F)); out += (char)(0x80 | (c >> 6 & 0x3F)); out += (char)(0x80 | (c & 0x3F)); }
	}
	return out;
}

// A BSTR for the marshaller to read and free: a 4-byte byte length, the UTF-16 text and a 0.
inline char16_t* ToBstr(const std::string& utf8)
{
	std::u16string text;
	for (size_t i = 0; i < utf8.size();)
	{
		uint32_t c = (unsigned char)utf8[i];
		int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		c &= extra ? (0x3F >> extra) : 0x7F;
		for (int k = 1; k <= extra && i + k < utf8.size(); k++) c = c << 6 | (utf8[i + k] & 0x3F);
		i += extra + 1;
		if (c >= 0x10000) { c -= 0x10000; text += (char16_t)(0xD800 + (c >> 10)); text += (char16_t)(0xDC00 + (c & 0x3FF)); }
		else text += (char16_t)c;
	}
	uint32_t bytes = (uint32_t)(text.size() * 2);
	char* block = (char*)malloc(4 + bytes + 2);
	memcpy(block, &bytes, 4);
	memcpy(block + 4, text.data(), bytes);
	memset(block + 4 + bytes, 0, 2);
	return (char16_t*)(block + 4);
}

// The size of the frames last handed to the engine; the scanner camera's before any.
extern int g_frameWidth;
extern int g_frameHeight;
