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
        public static async Task<HttpResponseMessage> DownloadFile(string path)
        {
            HttpClient httpClient = new HttpClient();
            HttpMethod httpMethod = HttpMethod.Get;
            Uri requestUri = new Uri(path);
            HttpRequestMessage request = new HttpRequestMessage(httpMethod, requestUri);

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
