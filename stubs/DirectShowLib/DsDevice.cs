// Stand-in for DirectShowLib's DsDevice and the video capture devices (USB cameras) behind it:
// the devices are the paths that the setting DIRECTSHOW_VIDEO_INPUT_DEVICES lists (separated by
// ';'; none when unset). A bound device is a capture filter whose settings are held in memory and
// whose capture pin offers RGB24 formats; it delivers no frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public class DsDevice
    {
        public string DevicePath { get; private set; }
        public DsMoniker Mon { get; private set; }

        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            string paths = Environment.GetEnvironmentVariable("DIRECTSHOW_VIDEO_INPUT_DEVICES");
            if (category != FilterCategory.VideoInputDevice || string.IsNullOrEmpty(paths))
                return new DsDevice[0];
            return paths.Split(';').Select(p => new DsDevice { DevicePath = p, Mon = new DsMoniker() }).ToArray();
        }
    }

    public class DsMoniker
    {
        /// <summary>
        /// Each bind gives a new capture filter.
        /// </summary>
        public void BindToObject(object bindContext, object monikerToLeft, ref Guid interfaceId, out object result)
        {
            // interfaceId and the other arguments are ignored here, while DirectShow's
            // BindToObject binds to the interface asked for.
            result = new VideoCaptureFilter();
        }
    }

    public class VideoCaptureFilter : IBaseFilter, IAMCameraControl, IAMVideoProcAmp
    {
        class Setting
        {
            public int Min, Max, Step, Default, Value, Flags;
        }

        static Setting Range(int min, int max, int step, int defaultValue)
        {
            return new Setting { Min = min, Max = max, Step = step, Default = defaultValue, Value = defaultValue, Flags = (int)VideoProcAmpFlags.Manual };
        }

        /// <summary>
        /// Keyed by the boxed property, so the two enums never meet. Hue, Gamma and ColorEnable are
        /// not supported.
        /// </summary>
        readonly Dictionary<object, Setting> _settings = new Dictionary<object, Setting>
        {
            [CameraControlProperty.Exposure] = Range(-11, -2, 1, -6),
            [VideoProcAmpProperty.Brightness] = Range(0, 255, 1, 128),
            [VideoProcAmpProperty.Contrast] = Range(0, 255, 1, 32),
            [VideoProcAmpProperty.Saturation] = Range(0, 255, 1, 32),
            [VideoProcAmpProperty.Sharpness] = Range(0, 255, 1, 24),
            [VideoProcAmpProperty.WhiteBalance] = Range(2000, 6500, 10, 4000),
            [VideoProcAmpProperty.BacklightCompensation] = Range(0, 1, 1, 0),
            [VideoProcAmpProperty.Gain] = Range(0, 255, 1, 0),
        };

        readonly CapturePin _capturePin = new CapturePin();

        public int FindPin(string id, out IPin pin)
        {
            pin = id == "Capture" ? _capturePin : null;
            return pin == null ? DsError.VFW_E_NOT_FOUND : 0;
        }

        int GetRange(object property, out int min, out int max, out int step, out int defaultValue, out int flags)
        {
            bool supported = _settings.TryGetValue(property, out Setting s);
            s = s ?? new Setting();
            min = s.Min;
            max = s.Max;
            step = s.Step;
            defaultValue = s.Default;
            flags = s.Flags;
            return supported ? 0 : DsError.E_PROP_ID_UNSUPPORTED;
        }

        int Get(object property, out int value, out int flags)
        {
            int hr = GetRange(property, out _, out _, out _, out value, out flags);
            if (hr == 0)
                value = _settings[property].Value;
            return hr;
        }

        /// <summary>
        /// A manual value must lie in the range; with the Auto flag the value is ignored.
        /// </summary>
        int Set(object property, int value, int flags, bool auto)
        {
            if (!_settings.TryGetValue(property, out Setting s))
                return DsError.E_PROP_ID_UNSUPPORTED;
            if (!auto && (value < s.Min || value > s.Max))
                return DsError.E_INVALIDARG;
            if (!auto)
                s.Value = value;
            s.Flags = flags;
            return 0;
        }

        int IAMCameraControl.GetRange(CameraControlProperty property, out int min, out int max, out int step, out int defaultValue, out CameraControlFlags flags)
        {
            int hr = GetRange(property, out min, out max, out step, out defaultValue, out int f);
            flags = (CameraControlFlags)f;
            return hr;
        }

        int IAMCameraControl.Get(CameraControlProperty property, out int value, out CameraControlFlags flags)
        {
            int hr = Get(property, out value, out int f);
            flags = (CameraControlFlags)f;
            return hr;
        }

        int IAMCameraControl.Set(CameraControlProperty property, int value, CameraControlFlags flags)
        {
            return Set(property, value, (int)flags, flags == CameraControlFlags.Auto);
        }

        int IAMVideoProcAmp.GetRange(VideoProcAmpProperty property, out int min, out int max, out int step, out int defaultValue, out VideoProcAmpFlags flags)
        {
            int hr = GetRange(property, out min, out max, out step, out defaultValue, out int f);
            flags = (VideoProcAmpFlags)f;
            return hr;
        }

        int IAMVideoProcAmp.Get(VideoProcAmpProperty property, out int value, out VideoProcAmpFlags flags)
        {
            int hr = Get(property, out value, out int f);
            flags = (VideoProcAmpFlags)f;
            return hr;
        }

        int IAMVideoProcAmp.Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags)
        {
            return Set(property, value, (int)flags, flags == VideoProcAmpFlags.Auto);
        }
    }

    /// <summary>
    /// The capture pin: an output pin that lists its formats and keeps the one set.
    /// </summary>
    public class CapturePin : IPin, IAMStreamConfig
    {
        /// <summary>
        /// Width, height and frames per second of each format.
        /// </summary>
        static readonly int[][] Formats = { new[] { 640, 480, 30 }, new[] { 1280, 720, 30 }, new[] { 1280, 960, 15 }, new[] { 1280, 960, 30 }, new[] { 1920, 1080, 30 } };

        int _format;

        public int ReceiveConnection(IPin connector, AMMediaType mediaType)
        {
            return DsError.E_UNEXPECTED;
        }

        public int SetFormat(AMMediaType mediaType)
        {
            var header = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));
            int index = Array.FindIndex(Formats, f => f[0] == header.BmiHeader.Width && f[1] == header.BmiHeader.Height && 10000000 / f[2] == header.AvgTimePerFrame);
            if (mediaType.subType != MediaSubType.RGB24 || index < 0)
                return DsError.E_INVALIDARG;
            _format = index;
            return 0;
        }

        public int GetFormat(out AMMediaType mediaType)
        {
            return GetStreamCaps(_format, out mediaType, IntPtr.Zero);
        }

        /// <summary>
        /// size is that of the caps block that GetStreamCaps takes; this stand-in writes nothing
        /// there.
        /// </summary>
        public int GetNumberOfCapabilities(out int count, out int size)
        {
            count = Formats.Length;
            size = 128;
            return 0;
        }

        public int GetStreamCaps(int index, out AMMediaType mediaType, IntPtr streamCaps)
        {
            // An index past the last format throws here, where DirectShow's GetStreamCaps returns
            // S_FALSE.
            int[] f = Formats[index];
            var header = new VideoInfoHeader { AvgTimePerFrame = 10000000 / f[2], BmiHeader = new BitmapInfoHeader { Width = f[0], Height = f[1], BitCount = 24 } };
            mediaType = new AMMediaType { majorType = MediaType.Video, subType = MediaSubType.RGB24, formatType = FormatType.VideoInfo, formatSize = Marshal.SizeOf(header) };
            mediaType.formatPtr = Marshal.AllocCoTaskMem(mediaType.formatSize);
            Marshal.StructureToPtr(header, mediaType.formatPtr, false);
            return 0;
        }
    }
}
