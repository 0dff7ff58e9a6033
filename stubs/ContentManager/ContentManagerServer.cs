// Stands in for the content manager cloud, its sign-in (Welsalia identity) service and the Tera portal of the remote plants, on 127.0.0.1.
// Answers only the calls of ContentManagerApi (ObvaVex) and WelsaliaAPI (ObvaVex.Commissioning.Mobile; the Tera portal sign-in too):
//   POST token {tenant, username, password}   -> {"token": JWT} for a user of the data file, 401 for anyone else
//   GET  users/{user}                         -> {"profiles": {...}} of the signed-in user
//   GET  packets?oem&proj&version&machine&env -> the packets of the data file for that product (JSON array)
//   POST packets/{id}/prepare | files         -> download id | files of the packet folder
//   GET  downloads/{id}                       -> the packet folder as a zip (application/zip)
//   POST extra?path=P (body)                  -> stores the body under the uploads folder, {"Success": P}
//   GET  extra?path=P                         -> a stored file; feed/*.txt gives "minAppVersion" of the data file
//   GET  plants[/{p}/devices[/{d}/models|metrics]] -> {"resources": [...]} of the "plants" of the data file in the user's tenant
//   GET  plants/{p}/devices/{d}/metrics?codes=A,B   -> {"metrics": [{code, value}]};  GET .../metrics/{code} -> {value}
//   PATCH plants/{p}/devices/{d}/metrics/{code} {value} | devices/{uuid hex} {name} -> keeps the value | name of the device
// Packets, users, tokens and plants need a bearer token it issued; extra files need only the X-Tenant header, device names nothing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace ObvaVex.ContentManagerStandIn
{
    public class ContentManagerServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JsonNode data;
        private readonly string dataFolder;
        private readonly ConcurrentDictionary<string, JsonNode> tokens = new ConcurrentDictionary<string, JsonNode>();
        private readonly ConcurrentDictionary<string, JsonNode> downloads = new ConcurrentDictionary<string, JsonNode>();

        /// <param name="dataFile">JSON with users, packets (folders relative to the file) and minAppVersion</param>
        /// <param name="uploadsFolder">Folder receiving the extra uploads</param>
        public ContentManagerServer(string dataFile, string uploadsFolder)
        {
            data = JsonNode.Parse(File.ReadAllText(dataFile));
            dataFolder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            UploadsFolder = uploadsFolder;
        }

        public string UploadsFolder { get; }

        public int Port { get; private set; }

        /// <summary>Base address of the server, e.g. http://127.0.0.1:5080/</summary>
        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        /// <summary>Starts listening on 127.0.0.1; port 0 takes a free port.</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            Port = port;
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Loop);
        }

        public void Dispose() => listener.Close();

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                string method = request.HttpMethod;
                string auth = request.Headers["Authorization"];
                tokens.TryGetValue(auth?.StartsWith("Bearer ") == true ? auth.Substring(7) : string.Empty, out JsonNode user);

                if (method == "POST" && path[0] == "token")
                {
                    var body = JsonNode.Parse(Read(request));
                    var found = data["users"].AsArray().FirstOrDefault(u =>
                        (string)u["tenant"] == (string)body["tenant"] && (string)u["user"] == (string)body["username"] && (string)u["password"] == (string)body["password"]);
                    if (found == null)
                    {
                        Status(response, 401);
                        return;
                    }

                    string token = IssueToken(found);
                    tokens[token] = found;
                    Json(response, new JsonObject { ["token"] = token });
                }
                else if (path[0] == "extra")
                {
                    string extraPath = request.QueryString["path"] ?? string.Empty;
                    string file = Path.GetFullPath(Path.Combine(UploadsFolder, extraPath));
                    if (string.IsNullOrEmpty(request.Headers["X-Tenant"]) || !file.StartsWith(Path.GetFullPath(UploadsFolder), StringComparison.Ordinal) || extraPath.Contains(".."))
                    {
                        Status(response, 403);
                    }
                    else if (method == "POST")
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        using (var stream = File.Create(file))
                        {
                            request.InputStream.CopyTo(stream);
                        }

                        Json(response, new JsonObject { ["Success"] = extraPath });
                    }
                    else if (File.Exists(file))
                    {
                        Bytes(response, File.ReadAllBytes(file), "application/octet-stream");
                    }
                    else if (extraPath.StartsWith("feed/") && extraPath.EndsWith(".txt"))
                    {
                        Bytes(response, Encoding.UTF8.GetBytes((string)data["minAppVersion"]), "text/plain");
                    }
                    else
                    {
                        Status(response, 404);
                    }
                }
                else if (method == "PATCH" && path[0] == "devices" && path.Length == 2)
                {
                    lock (data)
                    {
                        var device = data["plants"].AsArray().SelectMany(p => p["devices"].AsArray())
                            .FirstOrDefault(d => Convert.ToUInt64((string)d["uuid"], 16) == Convert.ToUInt64(path[1], 16));
                        if (device == null)
                        {
                            Status(response, 404);
                            return;
                        }

                        device["name"] = (string)JsonNode.Parse(Read(request))["name"];
                        Json(response, device.DeepClone());
                    }
                }
                else if (user == null)
                {
                    Status(response, 401);
                }
                else if (method == "GET" && path[0] == "users" && path.Length == 2)
                {
                    Json(response, new JsonObject { ["profiles"] = user["profiles"]?.DeepClone() });
                }
                else if (method == "GET" && path[0] == "packets")
                {
                    var q = request.QueryString;
                    var packets = data["packets"].AsArray().Where(p => (string)p["oem"] == q["oem"] && (string)p["proj"] == q["proj"]
                        && (string.IsNullOrEmpty(q["version"]) || (string)p["version"] == q["version"]))
                        .Select(p => (JsonNode)new JsonObject
                        {
                            ["packet_revision_id"] = (int)p["packet_revision_id"], ["community"] = "", ["creation_date"] = "",
                            ["revision_code"] = (string)p["revision_code"], ["description"] = (string)p["description"], ["tenant"] = (string)user["tenant"],
                            ["oem"] = (string)p["oem"], ["proj"] = (string)p["proj"], ["version"] = (string)p["version"], ["machine"] = (string)p["machine"],
                        });
                    Json(response, new JsonArray(packets.ToArray()));
                }
                else if (method == "POST" && path[0] == "packets" && path.Length == 3 && Packet(path[1]) is JsonNode packet)
                {
                    Read(request);
                    if (path[2] == "prepare")
                    {
                        string id = $"{path[1]}-{Guid.NewGuid():N}";
                        downloads[id] = packet;
                        Json(response, new JsonObject { ["packet_download_id"] = id, ["delay_time"] = 0 });
                    }
                    else
                    {
                        string folder = Folder(packet);
                        var files = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(folder, f).Replace('\\', '/'))
                            .Select(f => (JsonNode)new JsonObject { ["packet_path"] = f, ["tags"] = "lang_default", ["keywords"] = "", ["category"] = f.Split('/')[0] });
                        Json(response, new JsonObject { ["file_list_info"] = new JsonArray(files.ToArray()) });
                    }
                }
                else if (path[0] == "plants")
                {
                    lock (data)
                    {
                        var plants = data["plants"].AsArray().Where(p => (string)p["tenant"] == (string)user["tenant"]);
                        var plant = path.Length > 1 ? plants.FirstOrDefault(p => (string)p["id"] == path[1]) : null;
                        var device = path.Length > 3 ? plant?["devices"].AsArray().FirstOrDefault(d => (string)d["id"] == path[3]) : null;
                        var metrics = device?["metrics"].AsArray();
                        var metric = path.Length == 6 ? metrics?.FirstOrDefault(m => (string)m["id"] == path[5]) : null;
                        string codes = request.QueryString["codes"];
                        if (method == "GET" && path.Length == 1)
                        {
                            Resources(response, plants);
                        }
                        else if (method == "GET" && path.Length == 3 && plant != null)
                        {
                            Resources(response, plant["devices"].AsArray());
                        }
                        else if (method == "GET" && path.Length == 5 && device != null && (path[4] == "models" || codes == null))
                        {
                            Resources(response, device[path[4]].AsArray());
                        }
                        else if (method == "GET" && path.Length == 5 && device != null)
                        {
                            var values = codes.Split(',').Select(c => metrics.FirstOrDefault(m => (string)m["id"] == c)).Where(m => m != null)
                                .Select(m => (JsonNode)new JsonObject { ["code"] = (string)m["id"], ["value"] = m["value"]?.DeepClone() });
                            Json(response, new JsonObject { ["metrics"] = new JsonArray(values.ToArray()) });
                        }
                        else if (metric != null && (method == "GET" || method == "PATCH"))
                        {
                            if (method == "PATCH")
                            {
                                metric["value"] = JsonNode.Parse(Read(request))["value"]?.DeepClone();
                            }

                            Json(response, new JsonObject { ["value"] = metric["value"]?.DeepClone() });
                        }
                        else
                        {
                            Status(response, 404);
                        }
                    }
                }
                else if (method == "GET" && path[0] == "downloads" && path.Length == 2 && downloads.TryGetValue(path[1], out JsonNode prepared))
                {
                    using (var zip = new MemoryStream())
                    {
                        ZipFile.CreateFromDirectory(Folder(prepared), zip, CompressionLevel.Fastest, true);
                        Bytes(response, zip.ToArray(), "application/zip");
                    }
                }
                else
                {
                    Status(response, 404);
                }
            }
            catch (Exception)
            {
                Status(response, 500);
            }
        }

        private static void Resources(HttpListenerResponse response, IEnumerable<JsonNode> items) =>
            Json(response, new JsonObject { ["resources"] = new JsonArray(items.Select(i => i.DeepClone()).ToArray()) });

        private JsonNode Packet(string id) => data["packets"].AsArray().FirstOrDefault(p => ((int)p["packet_revision_id"]).ToString() == id);

        private string Folder(JsonNode packet) => Path.Combine(dataFolder, (string)packet["folder"]);

        /// <summary>Unsigned JWT with the user and a one-hour expiry (the app reads only its expiry).</summary>
        private static string IssueToken(JsonNode user)
        {
            static string Part(JsonObject o) => Convert.ToBase64String(Encoding.UTF8.GetBytes(o.ToJsonString())).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var payload = new JsonObject
            {
                ["sub"] = (string)user["user"], ["tenant"] = (string)user["tenant"], ["jti"] = Guid.NewGuid().ToString("N"),
                ["exp"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds(),
            };
            return Part(new JsonObject { ["alg"] = "none", ["typ"] = "JWT" }) + "." + Part(payload) + ".";
        }

        private static string Read(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static void Json(HttpListenerResponse response, JsonNode node) => Bytes(response, Encoding.UTF8.GetBytes(node.ToJsonString()), "application/json");

        private static void Bytes(HttpListenerResponse response, byte[] bytes, string contentType)
        {
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static void Status(HttpListenerResponse response, int code)
        {
            response.StatusCode = code;
            response.Close();
        }
    }
}
