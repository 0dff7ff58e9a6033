using System;
using System.Collections.Generic;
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

        private static Task<HttpResponseMessage> Send(HttpMethod method, string path, object body, string tenant, string token)
        {
            IoC.Instance.Resolve<IRegistryService>().TryGetValue(BaseUrlKey, out string baseUrl);
            var request = new HttpRequestMessage(method, new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), path));
            if (body != null)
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
    }
}
