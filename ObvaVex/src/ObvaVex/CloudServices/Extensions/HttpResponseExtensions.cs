using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using ObvaVex.Components.Services;

namespace ObvaVex.CloudServices.Extensions
{
    /// <summary>
    /// Extension methods of HTTP responses
    /// </summary>
    public static class HttpResponseExtensions
    {
        /// <summary>
        /// Copies the content of the response to the stream, reporting the bytes received to the operation
        /// </summary>
        public static async Task DownloadAsync(this HttpResponseMessage response, Stream destination, LoadingOperation operation)
        {
            long total = response.Content.Headers.ContentLength ?? 0;
            using var source = await response.Content.ReadAsStreamAsync();
            var buffer = new byte[81920];
            long received = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await destination.WriteAsync(buffer, 0, read);
                received += read;
                operation?.UpdateProgress(received, total);
            }
        }
    }
}
