/*
 * Runs the web UI client Creation against WebUIService.exe, started under mono on a free loopback
 * port for each test instance. The client reaches the service through WEBUI_BASE_ADDRESS. The
 * tests check upload progress, publishing until the state turns to 1 with an address, and an error
 * answer surfacing as HttpException with its status code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using App.Resources;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The web UI client against the service stand-in, started on a free loopback port.
    /// </summary>
    public class WebUITests : IDisposable
    {
        private readonly Process _service;

        public WebUITests()
        {
            // Port 0 lets the system pick a free port. The listener is stopped again so the
            // service can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _service = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebUIService.exe")}\" {port}")
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the service writes its first output line, so no request goes out before
            // that.
            _service.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable("WEBUI_BASE_ADDRESS", $"http://127.0.0.1:{port}/");
        }

        public void Dispose()
        {
            // xUnit creates a new instance for each test, so each test starts and kills its own
            // service process.
            _service.Kill();
        }

        private class Reports : List<double>, IProgress<double>
        {
            /// <summary>
            /// The lock guards the list, since progress reports may arrive from other threads.
            /// </summary>
            public void Report(double value) { lock (this) Add(value); }
        }

        [Fact]
        public async Task UploadPublishAndAddress()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string obj = Path.Combine(folder, "model.obj"), jpg = Path.Combine(folder, "model.jpg");
            // More than 200,000 filler characters make the upload long enough to report several
            // progress steps.
            File.WriteAllText(obj, "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n" + new string('#', 200000) + "\n");
            File.WriteAllBytes(jpg, new byte[100000]);
            var creation = new Creation();
            var reports = new Reports();

            await creation.UploadProject(obj, jpg, CancellationToken.None, reports);
            Assert.True(reports.Count > 2);
            // Equality with a SortedSet means the reports rise strictly, with no repeats, and the
            // last one is 1.0.
            Assert.Equal(reports, new SortedSet<double>(reports));
            Assert.Equal(1.0, reports[reports.Count - 1]);

            // The first publish comes back pending (state 0, no Href). The loop then polls up to
            // 10 times, 500 ms apart.
            await creation.PublishAndWait(CancellationToken.None);
            Assert.Equal(0, creation.State);
            Assert.Null(creation.Href);
            for (int i = 0; i < 10 && creation.State == 0; i++)
            {
                await Task.Delay(500);
                await creation.PublishAndWait(CancellationToken.None);
            }
            Assert.Equal(1, creation.State);
            Assert.Equal("127.0.0.1", creation.Href.Host);
            // The page then asks its string table for the dialog's text, which the empty table answers
            // with null.
            Assert.Null(ResourceStrings.GetText040());

            // A new upload is pending again until it is published.
            await creation.UploadProject(obj, jpg, CancellationToken.None, new Reports());
            Assert.Equal(0, creation.State);
        }

        [Fact]
        public async Task ErrorAnswerThrowsHttpExceptionWithItsCode()
        {
            // A fresh Creation that has uploaded nothing gets a 404 answer, surfaced as
            // HttpException.
            var ex = await Assert.ThrowsAsync<HttpException>(() => new Creation().PublishAndWait(CancellationToken.None));
            Assert.Equal(404, ex.GetHttpCode());
        }
    }
}
