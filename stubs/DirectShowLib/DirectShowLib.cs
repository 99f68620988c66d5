// Stand-in for DirectShowLib (the .NET binding of DirectShow, COM on Windows; not served on
// NuGet): the interfaces, enums, structs and helpers that the scanner's camera code uses, with
// only the members it calls. The device layer behind them is in DsDevice.cs and FilterGraph.cs.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public enum CameraControlProperty { Exposure }
    public enum CameraControlFlags { None, Auto, Manual }
    public enum VideoProcAmpProperty { Brightness, Contrast, Hue, Saturation, Sharpness, Gamma, ColorEnable, WhiteBalance, BacklightCompensation, Gain }
    public enum VideoProcAmpFlags { None, Auto, Manual }
    public enum FilterState { Stopped, Paused, Running }
    public enum PinDirection { Input, Output }
    public enum OABool { False = 0, True = -1 }

    /// <summary>
    /// The category, type and format ids. Callers only compare them, so each is a fresh Guid.
    /// </summary>
    public static class FilterCategory { public static readonly Guid VideoInputDevice = Guid.NewGuid(); }
    /// <summary>
    /// Unlike DirectShowLib, whose ids are fixed DirectShow GUIDs, these change on every run.
    /// </summary>
    public static class PinCategory { public static readonly Guid Capture = Guid.NewGuid(); }
    public static class MediaType { public static readonly Guid Video = Guid.NewGuid(); }
    public static class MediaSubType { public static readonly Guid RGB24 = Guid.NewGuid(); }
    public static class FormatType { public static readonly Guid VideoInfo = Guid.NewGuid(); }

    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public int formatSize;
        /// <summary>
        /// The format block (a VideoInfoHeader for FormatType.VideoInfo), in CoTaskMem memory.
        /// </summary>
        public IntPtr formatPtr;
    }

    /// <summary>
    /// DirectShowLib's BitmapInfoHeader starts with Size and has Planes between Height and
    /// BitCount, with more fields after, so these offsets don't match a real format block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Width;
        public int Height;
        public short BitCount;
    }

    /// <summary>
    /// DirectShowLib's VideoInfoHeader has SrcRect, TargetRect, BitRate and BitErrorRate ahead of
    /// AvgTimePerFrame.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        /// <summary>
        /// In 100 ns units.
        /// </summary>
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }

    public interface IBaseFilter { int FindPin(string id, out IPin pin); }
    public interface IPin { int ReceiveConnection(IPin connector, AMMediaType mediaType); }
    public interface IMediaSample { }

    public interface IAMStreamConfig
    {
        int SetFormat(AMMediaType mediaType);
        int GetFormat(out AMMediaType mediaType);
        int GetNumberOfCapabilities(out int count, out int size);
        int GetStreamCaps(int index, out AMMediaType mediaType, IntPtr streamCaps);
    }

    public interface IAMCameraControl
    {
        int GetRange(CameraControlProperty property, out int min, out int max, out int step, out int defaultValue, out CameraControlFlags flags);
        int Get(CameraControlProperty property, out int value, out CameraControlFlags flags);
        int Set(CameraControlProperty property, int value, CameraControlFlags flags);
    }

    public interface IAMVideoProcAmp
    {
        int GetRange(VideoProcAmpProperty property, out int min, out int max, out int step, out int defaultValue, out VideoProcAmpFlags flags);
        int Get(VideoProcAmpProperty property, out int value, out VideoProcAmpFlags flags);
        int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags);
    }

    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter filter, string name);
        int Connect(IPin output, IPin input);
    }

    public interface IMediaControl
    {
        int Run();
        int Stop();
        int GetState(int timeout, out FilterState state);
    }

    /// <summary>
    /// A video renderer's window. No stand-in object has one.
    /// </summary>
    public interface IVideoWindow
    {
        int get_Visible(out OABool visible);
        int put_Visible(OABool visible);
        int get_Owner(out IntPtr owner);
        int put_Owner(IntPtr owner);
        int SetWindowPosition(int left, int top, int width, int height);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType mediaType);
        int GetConnectedMediaType(AMMediaType mediaType);
        int SetBufferSamples(bool bufferThem);
        int SetCallback(ISampleGrabberCB callback, int whichMethodToCallback);
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double sampleTime, IMediaSample sample);
        int BufferCB(double sampleTime, IntPtr buffer, int bufferLength);
    }

    public static class DsError
    {
        internal const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
        internal const int E_INVALIDARG = unchecked((int)0x80070057);
        internal const int E_PROP_ID_UNSUPPORTED = unchecked((int)0x80070490);
        internal const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
        internal const int VFW_E_NOT_FOUND = unchecked((int)0x80040216);
        internal const int VFW_E_TYPE_NOT_ACCEPTED = unchecked((int)0x8004022A);

        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
        }
    }

    public static class DsUtils
    {
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType.formatPtr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
            mediaType.formatPtr = IntPtr.Zero;
            mediaType.formatSize = 0;
        }
    }

    /// <summary>
    /// The stand-in filters give each pin an id: "Capture" for a capture pin, "Input" or "Output"
    /// by direction.
    /// </summary>
    public static class DsFindPin
    {
        public static IPin ByCategory(IBaseFilter filter, Guid category, int index)
        {
            // DirectShowLib enumerates the filter's pins and checks each one; here any index but 0
            // asks FindPin for a null id.
            filter.FindPin(category == PinCategory.Capture && index == 0 ? "Capture" : null, out IPin pin);
            return pin;
        }

        public static IPin ByDirection(IBaseFilter filter, PinDirection direction, int index)
        {
            filter.FindPin(index == 0 ? direction.ToString() : null, out IPin pin);
            return pin;
        }
    }
}
