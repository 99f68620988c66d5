/*
 * Wraps one USB camera in a shared DirectShow capture graph and hands out its latest frame.
 * SetupCamera scans the video input devices for a single one whose path contains a fixed
 * substring, binds it, picks a 1280×960 format at 30 fps, builds a graph from the capture pin to a
 * sample grabber, caches setting ranges and writes default settings, in that order because each
 * step reads fields the previous one set. The grabber calls BufferCB for each frame; it copies the
 * frame into a back buffer, swaps that buffer with the front one under a lock and raises
 * NewImageAvailable, while PullRawPixelsWithDelay and PullImage copy the front buffer with its
 * rows reversed. Exposure and video settings go through delegate calls that block the caller, and
 * Dispose releases the COM objects and frees both buffers.
 */
using DirectShowLib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using FENVOTRO.Util;

namespace FENVOTRO.Scanner
{
    /// <summary>
    /// Camera object
    /// </summary>
    public sealed class Camera : IDisposable, ISampleGrabberCB
    {
        #region members

        /// <summary>
        /// Two unmanaged frame buffers of BufferSize bytes each, allocated by InitializeBitmapStuff
        /// once the grabber is connected. BufferCB writes each new frame into the back buffer and
        /// then swaps the pointers under _getframeLock, so the front one holds the latest complete
        /// frame that PullRawPixelsWithDelay reads. Both stay IntPtr.Zero until allocation, and
        /// BufferCB drops frames while the back one is zero.
        /// </summary>
        IntPtr _bmpSwapFront = IntPtr.Zero;
        IntPtr _bmpSwapBack = IntPtr.Zero;

        /// <summary>
        /// Private constructor: the only instance is _instance, reached through Shared, so every
        /// caller shares one device, one graph and one pair of buffers.
        /// </summary>
        Camera() { }

        readonly static Camera _instance = new Camera();

        /// <summary>
        /// _setupLock serializes IsReady; each lock below guards one kind of operation, so calls of
        /// different kinds, such as a property write and a frame copy, can still run at the same
        /// time.
        /// </summary>
        readonly object _setupLock = new object();
        readonly object _exposureLock = new object();
        readonly object _applyDefaultsToCameraLock = new object();
        /// <summary>
        /// Shared by PullRawPixelsWithDelay and BufferCB: the reader holds it for the whole row
        /// copy and BufferCB only for the pointer swap.
        /// </summary>
        readonly object _getframeLock = new object();
        readonly object _getPropertyLock = new object();
        readonly object _setPropertyLock = new object();


        #region directshow members
        /// <summary>
        /// The bound capture device as an IBaseFilter COM object; it is cast to IAMCameraControl
        /// for exposure and to IAMVideoProcAmp for the other settings. The setting methods check it
        /// for null and then do nothing or report the setting as unsupported.
        /// </summary>
        object _videoInputObject = null;
        IGraphBuilder _graphBuilder = null;
        /// <summary>
        /// Output pin of category Capture found in GetCapabilities; SetCapabilities writes its
        /// format and SetupGraph connects it to the grabber input.
        /// </summary>
        IPin _capturePin;
        ISampleGrabber _sampleGrabber = null;
        /// <summary>
        /// Static, unlike the instance locks, and held by SetupCamera around the whole
        /// search-and-build sequence.
        /// </summary>
        static object _globalSetupLock = new object();
        #endregion

        /// <summary>
        /// Frame geometry: SetupCamera sets it for the chosen mode and InitializeBitmapStuff
        /// overwrites it from the media type actually connected. BufferSize is _stride × _height.
        /// </summary>
        int _width;
        int _height;
        int _stride;
        int _pixelBits;
        /// <summary>
        /// Last exposure written by DoSetExposure, starting at 0; SetExposure compares against it
        /// to skip repeated values and derives _latency from it.
        /// </summary>
        int _currentExposure;
        /// <summary>
        /// Minimum wait in milliseconds for the next PullRawPixelsWithDelay call. SetExposure sets
        /// it from the exposure being replaced and the pull resets it to 0, so only the first pull
        /// after a change waits for it.
        /// </summary>
        int _latency;

        /// <summary>
        /// Result of the last device enumeration in SetupCamera; the chosen camera is bound by its
        /// index into this array.
        /// </summary>
        DsDevice[] _videoInputDevices;
        List<Capability> _capabilities;

        /// <summary>
        /// Set when the device scan finds more than one matching sensor; IsReady returns false
        /// while it is set, and SetupCamera clears it at the start of each attempt.
        /// </summary>
        volatile bool _tooManyCameras = false;

        volatile bool _wrongDriver = false;

        /// <summary>
        /// Ranges read once by SetupWithCurrentCapabilities after the format is set.
        /// ApplyDefaultsToSettingsIfSupportedAndNotNone checks their Supported flags before
        /// writing, and the public range properties return these cached values without asking the
        /// device again.
        /// </summary>
        SettingRange _exposureRange;
        SettingRange _brightnessRange;
        SettingRange _gainRange;
        SettingRange _contrastRange;
        SettingRange _sharpnessRange;
        SettingRange _saturationRange;
        SettingRange _whiteBalanceRange;
        SettingRange _backLightCompensationRange;
        SettingRange _hueRange;
        SettingRange _colorEnableRange;
        SettingRange _gammaRange;
        #endregion

        public EventHandler ConnectionAttemptCompleted;

        /// <summary>
        /// The single camera instance.
        /// </summary>
        public static Camera Shared { get => _instance; }

