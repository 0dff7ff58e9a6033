/*
 * Downloads a URL with a GET request and buffers the whole body. Any failure to send is returned
 * as a Conflict response instead of an exception.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Utils
{

    public static class UtilityApi
    {
        private static readonly HttpClient SharedHttpClient = new HttpClient();

        public static async Task<HttpResponseMessage> DownloadFile(string path)
        {
            HttpClient httpClient = SharedHttpClient;
            HttpMethod httpMethod = HttpMethod.Get;
            Uri requestUri = new Uri(path);
            using (HttpRequestMessage request = new HttpRequestMessage(httpMethod, requestUri))

            try
            {
                return await httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead);
            }
            catch
            {
                return new HttpResponseMessage(HttpStatusCode.Conflict);
            }
        }
    }
}
