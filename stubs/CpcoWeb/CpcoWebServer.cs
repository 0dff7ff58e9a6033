// Stands in for the web API of a c.pCO controller (mDNS InterfaceType=11), on 127.0.0.1.
// Answers only the calls of CpcoWebApi (ObvaVex.Commissioning.Mobile), from the parameters and languages of its data file:
//   GET api/parameters        -> {name: fields} of the parameters, without their values
//   GET api/languages         -> {language: {name: text}}
//   GET api/values?names=a,b  -> {name: value} of the names it knows
//   PUT api/values/{name}     -> keeps the JSON value of the body (in memory); 404 for an unknown name
// Anything else gets 404, a body that is not JSON 400.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace ObvaVex.CpcoWebStandIn
{
    public class CpcoWebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JsonObject parameters;
        private readonly JsonNode languages;

        /// <param name="dataFile">JSON with "parameters" ({name: ParameterInfo fields and "value"}) and "languages" ({language: {name: text}})</param>
        public CpcoWebServer(string dataFile)
        {
            var data = JsonNode.Parse(File.ReadAllText(dataFile));
            parameters = data["parameters"].AsObject();
            languages = data["languages"];
        }

        public int Port { get; private set; }

        /// <summary>Address of the controller as host:port, e.g. 127.0.0.1:80 (the app calls the announced host alone: port 80)</summary>
        public string Address => $"127.0.0.1:{Port}";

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
            listener.Prefixes.Add($"http://{Address}/");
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
            string path = request.Url.AbsolutePath.Trim('/');
            JsonNode answer = null;
            try
            {
                lock (parameters)
                {
                    if (request.HttpMethod == "GET" && path == "api/parameters")
                    {
                        answer = new JsonObject(parameters.Select(p => Pair(p.Key, new JsonObject(p.Value.AsObject().Where(f => f.Key != "value").Select(f => Pair(f.Key, f.Value?.DeepClone()))))));
                    }
                    else if (request.HttpMethod == "GET" && path == "api/languages")
                    {
                        answer = languages.DeepClone();
                    }
                    else if (request.HttpMethod == "GET" && path == "api/values")
                    {
                        var names = (request.QueryString["names"] ?? string.Empty).Split(',').Distinct().Where(parameters.ContainsKey);
                        answer = new JsonObject(names.Select(n => Pair(n, parameters[n]["value"]?.DeepClone())));
                    }
                    else if (request.HttpMethod == "PUT" && path.StartsWith("api/values/") && parameters[Uri.UnescapeDataString(path.Substring(11))] is JsonObject parameter)
                    {
                        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        {
                            parameter["value"] = JsonNode.Parse(reader.ReadToEnd());
                        }

                        answer = new JsonObject();
                    }
                }
            }
            catch (Exception)
            {
                response.StatusCode = 400;
                response.Close();
                return;
            }

            if (answer == null)
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static KeyValuePair<string, JsonNode> Pair(string key, JsonNode value) => new KeyValuePair<string, JsonNode>(key, value);
    }
}