        /// <summary>
        /// Clean up the Directshow COM references
        /// </summary>
        void CleanupCOMReferences()
        {
            // Releases run in order: stop the graph and detach its video window, then the capture
            // pin, the grabber and the device, and the graph last. Any exception ends the
            // sequence, is logged at Trace level, and leaves the remaining fields as they were.
            try
            {
                // Stopping first halts streaming, so BufferCB is not driven while the filters
                // behind it are released.
                if (_graphBuilder != null)
                {
                    //  Stop the DirectShow video
                    ((IMediaControl)_graphBuilder).Stop();
                    //  Get the IvideoWindow interface from _graphBuilder object
                    IVideoWindow window = _graphBuilder as IVideoWindow;
                    //  Check if the Directshow video is visible or not
                    if (window != null)
                    {
                        // Hiding the window and clearing its owner detach the video window from
                        // any host window before the graph goes away.
                        OABool isVisible;
                        window.get_Visible(out isVisible);
                        //  If Directshow video is visible then make it invisible
                        if (isVisible == OABool.True)
                        {
                            window.put_Visible(OABool.False);
                        }

                        //  Remove the assigned Handle of _graphBuilder video and make it null
                        IntPtr handle;
                        window.get_Owner(out handle);
                        if (handle != IntPtr.Zero)
                        {
                            window.put_Owner(IntPtr.Zero);
                        }
                    }
                }

                // Each COM object is released with FinalReleaseComObject and its field set to
                // null, so a later setup binds fresh objects.
                if (_capturePin != null)
                {
                    Marshal.FinalReleaseComObject(_capturePin);
                    _capturePin = null;
                }

                if (_sampleGrabber != null)
                {
                    Marshal.FinalReleaseComObject(_sampleGrabber);
                    _sampleGrabber = null;
                }


                if (_videoInputObject != null)
                {
                    Marshal.FinalReleaseComObject(_videoInputObject);
                    _videoInputObject = null;
                }

                // Release it now, if we haven't already	
                if (_graphBuilder != null)
                {
                    // The graph release runs on a pool task and is waited for at most 1000 ms. If
                    // it takes longer, an error is logged and the field is cleared anyway, so a
                    // later setup starts with a new graph while the old task may still be running.
                    Task<int> releaseTask = Task.Run(() => FinalReleaseDShow());
                    if (!releaseTask.Wait(1000))
                    {
                        Logger.LogAndReport("released frozen", LogLevel.Error);
                    }
                    _graphBuilder = null;
                }
            }
            catch (Exception e)
            {
                // to report errors
                Logger.LogAndReport("cleanup error", e, LogLevel.Trace);
            }
            // Runs even after a caught exception, collecting runtime wrappers that no longer have
            // references.
            GC.Collect();
        }
        int FinalReleaseDShow()
        {
            // Releases every runtime reference to the graph object; the returned count becomes the
            // task's result and is not examined.
            return Marshal.FinalReleaseComObject(_graphBuilder);
        }

