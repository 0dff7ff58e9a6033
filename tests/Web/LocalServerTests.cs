/*
 * Starts LocalServersManager on a temporary folder holding one index.htm and fetches the page over
 * HTTP at the URL the web view uses, which comes from AtviseManager.GetWebContentUrl. It checks
 * the content type and body, a 404 for a file that does not exist, and that after StopListen the
 * server reports itself inactive and the same request throws.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ObvaVex.Commissioning.WebServices;
using ObvaVex.Commissioning.WebServices.Atvise.Services;
using Xunit;

namespace ObvaVex.Tests.Web
{
    /// <summary>The local server gives the web view the pages of the package's web UI, on the loopback address.</summary>
    [Collection("Workspace")]
    public class LocalServerTests
    {
        [Fact]
        public async Task StartPage_IsServedFromTheUIFolder_UntilTheServerStops()
        {
            // A new folder named by a Guid keeps this run's files apart from any other run.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(folder, "index.htm"), "<html>Dynamic UI</html>");
            // The manager is registered and then resolved from IoC, as the app obtains it.
            IoC.Instance.Register<LocalServersManager>(true);
            var server = IoC.Instance.Resolve<LocalServersManager>();
            // FilesRootPath must be set before StartListen so that requests are answered from this
            // folder.
            server.FilesRootPath = folder;
            string url = new AtviseManager().GetWebContentUrl();

            server.StartListen();
            // ConnectionClose stops the client from keeping a connection alive, so the request
            // after StopListen has to open a new one, and that must fail.
            using (var client = new HttpClient { DefaultRequestHeaders = { ConnectionClose = true } })
            {
                var page = await client.GetAsync(url);
                Assert.Equal("text/html", page.Content.Headers.ContentType.MediaType);
                Assert.Equal("<html>Dynamic UI</html>", await page.Content.ReadAsStringAsync());
                // Only the file name in the URL changes, so the 404 comes from the missing file
                // and not from a wrong path.
                Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(url.Replace("index.htm", "missing.htm"))).StatusCode);

                server.StopListen();
                Assert.False(server.IsActive);
                await Assert.ThrowsAnyAsync<Exception>(() => client.GetAsync(url));
            }
        }
    }
}
