/*
 * Holds plain data records for camera capture formats and exposure settings; Capability also turns
 * a per-frame duration into a whole frame rate.
 */
using FENVOTRO;
using DirectShowLib;
using OpenTK;
using OpenTK.Graphics.OpenGL4;
using OpenCvSharp;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Net.NetworkInformation;


namespace FENVOTRO.Scanner {
    public class Capability {
        public int StreamCapItem { set; get; }
        public int Height{ set; get; }
        public int Width { set; get; }
        public long AvgTimePerFrame { set; get; }
        public int AvgFrameRate() {
            if (AvgTimePerFrame == 0) {
                return 0;
            }
            // AvgTimePerFrame is scaled by 100 nanoseconds, so the rate is 1e7 / AvgTimePerFrame,
            // truncated by the cast; 333333 gives 1 / 0.0333333 ≈ 30.00003, returned as 30.
            decimal ret = decimal.One / ((decimal)AvgTimePerFrame * 100 / 1000000000);
            return (int)ret;
        }
    }

    public struct ExposureCurrent {
        public int Current { set; get; }
        public double MilliSeconds { set; get; }
        public CameraControlFlags Flag { set; get; }
    }
}
