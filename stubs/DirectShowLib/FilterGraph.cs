// Stand-in for DirectShowLib's FilterGraph and SampleGrabber (DirectShow's filter graph manager
// and sample grabber filter): the graph keeps its filters and its run state, a connection hands
// the output pin's format to the input pin, and the grabber keeps its media type and callback.
// No frames flow, so the grabber never calls back.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public class FilterGraph : IGraphBuilder, IMediaControl
    {
        readonly Dictionary<string, IBaseFilter> _filters = new Dictionary<string, IBaseFilter>();
        FilterState _state = FilterState.Stopped;

        public int AddFilter(IBaseFilter filter, string name)
        {
            _filters.Add(name, filter);
            return 0;
        }

        /// <summary>
        /// The output pin's current format is offered to the input pin.
        /// </summary>
        public int Connect(IPin output, IPin input)
        {
            int hr = ((IAMStreamConfig)output).GetFormat(out AMMediaType mediaType);
            return hr < 0 ? hr : input.ReceiveConnection(output, mediaType);
        }

        public int Run()
        {
            _state = FilterState.Running;
            return 0;
        }

        public int Stop()
        {
            _state = FilterState.Stopped;
            return 0;
        }

        public int GetState(int timeout, out FilterState state)
        {
            state = _state;
            return 0;
        }
    }

    public class SampleGrabber : ISampleGrabber, IBaseFilter, IPin
    {
        AMMediaType _mediaType;
        AMMediaType _connectedType;
        bool _bufferSamples;
        ISampleGrabberCB _callback;
        int _whichMethodToCallback;

        /// <summary>
        /// The grabber is its own input pin, "Input".
        /// </summary>
        public int FindPin(string id, out IPin pin)
        {
            pin = id == "Input" ? this : null;
            return pin == null ? DsError.VFW_E_NOT_FOUND : 0;
        }

        /// <summary>
        /// Accepts a format of the type set by SetMediaType, and keeps it.
        /// </summary>
        public int ReceiveConnection(IPin connector, AMMediaType mediaType)
        {
            if (_mediaType != null && (mediaType.majorType != _mediaType.majorType || mediaType.subType != _mediaType.subType || mediaType.formatType != _mediaType.formatType))
                return DsError.VFW_E_TYPE_NOT_ACCEPTED;
            _connectedType = mediaType;
            return 0;
        }

        public int SetMediaType(AMMediaType mediaType)
        {
            _mediaType = new AMMediaType { majorType = mediaType.majorType, subType = mediaType.subType, formatType = mediaType.formatType };
            return 0;
        }

        /// <summary>
        /// Fills mediaType with a copy of the connection's type, the format block in new memory.
        /// </summary>
        public int GetConnectedMediaType(AMMediaType mediaType)
        {
            if (_connectedType == null)
                return DsError.VFW_E_NOT_CONNECTED;
            mediaType.majorType = _connectedType.majorType;
            mediaType.subType = _connectedType.subType;
            mediaType.formatType = _connectedType.formatType;
            mediaType.formatSize = _connectedType.formatSize;
            var format = new byte[mediaType.formatSize];
            Marshal.Copy(_connectedType.formatPtr, format, 0, format.Length);
            mediaType.formatPtr = Marshal.AllocCoTaskMem(format.Length);
            Marshal.Copy(format, 0, mediaType.formatPtr, format.Length);
            return 0;
        }

        public int SetBufferSamples(bool bufferThem)
        {
            _bufferSamples = bufferThem;
            return 0;
        }

        public int SetCallback(ISampleGrabberCB callback, int whichMethodToCallback)
        {
            _callback = callback;
            _whichMethodToCallback = whichMethodToCallback;
            return 0;
        }
    }
}
