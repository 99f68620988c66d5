// Stand-in for the web UI service, which can't be had here: the side of it that App.Resources'
// Creation calls. Started as `mono WebUIService.exe <port>`, it listens on 127.0.0.1:<port>,
// stores the files put to creations/{id}/{file name} in a folder under the temporary folder, and
// answers a POST to creations/{id}/publish with {"state", "href"}: pending (0) for a short while
// after the first publish request, then published (1) with the page's address when an uploaded
// OBJ file has a face, else failed (-1). A creation with no upload answers 404. At that address,
// a GET of creations/{id}/ answers an HTML page that links each uploaded file, and a GET of
// creations/{id}/{file name} answers that file; an unknown id or file answers 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace WebUIService
{
    public static class Program
    {
        private static readonly TimeSpan PublishDelay = TimeSpan.FromSeconds(2);
        private static readonly string Store = Path.Combine(Path.GetTempPath(), "WebUIService");
        private static readonly Dictionary<string, DateTime> PublishAsked = new Dictionary<string, DateTime>();

        public static void Main(string[] args)
        {
            string prefix = $"http://127.0.0.1:{args[0]}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Listening on " + prefix);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context.Request, context.Response, prefix);
                }
                catch (Exception e)
                {
                    Reply(context.Response, 500, e.Message);
                }
            }
        }

        private static void Answer(HttpListenerRequest request, HttpListenerResponse response, string prefix)
        {
            string[] parts = request.Url.AbsolutePath.Trim('/').Split('/');
            if (request.HttpMethod == "GET" && parts.Length >= 2 && parts.Length <= 3 && parts[0] == "creations")
            {
                Serve(response, Path.Combine(Store, parts[1]), parts.Length == 3 ? parts[2] : null);
                return;
            }
            if (parts.Length != 3 || parts[0] != "creations")
            {
                Reply(response, 404, "Not found.");
                return;
            }
            string id = parts[1], folder = Path.Combine(Store, id);
            if (request.HttpMethod == "PUT")
            {
                Directory.CreateDirectory(folder);
                using (var file = File.Create(Path.Combine(folder, parts[2])))
                    request.InputStream.CopyTo(file);
                Reply(response, 200, "");
            }
            else if (request.HttpMethod == "POST" && parts[2] == "publish")
            {
                if (!Directory.Exists(folder))
                {
                    Reply(response, 404, "No creation " + id + ".");
                    return;
                }
                if (!PublishAsked.TryGetValue(id, out DateTime asked))
                    PublishAsked[id] = asked = DateTime.UtcNow;
                int state = DateTime.UtcNow - asked < PublishDelay ? 0
                    : Directory.GetFiles(folder, "*.obj").Any(obj => File.ReadLines(obj).Any(line => line.StartsWith("f "))) ? 1 : -1;
                string href = state == 1 ? $"{prefix}creations/{id}/" : null;
                Reply(response, 200, new JavaScriptSerializer().Serialize(new { state, href }));
            }
            else
                Reply(response, 405, "Method not allowed.");
        }

        /// <summary>
        /// The creation's page, each uploaded file's name as a link, or the named file. Files are
        /// stored under the escaped names of their paths, which the links keep.
        /// </summary>
        private static void Serve(HttpListenerResponse response, string folder, string fileName)
        {
            string file = fileName == null ? null : Path.Combine(folder, fileName);
            if (!Directory.Exists(folder) || file != null && !File.Exists(file))
                Reply(response, 404, "Not found.");
            else if (file != null)
                Reply(response, 200, File.ReadAllBytes(file));
            else
            {
                response.ContentType = "text/html; charset=utf-8";
                var names = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal);
                Reply(response, 200, "<!DOCTYPE html>\n<html><body><ul>\n" + string.Concat(names.Select(name =>
                    $"<li><a href=\"{WebUtility.HtmlEncode(name)}\">{WebUtility.HtmlEncode(Uri.UnescapeDataString(name))}</a></li>\n")) + "</ul></body></html>\n");
            }
        }

        private static void Reply(HttpListenerResponse response, int status, string text)
        {
            Reply(response, status, Encoding.UTF8.GetBytes(text));
        }

        private static void Reply(HttpListenerResponse response, int status, byte[] body)
        {
            response.StatusCode = status;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
