using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;

namespace App.Resources
{
    /// <summary>
    /// A project's creation on the web UI, the client of the web UI service at the address in the
    /// environment variable WEBUI_BASE_ADDRESS (ending in "/"). Its files are put to
    /// creations/{id}/{file name}; a POST to creations/{id}/publish asks for the page and answers
    /// {"state": 0 pending, 1 published or -1 failed, "href": the page's address once published}.
    /// An error answer throws HttpException with its status code and the answer's text.
    /// </summary>
    public sealed class Creation
    {
        private readonly Lazy<HttpClient> _client = new Lazy<HttpClient>(() => new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("WEBUI_BASE_ADDRESS")) });
        private readonly string _id = Guid.NewGuid().ToString("N");

        public int State { get; private set; }

        public Uri Href { get; private set; }

        /// <summary>
        /// Uploads both files, reporting the part of their bytes sent so far, from 0 to 1.
        /// </summary>
        public async Task UploadProject(string objPath, string texturePath, CancellationToken token, IProgress<double> progress)
        {
            State = 0;
            long total = new FileInfo(objPath).Length + new FileInfo(texturePath).Length, sent = 0;
            foreach (var path in new[] { objPath, texturePath })
                await Send(HttpMethod.Put, Path.GetFileName(path), new FileContent(path, count => progress.Report((double)(sent += count) / total)), token);
        }

        public async Task PublishAndWait(CancellationToken token)
        {
            var answer = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(await Send(HttpMethod.Post, "publish", null, token));
            State = (int)answer["state"];
            Href = answer["href"] is string href ? new Uri(href) : null;
        }

        private async Task<string> Send(HttpMethod method, string path, HttpContent content, CancellationToken token)
        {
            using (var request = new HttpRequestMessage(method, $"creations/{_id}/{path}") { Content = content })
            using (var response = await _client.Value.SendAsync(request, token))
            {
                string text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new HttpException((int)response.StatusCode, text);
                return text;
            }
        }

        /// <summary>
        /// A file sent in blocks, each block's size handed to the callback once written.
        /// </summary>
        private sealed class FileContent : HttpContent
        {
            private readonly string _path;
            private readonly Action<int> _written;

            public FileContent(string path, Action<int> written)
            {
                _path = path;
                _written = written;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                using (var file = File.OpenRead(_path))
                {
                    var buffer = new byte[81920];
                    int count;
                    while ((count = await file.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await stream.WriteAsync(buffer, 0, count);
                        _written(count);
                    }
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = new FileInfo(_path).Length;
                return true;
            }
        }
    }
}
