/*
 * Tests the scanner's camera set-up, its settings and exposure wait table, the frame-rate helper,
 * SemaphoreQueue and the calibration poses. The camera tests drive the one Camera.Shared instance.
 * Each one first sets the device-list environment variable, then calls SetupCamera while Console
 * output is captured, and reads the outcome from that log text. The calibration tests start from
 * the full Calibration that Complete builds. They check how BuildImageWithCameraInfo moves the
 * camera pose as head height and bed rotation change.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DirectShowLib;
using FENVOTRO.Scanner;
using FENVOTRO.Util;
using OpenCvSharp;
using OpenTK;
using Xunit;

namespace Tests
{
    // Camera.Shared, the device setting and Console are process-wide: these tests run alone.
    [CollectionDefinition(nameof(ScannerTests), DisableParallelization = true)]
    public class ScannerCollection { }

    [Collection(nameof(ScannerTests))]
    public class ScannerTests
    {
        /// <summary>
        /// The tests set this variable to a semicolon-joined device list just before set-up runs,
        /// as the calls below show.
        /// </summary>
        const string Devices = "DIRECTSHOW_VIDEO_INPUT_DEVICES";
        const string Scanner1 = @"\\?\usb#vid_5ac8&pid_3003#1", Scanner2 = @"\\?\usb#vid_5ac8&pid_3003#2", Webcam = @"\\?\usb#vid_046d&pid_0825#3";

        /// <summary>
        /// Swaps Console.Out for a StringWriter while action runs and returns all text written. The
        /// finally puts the old writer back even when action throws, so later tests and the runner
        /// still have their console.
        /// </summary>
        static string Log(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        static string SetupCamera(string devices)
        {
            // The finally below clears the variable again, so a device list never carries over
            // into another test that uses the shared camera.
            Environment.SetEnvironmentVariable(Devices, devices);
            try { return Log(Camera.Shared.SetupCamera); }
            finally { Environment.SetEnvironmentVariable(Devices, null); }
        }

        [Fact]
        public void SetupCameraNeedsExactlyOneScannerAndStopsAtDriverDetection()
        {
            Camera camera = Camera.Shared;
            // With no device list, set-up logs that no scanner was found and the camera stays not
            // ready.
            Assert.Contains("!!No FENVOTRO_Cam founded!!", SetupCamera(null));
            Assert.False(camera.IsReady());

            // The driver can't be told here (its hidden strings stay hidden), so set-up stops.
            string log = SetupCamera(Webcam + ";" + Scanner1);
            // One scanner plus a webcam passes the count check, so TooManyCameras stays false. It
            // then fails in a type initializer during driver detection, and that failure is
            // logged, not thrown.
            Assert.Contains("[Normal] Exception when finding and selecting the FENVOTRO-Camera: System.TypeInitializationException", log);
            Assert.False(camera.TooManyCameras);
            Assert.False(camera.IsReady());

            // Two scanners among three devices stop set-up with the too-many flag set, yet
            // VideoInputDevices still lists all three entries.
            Assert.Contains("!!More than one FENVOTRO_Cam founded!!", SetupCamera(Scanner1 + ";" + Webcam + ";" + Scanner2));
            Assert.True(camera.TooManyCameras);
            Assert.Equal(3, camera.VideoInputDevices.Length);
            Assert.False(camera.IsReady());
        }

        [Fact]
        public void SettingsWithoutABoundDeviceAreIgnored()
        {
            Camera camera = Camera.Shared;
            // No device is bound, so these calls change nothing: exposure reads back 0 with no
            // control flags.
            camera.Brightness(200);
            camera.SetExposure(-8);
            camera.ApplyDefaultsForScanning();
            Assert.Equal(0, camera.CurrentSetExposure);
            ExposureCurrent exposure = camera.CurrentExposure();
            Assert.Equal(0, exposure.Current);
            Assert.Equal(CameraControlFlags.None, exposure.Flag);
        }

        [Fact]
        public void WaitForImageStepsWithExposure()
        {
            // The values pair up in order: -2→200, -5→200, -6→400, -7→500, -8→800, -9→1000 and
            // -13→1000. The wait grows as exposure goes more negative and is flat at both ends of
            // the tested range.
            Assert.Equal(new[] { 200, 200, 400, 500, 800, 1000, 1000 }, new[] { -2, -5, -6, -7, -8, -9, -13 }.Select(Camera.WaitForImage));
        }

        [Fact]
        public void AvgFrameRateFromFrameInterval()
        {
            // AvgTimePerFrame is a DirectShow interval in 100 ns units, so 10,000,000 / 333,333
            // gives about 30. A zero interval gives 0, not a division error.
            Assert.Equal(0, new Capability { AvgTimePerFrame = 0 }.AvgFrameRate());
            Assert.Equal(30, new Capability { AvgTimePerFrame = 333333 }.AvgFrameRate());
        }

        [Fact]
        public void SemaphoreQueueBlocksUntilReleaseAndSwallowsOverRelease()
        {
            var queue = new SemaphoreQueue(1, 1);
            queue.Wait();
            var second = new Thread(queue.Wait);
            second.Start();
            // The single slot is held, so the second Wait blocks and Join gives up after 200 ms.
            Assert.False(second.Join(200));
            queue.Release();
            Assert.True(second.Join(5000));
            // The second thread took the slot after the first release, so this release brings the
            // count back to its maximum of 1.
            queue.Release();

            // A release past the maximum is logged as SemaphoreFullException and not thrown, and
            // the count stays at 1.
            Assert.Contains("[Error] System.Threading.SemaphoreFullException", Log(queue.Release));
            Assert.Equal(1, queue.CurrentCount);

            queue.Wait();
            // Clear resets the count to full even while the slot is taken.
            queue.Clear();
            Assert.Equal(1, queue.CurrentCount);
        }

        /// <summary>
        /// Builds a calibration that passes IsValid. The bed tilts slightly: its normal is (0, 1,
        /// 0.01) normalised, and the lead screw shares it. The two lasers face each other along X.
        /// Distortion has 8 zero coefficients, focal length is 1000 and the principal point is
        /// (640, 480).
        /// </summary>
        static Calibration Complete()
        {
            Vector3 up = Vector3.Normalize(new Vector3(0, 1, 0.01f));
            var calibration = new Calibration
            {
                BedOrigin = new Vector3(0, -50, -300), BedNormal = up, LeadScrewNormal = up,
                Laser1Origin = new Vector3(-100, 0, 0), Laser1Normal = Vector3.UnitX,
                Laser2Origin = new Vector3(100, 0, 0), Laser2Normal = -Vector3.UnitX,
                Distortion = new CvMat(1, 8, MatrixType.F32C1, 0)
            };
            calibration.Intrinsics[0, 0] = calibration.Intrinsics[1, 1] = 1000;
            calibration.Intrinsics[0, 2] = 640;
            calibration.Intrinsics[1, 2] = 480;
            return calibration;
        }

        [Fact]
        public void IncompleteCalibrationIsInvalid()
        {
            Assert.False(new Calibration().IsValid);
            // Building an image from an incomplete calibration throws a plain Exception. Buffers
            // here hold three bytes per pixel: 3 bytes for 1×1, and 6 bytes for 2×1 below.
            Assert.Throws<Exception>(() => new Calibration().BuildImageWithCameraInfo(new byte[3], 1, 1, Angle.Zero, 0));
            Calibration calibration = Complete();
            Assert.True(calibration.IsValid);
            // A zero normal for one laser alone is enough to make the calibration invalid.
            calibration.Laser2Normal = Vector3.Zero;
            Assert.False(calibration.IsValid);
        }

        [Fact]
        public void CalibrationPosesFollowHeadHeightAndBedRotation()
        {
            Calibration calibration = Complete();
            ImageWithCameraInfo start = calibration.BuildImageWithCameraInfo(new byte[6], 2, 1, Angle.Zero, 0);
            ImageWithCameraInfo raised = calibration.BuildImageWithCameraInfo(new byte[6], 2, 1, Angle.Zero, 10);
            ImageWithCameraInfo turned = calibration.BuildImageWithCameraInfo(new byte[6], 2, 1, Angle.Quarter, 0);
            Assert.Equal(1000, start.Fx);
            Assert.Equal(480, start.Cy);

            // The lead screw stands on the bed, whose normal becomes +Y.
            Vector3 lift = raised.CameraPosition - start.CameraPosition;
            // Once the tilt is removed, raising the head by 10 moves the camera 10 along +Y
            // (within 1e-3) and leaves its direction unchanged.
            Assert.True((lift - new Vector3(0, 10, 0)).Length < 1e-3, lift.ToString());
            Assert.Equal(start.CameraNormal, raised.CameraNormal);

            // A quarter turn keeps the height over the bed and turns the rest by 90 degrees.
            Vector2 before = start.CameraPosition.Xz, after = turned.CameraPosition.Xz;
            Assert.Equal(start.CameraPosition.Y, turned.CameraPosition.Y, 2);
            Assert.Equal(before.Length, after.Length, 2);
            // A zero dot product between the old and new XZ positions means they are
            // perpendicular, as a quarter turn requires.
            Assert.Equal(0, Vector2.Dot(before, after) / before.LengthSquared, 3);
            Assert.Equal(0, Vector3.Dot(start.CameraNormal, turned.CameraNormal), 3);

            // A level bed has no tilt to remove.
            calibration.BedNormal = calibration.LeadScrewNormal = Vector3.UnitY;
            // With the bed level, the lift is again exactly 10 along +Y.
            lift = calibration.BuildImageWithCameraInfo(new byte[6], 2, 1, Angle.Zero, 10).CameraPosition
                - calibration.BuildImageWithCameraInfo(new byte[6], 2, 1, Angle.Zero, 0).CameraPosition;
            Assert.True((lift - new Vector3(0, 10, 0)).Length < 1e-3, lift.ToString());
        }
    }
}
