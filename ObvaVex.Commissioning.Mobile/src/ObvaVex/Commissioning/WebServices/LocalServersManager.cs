using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObvaVex.Commissioning.Mobile.Services.Atvise;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.WebServices
{
    /// <summary>
    /// Local HTTP server, on the loopback address only, that serves the web UI of the loaded package to the web views of the
    /// app: the files of <see cref="FilesRootPath"/>, or else of the UI folder of the workspace. A POST to
    /// <c>/services/{Name}</c> with a JSON object as body calls the registered <c>Base{Name}Service</c>
    /// (<see cref="BaseWebService"/>) and is answered with the JSON of its result, or 400 with <c>{error}</c>.
    /// </summary>
    public class LocalServersManager
    {
        #region Constants
        /// <summary>Page the web UI starts from.</summary>
        public const string StartPage = "index.htm";

        /// <summary>Start of the path of the calls of the web services.</summary>
        public const string ServicesPath = "/services/";
        #endregion

        #region Fields
        private readonly int port;
        private HttpListener listener;
        #endregion

        #region Properties
        /// <summary>Gets the address of the server, ending with a slash.</summary>
        public string BaseUrl => $"http://127.0.0.1:{port}/";

        /// <summary>Gets or sets the folder whose files are served (null: the UI folder of the workspace).</summary>
        public string FilesRootPath { get; set; }

        /// <summary>Gets if the server is listening.</summary>
        public bool IsActive => listener?.IsListening == true;
        #endregion

        #region Construction
        /// <summary>Creates the server on a free port of the loopback address.</summary>
        public LocalServersManager()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        #endregion

        #region Methods
        /// <summary>Starts listening, when the server is not listening yet.</summary>
        public void StartListen()
        {
            if (IsActive)
                return;

            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            var current = listener;
            Task.Run(() => Listen(current));
        }

        /// <summary>Stops listening.</summary>
        public void StopListen()
        {
            listener?.Close();
            listener = null;
        }

        private async Task Listen(HttpListener current)
        {
            while (current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await current.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }

                _ = Task.Run(() => Serve(context));
            }
        }

        /// <summary>Answers a request with the file it names, 404 when there is none; a failed request does not stop the server.</summary>
        private async Task Serve(HttpListenerContext context)
        {
            using (HttpListenerResponse response = context.Response)
            {
                try
                {
                    if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath.StartsWith(ServicesPath))
                    {
                        await Call(context.Request, response);
                        return;
                    }

                    string root = Path.GetFullPath(FilesRootPath ?? IoC.Instance.Resolve<WorkspaceDesignerViewModel>().GetCurrentUIFolderPath()) + Path.DirectorySeparatorChar;
                    string path = Path.GetFullPath(PathUtils.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                    if (!path.StartsWith(root) || !File.Exists(path))
                    {
                        response.StatusCode = (int)HttpStatusCode.NotFound;
                        return;
                    }

                    response.ContentType = GetContentType(Path.GetExtension(path));
                    byte[] content = File.ReadAllBytes(path);
                    response.ContentLength64 = content.Length;
                    await response.OutputStream.WriteAsync(content, 0, content.Length);
                }
                catch (Exception e)
                {
                    LoggerTrace.Write($"{nameof(LocalServersManager)}: {context.Request.Url} {e.Message}");
                    if (response.ContentLength64 == 0)
                        response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
            }
        }

        /// <summary>Answers the call of a web service: 404 when there is no such service, 400 with its error when it fails.</summary>
        private static async Task Call(HttpListenerRequest request, HttpListenerResponse response)
        {
            string name = request.Url.AbsolutePath.Substring(ServicesPath.Length);
            Type type = typeof(BaseWebService).Assembly.GetType($"{typeof(BaseWebService).Namespace}.Base{name}Service");
            if (type == null || !type.IsSubclassOf(typeof(BaseWebService)))
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
                return;
            }

            object result;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = await reader.ReadToEndAsync();
                result = await IoC.Instance.Resolve<BaseWebService>(type).Invoke(string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body));
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is JsonException)
            {
                response.StatusCode = (int)HttpStatusCode.BadRequest;
                result = new { error = e.Message };
            }

            byte[] content = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
            response.ContentType = "application/json";
            response.ContentLength64 = content.Length;
            await response.OutputStream.WriteAsync(content, 0, content.Length);
        }

        private static string GetContentType(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".htm":
                case ".html": return "text/html; charset=utf-8";
                case ".js": return "application/javascript";
                case ".css": return "text/css";
                case ".json": return "application/json";
                case ".svg": return "image/svg+xml";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".pdf": return "application/pdf";
                default: return "application/octet-stream";
            }
        }
        #endregion
    }
}
