using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ObvaVex.Components.Services;
using Newtonsoft.Json;

namespace ObvaVex.CloudServices
{
    /// <summary>
    /// Client of the content manager cloud, whose address is the setting <see cref="BaseUrlKey"/>:
    /// GET packets?oem&amp;proj&amp;version&amp;machine&amp;env lists the packets of a product version,
    /// POST packets/{revision}/prepare and packets/{revision}/files (body: categories, tags, apptype) prepare a download and list its files,
    /// GET downloads/{id} downloads the prepared package. Tenant and token go in the "X-Tenant" and "Authorization: Bearer" headers.
    /// Extra files (crash logs, device system errors, the content cache, the minimum-version feed) need only the tenant:
    /// POST extra?path={path} uploads the request body to that path (answer: {"Success": path}), GET extra?path={path} downloads it.
    /// </summary>
    public static class ContentManagerApi
    {
        /// <summary>
        /// Registry key of the address of the content manager
        /// </summary>
        public const string BaseUrlKey = "ContentManagerUrl";

        private static readonly HttpClient client = new HttpClient();

        public static Task<HttpResponseMessage> ListPackets(string oemId, string productId, string projectVersion, string machineCode, string environment, string tenant, string token)
        {
            string query = $"packets?oem={Uri.EscapeDataString(oemId ?? string.Empty)}&proj={Uri.EscapeDataString(productId ?? string.Empty)}&version={Uri.EscapeDataString(projectVersion ?? string.Empty)}&machine={Uri.EscapeDataString(machineCode ?? string.Empty)}&env={Uri.EscapeDataString(environment)}";
            return Send(HttpMethod.Get, query, null, tenant, token);
        }

        public static Task<HttpResponseMessage> PreparePacket(int packetRevisionId, IEnumerable<string> categories, IEnumerable<string> tags, string tenant, string token, string appType)
        {
            return Send(HttpMethod.Post, $"packets/{packetRevisionId}/prepare", new { categories, tags, apptype = appType }, tenant, token);
        }

        public static Task<HttpResponseMessage> GetPacketFileInfo(int packetRevisionId, IEnumerable<string> categories, IEnumerable<string> tags, string tenant, string token, string appType)
        {
            return Send(HttpMethod.Post, $"packets/{packetRevisionId}/files", new { categories, tags, apptype = appType }, tenant, token);
        }

        public static Task<HttpResponseMessage> DownloadPacket(string packetDownloadId, string tenant, string token)
        {
            return Send(HttpMethod.Get, "downloads/" + Uri.EscapeDataString(packetDownloadId), null, tenant, token);
        }

        /// <summary>
        /// Uploads a file to a path of the extra storage of the tenant
        /// </summary>
        /// <param name="filePath">Local file to upload</param>
        /// <param name="destinationPath">Path of the file in the extra storage</param>
        /// <param name="tenant">Tenant owning the storage</param>
        /// <param name="progress">Receives the bytes sent and the total bytes, if given</param>
        public static async Task<HttpResponseMessage> ExtraUpload(string filePath, string destinationPath, string tenant, Action<long, long> progress = null)
        {
            using (var file = File.OpenRead(filePath))
            {
                return await Send(HttpMethod.Post, "extra?path=" + Uri.EscapeDataString(destinationPath), new ProgressContent(file, progress), tenant, null);
            }
        }

        /// <summary>
        /// Downloads a file from a path of the extra storage of the tenant
        /// </summary>
        /// <param name="sourcePath">Path of the file in the extra storage</param>
        /// <param name="tenant">Tenant owning the storage</param>
        public static Task<HttpResponseMessage> ExtraDownload(string sourcePath, string tenant)
        {
            return Send(HttpMethod.Get, "extra?path=" + Uri.EscapeDataString(sourcePath), null, tenant, null);
        }

        private static Task<HttpResponseMessage> Send(HttpMethod method, string path, object body, string tenant, string token)
        {
            IoC.Instance.Resolve<IRegistryService>().TryGetValue(BaseUrlKey, out string baseUrl);
            var request = new HttpRequestMessage(method, new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), path));
            if (body is HttpContent content)
            {
                request.Content = content;
            }
            else if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            if (tenant != null)
            {
                request.Headers.Add("X-Tenant", tenant);
            }

            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            return client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
        }

        /// <summary>
        /// Content of an upload: the stream, copied in blocks, reporting the bytes sent
        /// </summary>
        private class ProgressContent : HttpContent
        {
            private readonly Stream source;
            private readonly Action<long, long> progress;

            public ProgressContent(Stream source, Action<long, long> progress)
            {
                this.source = source;
                this.progress = progress;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                var buffer = new byte[81920];
                long sent = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, read);
                    sent += read;
                    progress?.Invoke(sent, source.Length);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                length = source.Length;
                return true;
            }
        }
    }
}