        /// <summary>
        /// Ready means that neither flag is set, a graph exists whose media control reports
        /// Running, and the Brightness setting can be read. GetState is asked with a 0 ms timeout,
        /// so a graph still in transition does not count as running. A missing graph fails the cast
        /// and gives false, as does any exception.
        /// </summary>
        public bool IsReady()
        {
            lock (_setupLock)
            {
                try
                {
                    if (_tooManyCameras)
                        return false;

                    if (_wrongDriver)
                        return false;

                    IMediaControl mc = _graphBuilder as IMediaControl;
                    if (mc != null)
                    {
                        FilterState state;
                        mc.GetState(0, out state);
                        if (state == FilterState.Running)
                        {
                            // GetSetting reads the device on every call; if the device stops
                            // answering, Supported is false and so is the result.
                            return GetSetting(VideoProcAmpProperty.Brightness).Supported;
                        }
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// get all cameras and open first one. error and throw exception of no camera
        /// </summary>
        public void SetupCamera()
        {
            // IsReady is checked first, so a call made while the graph is already running changes
            // nothing; otherwise everything from an earlier attempt is released before the device
            // list is read again.
            lock (_globalSetupLock)
            {
                if (IsReady())
                    return;

                CleanupCOMReferences();
                // The sensor count and the driver are checked again on each attempt.
                _tooManyCameras = false;
                _wrongDriver = false;

                // collect all camera devices
                _videoInputDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
                // The match is a fixed substring of the device path. Indexes into
                // _videoInputDevices are kept so the chosen device can be bound by position.
                List<int> foundCameras = new List<int>();
                //get all indexes of foundcameras with right path
                for (int index = 0; index < _videoInputDevices.Length; index++)
                {
                    if (_videoInputDevices[index].DevicePath.Contains("5ac8&pid_3003"))
                    {
                        foundCameras.Add(index);
                    }
                }

                // if no FENVOTRO-Sensor found stop code execution
                if (foundCameras.Count == 0)
                {
                    // With no match neither flag is set and nothing is bound; IsReady then reports
                    // false.
                    Logger.Log("!!No FENVOTRO_Cam founded!!", LogLevel.Normal);
                    return;
                }

                // if more than one camera found stop code execution
                if (foundCameras.Count > 1)
                {
                    _tooManyCameras = true;
                    Logger.Log("!!More than one FENVOTRO_Cam founded!!", LogLevel.Normal);
                    return;
                }
                // if exactly one camera found
                if (foundCameras.Count == 1)
                {
                    // Exceptions from driver detection, binding or graph building end here: they
                    // are logged and written to the console, not rethrown, so callers learn the
                    // outcome only through IsReady and the flags.
                    try
                    {
                        CameraDriver driver = UsbDriverDetection.Driver();
                        // With the Windows driver the camera is flagged and left unopened, and
                        // _wrongDriver stays set like _tooManyCameras until the next attempt.
                        if (driver == CameraDriver.Windows)
                        {
                            _wrongDriver = true;
                            Logger.Log("Found wrong driver. please switch to libusbk64", LogLevel.Normal);
                            return;
                        }

                        // find camera object
                        GetVideoInputDevice(foundCameras[0]);
                        // GetCapabilities needs the _videoInputObject that GetVideoInputDevice
                        // just bound, and it leaves the capture pin in _capturePin for
                        // SetCapabilities and SetupGraph.
                        _capabilities = GetCapabilities();

                        // get default pixel format
                        for (int capIndex = 0; capIndex < _capabilities.Count; capIndex++)
                        {
                            // The mode is chosen only with the Logitech driver and only at exactly
                            // 1280x960 at 30 fps. If no capability matches, the loop ends without
                            // configuring anything and no error is raised.
                            if (driver == CameraDriver.Logitech && _capabilities[capIndex].Width == 1280 && _capabilities[capIndex].Height == 960 && _capabilities[capIndex].AvgFrameRate() == 30)
                            {
                                // Width, height and stride are set here for the chosen mode (1280
                                // × 3 bytes = 3840 per row) and later overwritten by
                                // InitializeBitmapStuff from the connected media type.
                                _width = 1280;
                                _height = 960;
                                _stride = _width * 3;

                                // The order matters: the format goes on the capture pin before the
                                // graph connects it, the ranges are read once the graph is
                                // running, and the defaults are written only after the ranges tell
                                // which settings are supported.
                                SetCapabilities(capIndex);
                                SetupGraph();
                                SetupWithCurrentCapabilities();
                                ApplyDefaultsToSettingsIfSupportedAndNotNone();
                                // The current thread is named only when it has no name yet.
                                if (Thread.CurrentThread.Name == null)
                                    Thread.CurrentThread.Name = "ScannerDemo";
                                Logger.Log("Camera Found", LogLevel.Normal);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception when finding and selecting the FENVOTRO-Camera: {0}", ex);
                        Logger.Log("Exception when finding and selecting the FENVOTRO-Camera:", ex, LogLevel.Normal);
                    }
                }            
            }
        }
        /// <summary>
        /// Binds the device at index to an IBaseFilter. A previously bound object is released
        /// first, and a missing or empty device list throws. The index is not range-checked here;
        /// SetupCamera passes one it found in the list.
        /// </summary>
        void GetVideoInputDevice(int index = 0)
        {
            if (!ArrayHelpers.HasElements(_videoInputDevices))
            {
                throw new Exception("_videoInputDevices should not be empty");
            }

            if (_videoInputObject != null)
            {
                DsError.ThrowExceptionForHR(Marshal.FinalReleaseComObject(_videoInputObject));
                _videoInputObject = null;
            }

            Guid baseFilterGuid = typeof(IBaseFilter).GUID;
            // BindToObject with the IBaseFilter interface id yields the filter object used for
            // capture and for all camera and video settings.
            _videoInputDevices[index].Mon.BindToObject(null, null, ref baseFilterGuid, out _videoInputObject);
        }
        /// <summary>
        /// Lists every stream format the capture pin offers. Each format is appended once and in
        /// order, so a list index equals its StreamCapItem value and SetCapabilities can take that
        /// index directly. Returns null when no device is bound.
        /// </summary>
        List<Capability> GetCapabilities()
        {
            if (_videoInputObject == null)
                return null;

            List<Capability> result = new List<Capability>();

            // The capture pin found here is kept in _capturePin and reused by SetCapabilities.
            _capturePin = DsFindPin.ByCategory((IBaseFilter)_videoInputObject, PinCategory.Capture, 0);
            IAMStreamConfig stream = (IAMStreamConfig)_capturePin;

            int iCount;
            int iSize = 0;
            // iSize is the size of the caps structure the pin writes per format; one buffer of
            // that size is reused for every GetStreamCaps call and freed after the loop.
            stream.GetNumberOfCapabilities(out iCount, out iSize);

            IntPtr capsBuffer = Marshal.AllocCoTaskMem(iSize);
            for (int iFormat = 0; iFormat < iCount; iFormat++)
            {
                stream.GetStreamCaps(
                    iFormat,
                    out AMMediaType mediaType,
                    capsBuffer);

                VideoInfoHeader videoInfoHeader = new VideoInfoHeader();
                // Width, height and frame time come from the VideoInfoHeader in each format block,
                // which is freed once it has been read.
                Marshal.PtrToStructure(mediaType.formatPtr, videoInfoHeader);

                result.Add(new Capability
                {
                    AvgTimePerFrame = videoInfoHeader.AvgTimePerFrame,
                    Height = videoInfoHeader.BmiHeader.Height,
                    StreamCapItem = iFormat,
                    Width = videoInfoHeader.BmiHeader.Width
                });

                Marshal.FreeCoTaskMem(mediaType.formatPtr);
            }
            Marshal.FreeCoTaskMem(capsBuffer);
            return result;
        }
        /// <summary>
        /// Writes the stream format at index to the capture pin. The pin is looked up again if
        /// GetCapabilities did not set it, and with no device bound the call does nothing. A
        /// failing SetFormat throws, but only after both buffers are freed.
        /// </summary>
        void SetCapabilities(int index)
        {
            if (_videoInputObject == null)
                return;
            if (_capturePin == null)
                _capturePin = DsFindPin.ByCategory((IBaseFilter)_videoInputObject, PinCategory.Capture, 0);

            IAMStreamConfig stream = (IAMStreamConfig)_capturePin;

            stream.GetNumberOfCapabilities(out int formatCount, out int capSize);

            IntPtr capsBuffer = Marshal.AllocCoTaskMem(capSize);

            stream.GetStreamCaps(
                index,
                out AMMediaType mediaType,
                capsBuffer);
            int result = stream.SetFormat(mediaType);
            Marshal.FreeCoTaskMem(capsBuffer);
            // The media type is freed before the check as well.
            DsUtils.FreeAMMediaType(mediaType);
            DsError.ThrowExceptionForHR(result);
        }
        /// <summary>
        /// Reads and caches every setting range. Exposure comes from IAMCameraControl and the rest
        /// from IAMVideoProcAmp; with no device bound each comes back unsupported.
        /// </summary>
        void SetupWithCurrentCapabilities()
        {
            _exposureRange = DoGetExposureRange();
            _brightnessRange = DoGetSetting(VideoProcAmpProperty.Brightness);
            _gainRange = DoGetSetting(VideoProcAmpProperty.Gain);
            _contrastRange = DoGetSetting(VideoProcAmpProperty.Contrast);
            _backLightCompensationRange = DoGetSetting(VideoProcAmpProperty.BacklightCompensation);
            _whiteBalanceRange = DoGetSetting(VideoProcAmpProperty.WhiteBalance);
            _sharpnessRange = DoGetSetting(VideoProcAmpProperty.Sharpness);
            _saturationRange = DoGetSetting(VideoProcAmpProperty.Saturation);
            _hueRange = DoGetSetting(VideoProcAmpProperty.Hue);
            _colorEnableRange = DoGetSetting(VideoProcAmpProperty.ColorEnable);
            _gammaRange = DoGetSetting(VideoProcAmpProperty.Gamma);
        }

        /// <summary>
        /// Get the current exposure
        /// </summary>
        /// <returns></returns>
        public ExposureCurrent CurrentExposure()
        {
            // DoExposureCurrent runs on a pool thread through the delegate, and the caller blocks
            // on EndInvoke until it returns; no lock is taken.
            var handler = new CurrentExposureCallback(DoExposureCurrent);
            IAsyncResult result = handler.BeginInvoke(null, null);
            return handler.EndInvoke(result);
        }
        delegate ExposureCurrent CurrentExposureCallback();
        /// <summary>
        /// Reads the camera-control exposure value and its flag. MilliSeconds is 2 raised to the
        /// absolute value, e.g. a current value of -5 gives 2^5 = 32. With no device bound only
        /// Flag is set, to 0, and the other fields keep their defaults.
        /// </summary>
        public ExposureCurrent DoExposureCurrent()
        {
            if (_videoInputObject == null)
            {
                ExposureCurrent result = new ExposureCurrent
                {
                    Flag = 0
                };

                return result;
            }

            IAMCameraControl c = (IAMCameraControl)_videoInputObject;

            c.Get(CameraControlProperty.Exposure, out int current, out CameraControlFlags flags);

            ExposureCurrent setting = new ExposureCurrent
            {
                Current = current,
                MilliSeconds = Math.Pow(2, Math.Abs(current)),
                Flag = flags
            };
            return setting;
        }
        /// <summary>
        /// The range comes from GetRange, whose HRESULT is not checked; support is decided by
        /// whether the following Get succeeds. A failing Get yields a range of zeros with Supported
        /// false.
        /// </summary>
        SettingRange DoGetExposureRange()
        {
            SettingRange setting;

            if (_videoInputObject == null)
            {
                setting = new SettingRange
                {
                    Supported = false
                };
                return setting;
            }

            IAMCameraControl c = (IAMCameraControl)_videoInputObject;

            int value = 0;
            int e;
            CameraControlFlags flags;
            c.GetRange(CameraControlProperty.Exposure, out int min, out int max, out int step, out int defaultValue, out flags);

            e = c.Get(CameraControlProperty.Exposure, out value, out flags);
            try
            {
                DsError.ThrowExceptionForHR(e);
            }
            catch (Exception)
            {
                setting = new SettingRange
                {
                    Default = 0,
                    VideoProcAmpFlag = VideoProcAmpFlags.None,
                    Max = 0,
                    Min = 0,
                    Current = 0,
                    Step = 0,
                    Supported = false
                };
                return setting;
            }


            setting = new SettingRange
            {
                Default = defaultValue,
                CameraControlFlag = flags,
                Max = max,
                Min = min,
                Current = value,
                Step = step,
                Supported = true
            };

            return setting;
        }

        /// <summary>
        /// sleep while current exposure is set
        /// </summary>
        /// <param name="specificExposure"></param>
        /// <returns></returns>
        public static int WaitForImage(int specificExposure)
        {
            // Maps an exposure value to a wait in milliseconds: -5 and above give 200, -6 gives
            // 400, -7 gives 500, -8 gives 800, and -9 or below give 1000.
            if (specificExposure >= -5)
            {
                return 200;
            }
            else if (specificExposure == -6)
            {
                return 400;
            }
            else if (specificExposure == -7)
            {
                return 500;
            }
            else if (specificExposure == -8)
            {
                return 800;
            }
            else
            {
                return 1000;
            }
        }
        /// <summary>
        /// An unchanged value returns before any wait is scheduled. The wait comes from the
        /// exposure being replaced: switching from -7 to -5 sets _latency to WaitForImage(-7) = 500
        /// ms.
        /// </summary>
        public void SetExposure(int exposure)
        {
            if (exposure == _currentExposure)
                return;

            _latency = WaitForImage(_currentExposure);

            // The write runs on a pool thread while the caller waits, and the lock keeps two
            // exposure writes from overlapping.
            lock (_exposureLock)
            {
                SetExposureCallback handler = new SetExposureCallback(DoSetExposure);
                IAsyncResult ar = handler.BeginInvoke(exposure, null, null);
                handler.EndInvoke(ar);
            }
        }
        delegate void SetExposureCallback(int exposure);
        /// <summary>
        /// Writes the exposure in manual mode and records it in _currentExposure; the HRESULT of
        /// Set is not checked, so the recorded value is updated whatever the device returned.
        /// </summary>
        public void DoSetExposure(int exposure)
        {
            if (_videoInputObject == null)
                return;

            ((IAMCameraControl)_videoInputObject)
                .Set(CameraControlProperty.Exposure, exposure, CameraControlFlags.Manual);
            _currentExposure = exposure;
        }

        #region Obsolate - handle own window

        /// <summary>
        /// A Camera preview window (DirectShowLib) has another handle
        /// this method can change back window handle
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void ChangeOwner(IntPtr handle, int width, int height)
        {
            // Hides the graph's video window, gives it the new owner handle and shows it again;
            // each step throws on a failing HRESULT and stops there. Nothing happens when no graph
            // exists.
            if (_graphBuilder == null)
                return;

            IVideoWindow window = _graphBuilder as IVideoWindow;

            int e = window.put_Visible(OABool.False);

            DsError.ThrowExceptionForHR(e);

            e = window.put_Owner(handle);

            DsError.ThrowExceptionForHR(e);

            e = window.put_Visible(OABool.True);

            DsError.ThrowExceptionForHR(e);
        }
        public void ChangeSize(int width, int height)
        {
            if (_graphBuilder == null)
                return;

            // Places the video window at the top-left corner of its owner with the given size; a
            // failing HRESULT throws.
            int e = (_graphBuilder as IVideoWindow).SetWindowPosition(0, 0, width, height);
            DsError.ThrowExceptionForHR(e);
        }

        #endregion

        /// <summary>
        /// Writes the scanning defaults again on a pool thread while the caller waits; the lock
        /// keeps two such calls from interleaving.
        /// </summary>
        public void ApplyDefaultsForScanning()
        {
            lock (_applyDefaultsToCameraLock)
            {
                ApplyDefaultsCallback handler = new ApplyDefaultsCallback(ApplyDefaultsToSettingsIfSupportedAndNotNone);
                IAsyncResult ar = handler.BeginInvoke(null, null);
                handler.EndInvoke(ar);
            }
        }
        delegate void ApplyDefaultsCallback();
        /// <summary>
        /// Uses the cached ranges, so it must follow SetupWithCurrentCapabilities. Exposure is set
        /// to -5 through DoSetExposure, which skips SetExposure's latency tracking. The fixed
        /// values match the defaults DoGetSetting reports, except white balance, which is switched
        /// to automatic while DoGetSetting reports 4000.
        /// </summary>
        void ApplyDefaultsToSettingsIfSupportedAndNotNone()
        {
            // apply defaults
            if (_exposureRange.Supported)
            {
                DoSetExposure(-5);
            }

            if (_brightnessRange.Supported)
            {
                DoSetPropertyValue(VideoProcAmpProperty.Brightness, 128);
            }
            if (_gainRange.Supported)
            {
                DoSetPropertyValue(VideoProcAmpProperty.Gain, 0);
            }
            if (_contrastRange.Supported)
            {
                DoSetPropertyValue(VideoProcAmpProperty.Contrast, 32);
            }
            if (_backLightCompensationRange.Supported)
            {
                DoSetPropertyValue(VideoProcAmpProperty.BacklightCompensation, 0);
            }
            if (_sharpnessRange.Supported)
            {
                DoSetPropertyValue(VideoProcAmpProperty.Sharpness, 24);
            }
            if (_saturationRange.Supported)
            {
                DoSetPropertyValue(VideoProcAmpProperty.Saturation, 32);
            }
            // White balance is written directly with the Auto flag, since DoSetPropertyValue
            // always uses Manual.
            if (_whiteBalanceRange.Supported && _videoInputObject != null)
            {
                ((IAMVideoProcAmp)_videoInputObject)
                    .Set(VideoProcAmpProperty.WhiteBalance, 0, VideoProcAmpFlags.Auto);
            }
        }
        #region set settings

        /// <summary>
        /// Each setter passes its value unchanged to the device in manual mode; the value is not
        /// clamped to the cached range, and the cached Current is not updated.
        /// </summary>
        public void Contrast(int value)
        {
            DoSetPropertyValueAsync(VideoProcAmpProperty.Contrast, value);
        }
        public void Brightness(int value)
        {
            DoSetPropertyValueAsync(VideoProcAmpProperty.Brightness, value);
        }
        public void Gain(int value)
        {
            DoSetPropertyValueAsync(VideoProcAmpProperty.Gain, value);
        }
        public void Saturation(int value)
        {
            DoSetPropertyValueAsync(VideoProcAmpProperty.Saturation, value);
        }
        public void Sharpness(int value)
        {
            DoSetPropertyValueAsync(VideoProcAmpProperty.Sharpness, value);
        }
        public void WhiteBalance(int value)
        {
            DoSetPropertyValueAsync(VideoProcAmpProperty.WhiteBalance, value);
        }
        public void BacklightCompensation(int value)
        {
            DoSetPropertyValueAsync(VideoProcAmpProperty.BacklightCompensation, value);
        }
        public void Hue(int value)
        {
            DoSetPropertyValueAsync(VideoProcAmpProperty.Hue, value);
        }
        public void ColorEnable(int value)
        {
            DoSetPropertyValueAsync(VideoProcAmpProperty.ColorEnable, value);
        }
        public void Gamma(int value)
        {
            DoSetPropertyValueAsync(VideoProcAmpProperty.Gamma, value);
        }

        #endregion

        #region Settings Async - not more than one instance at a time (with lock)
        /// <summary>
        /// Reads a setting fresh from the device on a pool thread and waits for it; IsReady uses
        /// this to probe whether the device still answers.
        /// </summary>
        SettingRange GetSetting(VideoProcAmpProperty property)
        {
            var handler = new ReadVideoProcAmpRangeCallback(DoGetSetting);
            IAsyncResult ar = handler.BeginInvoke(property, null, null);
            return handler.EndInvoke(ar);
        }
        delegate SettingRange ReadVideoProcAmpRangeCallback(VideoProcAmpProperty v);
        /// <summary>
        /// Builds a SettingRange for one property. The reported Default is replaced by fixed values
        /// for six properties, e.g. Brightness 128 and WhiteBalance 4000; Hue, ColorEnable and
        /// Gamma keep the driver's default. Any exception, including a failing Get, yields an
        /// all-zero range with Supported false.
        /// </summary>
        SettingRange DoGetSetting(VideoProcAmpProperty v)
        {
            int value;
            SettingRange setting;
            try
            {
                if (_videoInputObject == null)
                {
                    setting = new SettingRange();
                    setting.Supported = false;
                    return setting;
                }

                IAMVideoProcAmp c = (IAMVideoProcAmp)_videoInputObject;

                // The GetRange HRESULT is ignored; only the result of Get is checked below.
                c.GetRange(v, out int min, out int max, out int step, out int defaultValue, out VideoProcAmpFlags flags);

                switch (v)
                {
                    case VideoProcAmpProperty.BacklightCompensation:
                    case VideoProcAmpProperty.Gain:
                        defaultValue = 0;
                        break;
                    case VideoProcAmpProperty.Brightness:
                        defaultValue = 128;
                        break;
                    case VideoProcAmpProperty.Contrast:
                    case VideoProcAmpProperty.Saturation:
                        defaultValue = 32;
                        break;
                    case VideoProcAmpProperty.Sharpness:
                        defaultValue = 24;
                        break;
                    case VideoProcAmpProperty.WhiteBalance:
                        defaultValue = 4000;
                        break;
                }

                int hrValue = c.Get(v, out value, out flags);

                DsError.ThrowExceptionForHR(hrValue);

                setting = new SettingRange
                {
                    Default = defaultValue,
                    VideoProcAmpFlag = flags,
                    Max = max,
                    Min = min,
                    Current = value,
                    Step = step,
                    Supported = true
                };
            }
            catch (Exception)
            {
                setting = new SettingRange
                {
                    Default = 0,
                    VideoProcAmpFlag = VideoProcAmpFlags.None,
                    Max = 0,
                    Min = 0,
                    Current = 0,
                    Step = 0,
                    Supported = false
                };
            }
            return setting;
        }
        delegate void SetVideoProcAmpCallback(VideoProcAmpProperty v, int value);
        /// <summary>
        /// The caller blocks on EndInvoke until the write has finished, and the lock keeps property
        /// writes from running at the same time as one another.
        /// </summary>
        void DoSetPropertyValueAsync(VideoProcAmpProperty v, int value)
        {
            lock (_setPropertyLock)
            {
                SetVideoProcAmpCallback handler = new SetVideoProcAmpCallback(DoSetPropertyValue);
                var ar = handler.BeginInvoke(v, value, null, null);
                handler.EndInvoke(ar);
            }
        }

        #endregion

        /// <summary>
        /// Writes in manual mode with no range check, and the HRESULT of Set is not inspected. With
        /// no device bound nothing happens.
        /// </summary>
        void DoSetPropertyValue(VideoProcAmpProperty v, int value)
        {
            if (_videoInputObject == null)
                return;

            ((IAMVideoProcAmp)_videoInputObject)
                .Set(v, value, VideoProcAmpFlags.Manual);
        }

        #region camera methods

        /// <summary>
        /// Fires when a new image is available.
        /// </summary>
        public event EventHandler NewImageAvailable;
        /// <summary>
        /// Gives latest image's pixels.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="millisecondsDelay">To get an image with a different exposure than the previous image, give 300 delay.</param>
        /// <param name="ctok"></param>

        public async Task PullRawPixelsWithDelay(byte[] buffer, int millisecondsDelay = 0, CancellationToken ctok = default(CancellationToken))
        {
            // make sure the previous image is gone

            int delay = Math.Max(millisecondsDelay, _latency);

            // The wait is the larger of the caller's request and _latency, e.g. a 300 ms request
            // right after a switch away from -8 waits 800 ms. A cancelled token throws out of
            // Task.Delay before _latency is cleared, so the next pull still waits.
            if (delay != 0)
            {
                await Task.Delay(delay, ctok);
            }
            _latency = 0;
            // Rows are copied last-to-first, so the bottom-up DIB from the grabber lands top-down
            // in buffer. buffer must hold at least BufferSize bytes.
            // The lock holds off BufferCB's swap, so all rows come from one frame.
            lock (_getframeLock)
            {
                for (int iter = 0; iter < BufferSize; iter += _stride)
                {
                    // For iter = 0 the source offset is BufferSize - _stride, the last row; with a
                    // 3840-byte stride and 960 rows that offset is 3,682,560.
                    Marshal.Copy(IntPtr.Add(_bmpSwapFront, BufferSize - iter - _stride), buffer, iter, _stride);
                }
            }
        }

        /// <summary>
        /// The last image from camera as a Bitmap in PixelFormat.Format24bppRgb.
        /// </summary>
        public async Task<Bitmap> PullImage(int millisecondsDelay = 0, CancellationToken ctok = default(CancellationToken))
        {
            // The array holds exactly one frame, stride × height, e.g. 3840 × 960 = 3,686,400
            // bytes.
            byte[] rawBmp = new byte[_stride * _height];

            await PullRawPixelsWithDelay(rawBmp, millisecondsDelay, ctok);

            Bitmap image = new Bitmap(_width, _height, PixelFormat.Format24bppRgb);

            Rectangle initialPosition = new Rectangle(0, 0, _width, _height);

            BitmapData bitmapData = image.LockBits(initialPosition, ImageLockMode.WriteOnly, image.PixelFormat);

            // One copy of the whole array into Scan0 requires the bitmap's own row stride to equal
            // _stride; for 1280 pixels at 3 bytes both are 3840.
            Marshal.Copy(rawBmp, 0, bitmapData.Scan0, rawBmp.Length);

            image.UnlockBits(bitmapData);

            return image;
        }
        #endregion

        #region directshow methods

        /// <summary>
        /// Http://Stackoverflow.com/questions/6201238/capturing-video-with-directshow-in-c-sharp-using-directshowlib
        /// </summary>
        void SetMediaTypes()
        {
            // Requests RGB24 frames with a VideoInfo format; the media type is freed right after
            // SetMediaType has taken it.
            AMMediaType media = new AMMediaType();
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;
            DsError.ThrowExceptionForHR(_sampleGrabber.SetMediaType(media));
            DsUtils.FreeAMMediaType(media);
            media = null;
            // With buffering off the grabber keeps no copy of its own; frames reach this class
            // only through the callback.
            DsError.ThrowExceptionForHR(_sampleGrabber.SetBufferSamples(false));

            // Mode 1 selects BufferCB, which receives a pointer to the frame bytes; mode 0 would
            // call SampleCB instead.
            DsError.ThrowExceptionForHR(_sampleGrabber.SetCallback(this, 1));
                        
        }
        /// <summary>
        /// Builds the graph: the bound device's capture pin feeds a sample grabber that hands each
        /// frame to BufferCB, then the graph runs.
        /// </summary>
        void SetupGraph()
        {
            // The capture filter and the grabber are added before they are connected, and the
            // grabber's media type is set before Connect so the connection is negotiated as RGB24.
            // InitializeBitmapStuff runs after Connect because it reads the connected type, and
            // before Run so the buffers exist when the first frame arrives.
            _graphBuilder = (IGraphBuilder)new FilterGraph();
            _sampleGrabber = (ISampleGrabber)new SampleGrabber();
            IBaseFilter grabberFilter = (IBaseFilter)_sampleGrabber;
            DsError.ThrowExceptionForHR(_graphBuilder.AddFilter((IBaseFilter)_videoInputObject, "Video Capture"));
            DsError.ThrowExceptionForHR(_graphBuilder.AddFilter(grabberFilter, "Sample Grabber"));
            SetMediaTypes();
            DsError.ThrowExceptionForHR(_graphBuilder.Connect(_capturePin, DsFindPin.ByDirection(grabberFilter, PinDirection.Input, 0)));
            InitializeBitmapStuff();
            DsError.ThrowExceptionForHR(((IMediaControl)_graphBuilder).Run());
        }
        void InitializeBitmapStuff()
        {
            Debug.Print("SetupGraph() RunningOnMainThread {0}", Thread.CurrentThread.ManagedThreadId);
            AMMediaType media = new AMMediaType();
            try
            {
                if (_sampleGrabber == null)
                    return;

                //capture video info
                _sampleGrabber.GetConnectedMediaType(media);

                // Only VideoInfo formats are read; anything else throws, is caught below and
                // logged, and leaves the buffers unallocated, so BufferCB then drops every frame.
                if (media.formatType != FormatType.VideoInfo || media.formatPtr == IntPtr.Zero)
                    throw new NotSupportedException("This device grabber supports only VideoInfo type.");

                VideoInfoHeader infoHeader = new VideoInfoHeader();
                Marshal.PtrToStructure(media.formatPtr, infoHeader);

                _pixelBits = infoHeader.BmiHeader.BitCount;
                int lByte = _pixelBits - 1;

                _width = infoHeader.BmiHeader.Width;
                _height = infoHeader.BmiHeader.Height;
                // Since + binds tighter than &, for 24-bit pixels this is ((width × 24 + 23) &
                // ~23) / 8: for 1280 pixels, (30720 + 23) & ~23 = 30720, and 30720 / 8 = 3840
                // bytes.
                _stride = (_width * _pixelBits + lByte & ~lByte) / 8;

                // Each buffer holds one frame; BufferCB compares every sample's length against
                // stride × height before copying into one.
                _bmpSwapFront = Marshal.AllocHGlobal(_stride * _height);
                _bmpSwapBack = Marshal.AllocHGlobal(_stride * _height);

            }
            catch (Exception e)
            {
                Logger.LogAndReport("Could not clean up directshow leftovers", e, LogLevel.Normal);
            }
            finally
            {
                // This cleans up the AM_MEDIA_TYPE struct
                DsUtils.FreeAMMediaType(media);
                media = null;
            }
        }
        /// <summary>
        /// Converts from unmanaged pointer to a byte[] array
        /// with working memory
        /// </summary>
        /// <param name="ptr"></param>
        /// <returns></returns>
        public unsafe byte[] UnmanagedByteStreamReader(IntPtr ptr)
        {
            // Copies exactly stride × height bytes from ptr into a new array; ptr must point to at
            // least that many readable bytes.
            byte[] buffer = new byte[_height * _stride];
            byte* p = (byte*)ptr.ToPointer();
            using (UnmanagedMemoryStream stream = new UnmanagedMemoryStream(p, buffer.Length))
            {
                stream.Read(buffer, 0, buffer.Length);
                stream.Close();
            }
            return buffer;
        }

        // DirectShowNet Drop-in implementation of ISampleGrabberCB interface
        public int SampleCB(double sampleTime, IMediaSample pSample)
        {
            // Not used here, BufferCB implemented instead
            return 0;
        }
        // Called every time a new frame is available.
        public int BufferCB(double sampleTime, IntPtr pBuffer, int length)
        {
            // A sample whose length differs from BufferSize is logged and skipped without touching
            // either buffer.
            if (length != BufferSize)
            {
                Logger.LogAndReport($"was expecting BufferSize of {BufferSize} instead got {length}", LogLevel.Trace);
                return 0;
            }
            if (_bmpSwapBack == IntPtr.Zero)
            {
                Logger.LogAndReport("_LatestImage is null", LogLevel.Trace);
                return 0;
            }

            // The frame is copied into the back buffer before the lock is taken, so readers are
            // held off only for the swap of the two pointers, not for the copy.
            Memory.memcpy(_bmpSwapBack, pBuffer, (UIntPtr)length);

            //swap fb <-> bb

            lock (_getframeLock)
            {
                // After the swap the new frame sits in the front buffer that readers copy, and the
                // older one becomes the target of the next callback.
                IntPtr bmpswap = _bmpSwapFront;
                _bmpSwapFront = _bmpSwapBack;
                _bmpSwapBack = bmpswap;
            }

            // Each subscriber is started separately on a pool thread with BeginInvoke, so
            // subscribers run concurrently and the callback returns without waiting for any of
            // them; their exceptions do not reach this thread.
            EventHandler handler = NewImageAvailable;
            if (handler != null)
            {
                foreach (EventHandler eh in handler.GetInvocationList())
                {
                    eh.BeginInvoke(this, null, null, null);
                }
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Releases the COM graph and the device first, which stops streaming, and then frees both
        /// frame buffers; freeing IntPtr.Zero does nothing when setup never allocated them. The
        /// fields keep their old pointer values afterwards.
        /// </summary>
        public void Dispose()
        {
            Logger.Log("Disposing Camera", LogLevel.Normal);

            CleanupCOMReferences();
            GC.Collect();

            Marshal.FreeHGlobal(_bmpSwapFront);
            Marshal.FreeHGlobal(_bmpSwapBack);

            Logger.Log("Disposed Camera", LogLevel.Normal);
        }

        #region public properties

        /// <summary>
        /// This are DirecShow FENVOTRO-Sensors.
        /// There should be only one in this aray.
        /// </summary>
        public DsDevice[] VideoInputDevices { get => _videoInputDevices; }
        /// <summary>
        /// Bytes per image row.
        /// </summary>
        public int Stride { get => _stride; }
        /// <summary>
        /// Height is always 960.
        /// </summary>
        public int Height { get => _height; }
        /// <summary>
        /// Width is always 1280.
        /// </summary>
        public int Width { get => _width; }
        /// <summary>
        /// Size of the raw Image Buffer in bytes. Stride * Height.
        /// </summary>
        public int BufferSize { get => _stride * _height; }
        /// <summary>
        /// current exposure in log2(milliseconds)
        /// </summary>
        public int CurrentSetExposure => _currentExposure;
        /// <summary>
        /// Camera recognized as multideviceCamera and cannot be used.
        /// </summary>
        public bool TooManyCameras => _tooManyCameras;

        /// <summary>
        /// a Camera driver is Windows
        /// </summary>
        public bool WrongDriver => _wrongDriver;
        /// <summary>
        /// Standard exposure range.
        /// </summary>
        public SettingRange ExposureRange => _exposureRange;
        /// <summary>
        /// Standard brightness range.
        /// </summary>
        public SettingRange BrightnessRange => _brightnessRange;
        /// <summary>
        /// Standard gain range.
        /// </summary>
        public SettingRange GainRange => _gainRange;
        /// <summary>
        /// Standard contrast range.
        /// </summary>
        public SettingRange ContrastRange => _contrastRange;
        /// <summary>
        /// Standard colorEnable range.
        /// </summary>
        public SettingRange ColorEnableRange => _colorEnableRange;
        /// <summary>
        /// Standard gamma range.
        /// </summary>
        public SettingRange GammaRange => _gammaRange;
        /// <summary>
        /// Standard hue range.
        /// </summary>
        public SettingRange HueRange => _hueRange;
        /// <summary>
        /// Standard backlightcompensation range
        /// </summary>
        public SettingRange BacklightCompensationRange => _backLightCompensationRange;
        /// <summary>
        /// Standard whitebalance range
        /// </summary>
        public SettingRange WhiteBalanceRange => _whiteBalanceRange;
        /// <summary>
        /// Standard Sharpness range
        /// </summary>
        public SettingRange SharpnessRange => _sharpnessRange;
        /// <summary>
        /// Standard Saturation range
        /// </summary>
        public SettingRange SaturationRange => _saturationRange;
        /// <summary>
        /// All FENVOTRO-Sensor Capabilities. If more than one FENVOTRO-Sensor plugged in 
        /// we will discover only the capabilities of the first one
        /// </summary>
        public List<Capability> Capabilities => _capabilities;

        #endregion

    }
}
