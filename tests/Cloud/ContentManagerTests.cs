using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ObvaVex.CloudServices;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Welsalia;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Contracts;
using ObvaVex.Tests.Nfc;
using ObvaVex.Tests.Workspace;
using ObvaVex.ContentManagerStandIn;
using ObvaVex.Utils;
using ObvaVex.ViewModels;
using Newtonsoft.Json;
using Xunit;

namespace ObvaVex.Tests.Cloud
{
    /// <summary>Content manager client (ContentManagerApi, WelsaliaAPI, WorkspacePackageProvider) against the loopback stand-in.</summary>
    [Collection("Workspace")]
    public class ContentManagerTests : IDisposable
    {
        /// <summary>
        /// Tenant, OEM and product appear in the users, packets and plants data that StartServer
        /// writes and in the client calls, so a change must be made in all of them together.
        /// </summary>
        private const string Tenant = "demo.tenant.example", Oem = "OEM1", Product = "PRD1";
        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own unique temp folder for the
        /// app data, the server data files and the uploads.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly WorkspacePathsProvider paths = new WorkspacePathsProvider();
        /// <summary>
        /// Null until StartServer runs; each further call replaces it.
        /// </summary>
        private ContentManagerServer server;

        public ContentManagerTests()
        {
            // The app data folder is set first so this test's caches and settings stay under its
            // temp folder. The registrations go into the shared IoC instance, which the Workspace
            // collection keeps from being touched by two tests at once.
            CommissioningConstants.ApplicationDataDir = Path.Combine(dir, "app");
            IoC.Instance.Register<IPlatformService, OnlinePlatform>(true);
            IoC.Instance.Register<IRegistryService, MemoryRegistry>(true);
            this.paths.AppFolder = CommissioningConstants.CloudCacheDir;
            // Matches the oem, proj and version of the packet in the server data.
            this.paths.SetProductPath(Oem, Product, "1.0", null);
        }

        public void Dispose() => server?.Dispose();

        /// <summary>Starts the stand-in on a free port serving the sample package as <paramref name="revision"/> and points the app's settings at it.</summary>
        private void StartServer(string revision = "r1")
        {
            // Stops a server left by an earlier call, so a second call with another revision swaps
            // the served data. The data file is named after the revision, so the r1 and r2 files
            // sit side by side.
            server?.Dispose();
            string data = Path.Combine(dir, revision + ".json");
            // The packet keeps packet_revision_id 7 in every revision and only revision_code
            // changes, which the update test relies on when it expects 7 back. Its folder is
            // Data/SamplePackage under the working directory.
            File.WriteAllText(data, new JsonObject
            {
                ["users"] = JsonNode.Parse($"[{{\"tenant\":\"{Tenant}\",\"user\":\"developer\",\"password\":\"secret\",\"profiles\":{{\"contentmanager\":[\"developer\"]}}}}]"),
                ["packets"] = new JsonArray(new JsonObject
                {
                    ["packet_revision_id"] = 7, ["oem"] = Oem, ["proj"] = Product, ["version"] = "1.0", ["machine"] = "",
                    ["revision_code"] = revision, ["description"] = "Sample package", ["folder"] = Path.GetFullPath(Path.Combine("Data", "SamplePackage")),
                }),
                ["plants"] = JsonNode.Parse($$$"""
                    [{"id":"Plant A","tenant":"{{{Tenant}}}","devices":[{"id":"Chiller 1","uuid":"00A1B2C3","oemId":"{{{Oem}}}","models":[{"id":"PRD1:1.0","isMain":true}],
                      "metrics":[{"id":"@Setpoint","type":"REAL","max":25,"descriptions":{"EN":"Setpoint"}}]}]}]
                    """),
                ["minAppVersion"] = "2.5.0.0",
            }.ToJsonString());
            // Uploads go under the temp folder, where the crash log and cloud cache tests look for
            // them. Start(0) takes a free port.
            server = new ContentManagerServer(data, Path.Combine(dir, "uploads"));
            server.Start(0);

            IoC.Instance.Resolve<IRegistryService>().TrySetValue(ContentManagerApi.BaseUrlKey, server.BaseUrl);
            Directory.CreateDirectory(CommissioningConstants.ApplicationDataDir);
            File.WriteAllText(WorkspacePathsProvider.ApplicationSettingsPath, $"[WELSALIA]\r\nBaseURL={server.BaseUrl}\r\n[TERA]\r\nBaseURL={server.BaseUrl}\r\n");
        }

        private async Task<string> Login(string password)
        {
            using (var response = await WelsaliaAPI.PostWelsaliaToken(Tenant, "developer", password))
            {
                // Gives null on any status other than OK, such as a wrong password. A failed
                // connection still throws, which the stopped-server test expects.
                return response.StatusCode == HttpStatusCode.OK ? JsonConvert.DeserializeObject<TokenResponse>(await response.Content.ReadAsStringAsync()).Token : null;
            }
        }

        [Fact]
        public async Task Login_RightPasswordGivesTokenAndProfiles_WrongPasswordIsRefused()
        {
            StartServer();
            Assert.Null(await Login("wrong"));
            string token = await Login("secret");
            Assert.NotNull(token);

            // The profiles come from the users data, where contentmanager lists developer.
            using (var response = await WelsaliaAPI.GetUser(token, Tenant, "developer"))
            {
                var user = JsonConvert.DeserializeObject<UserResponse>(await response.Content.ReadAsStringAsync());
                Assert.Contains("developer", user.Profiles["contentmanager"]);
            }
            // A token the server never issued is refused. A TERA token is only given to a user
            // that is in the data, so intruder is refused.
            using (var response = await WelsaliaAPI.GetUser("forged", Tenant, "developer"))
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            using (var response = await WelsaliaAPI.PostTeraToken(Tenant, "developer", "secret"))
                Assert.NotNull(JsonConvert.DeserializeObject<TokenResponse>(await response.Content.ReadAsStringAsync()).Token);
            using (var response = await WelsaliaAPI.PostTeraToken(Tenant, "intruder", "secret"))
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        /// <summary>
        /// Reads the resources list of a CustomResponse and requires exactly one entry. LINQ Single
        /// throws on none or on several, so the test also fails if the data gains entries.
        /// </summary>
        private static async Task<T> Single<T>(Task<HttpResponseMessage> call)
        {
            using (var response = await call)
                return JsonConvert.DeserializeObject<CustomResponse<T>>(await response.Content.ReadAsStringAsync()).Resources.Single();
        }

        [Fact]
        public async Task RemotePlants_PlantDeviceModelAndMetricsAreListed_AndADeviceIsRenamed()
        {
            StartServer();
            string token = await Login("secret");
            // Each value traces back to the plants data: Plant A holds Chiller 1 of OEM1, whose
            // single model PRD1:1.0 is main and whose metric @Setpoint is REAL with max 25.
            Assert.Equal("Plant A", (await Single<Plant>(WelsaliaAPI.GetTeraPlants(token, Tenant))).ID);
            Assert.Equal(Oem, (await Single<ObvaVex.ViewModels.Device>(WelsaliaAPI.GetDevices(token, Tenant, "Plant A"))).OemId);
            Assert.True((await Single<Model>(WelsaliaAPI.GetModels(token, Tenant, "Plant A", "Chiller 1"))).IsMain);
            var metric = await Single<Metric>(WelsaliaAPI.GetMetrics(token, Tenant, "Plant A", "Chiller 1"));
            Assert.Equal((DType.REAL, 25.0, "Setpoint"), (metric.Type, metric.Max.Value, metric.Descriptions["EN"]));
            using (var response = await WelsaliaAPI.GetTeraPlants("forged", Tenant))
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);

            // 0xA1B2C3 is the device's uuid 00A1B2C3 taken as a number. The call carries no token,
            // and the new name then shows in the device list.
            using (var response = await WelsaliaAPI.PatchDevice(0xA1B2C3, "Chiller North"))
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            using (var response = await WelsaliaAPI.GetDevices(token, Tenant, "Plant A"))
                Assert.Equal("Chiller North", (string)JsonNode.Parse(await response.Content.ReadAsStringAsync())["resources"][0]["name"]);
        }

        [Fact]
        public async Task Package_IsListedDownloadedAndExtracted_ThenAnUpdateIsDetected()
        {
            StartServer("r1");
            string token = await Login("secret");
            // EnsureWorkspacePackage gives null on success and an error otherwise. After it, the
            // current revision and one extracted profile file are checked.
            Assert.Null(WorkspacePackageProvider.EnsureWorkspacePackage(this.paths, null, false, "desktop", "applica", new[] { "profiles" }, new[] { "en" }, null, Tenant, token));
            Assert.Equal("r1", WorkspacePackageProvider.GetCurrentRevision(this.paths).PackageRevision);
            Assert.True(File.Exists(Path.Combine(this.paths.VersionFolder, "profiles", "Installer.stprofile")));
            Assert.False(WorkspacePackageProvider.UpdateAvailable(this.paths, out int _, null, Tenant, token));

            // A new server serves the same package as r2, and the login is repeated against it
            // before the update check.
            StartServer("r2");
            token = await Login("secret");
            Assert.True(WorkspacePackageProvider.UpdateAvailable(this.paths, out int revisionId, null, Tenant, token));
            Assert.Equal(7, revisionId);
        }

        [Fact]
        public async Task MinimumVersionFeed_IsRead()
        {
            StartServer();
            // The feed body is the minAppVersion value from the server data.
            using (var response = await ContentManagerApi.ExtraDownload("feed/Applica-Android.txt", Tenant))
                Assert.Equal("2.5.0.0", await response.Content.ReadAsStringAsync());
        }

        /// <summary>Dialogs whose stream picker gives <see cref="ScriptedDialogs.File"/>.</summary>
        public class PickedZip : ObvaVex.Tests.Workspace.MobileWorkspaceTests.Dialogs, IMobileDialogService
        {
            /// <summary>
            /// Opens the static File path for reading and reports that path as the chosen name.
            /// SaveFile throws, so reaching a save prompt fails the test.
            /// </summary>
            public Stream BrowseFile(string title, string defaultFileName, string defaultExtension, out string fileName) => System.IO.File.OpenRead(fileName = File);
            public Task<bool> SaveFile(params string[] path) => throw new NotSupportedException();
        }

        [Fact]
        public void CloudCacheImport_OfADamagedZip_FromTheCloudOrTheUserStorage_KeepsTheCacheAndFails()
        {
            StartServer();
            IoC.Instance.Register<ILoadingService, ImmediateLoading>(true);
            IoC.Instance.Register<IDialogService, PickedZip>(true);
            // The personal upload folder below is named from the same tenant and user that are put
            // into the registry here. That is where PickedZip.File goes, so the cloud import and
            // the user storage import both meet the same damaged file.
            IoC.Instance.Resolve<IRegistryService>().TrySetValue("ContentTenant", Tenant);
            IoC.Instance.Resolve<IRegistryService>().TrySetValue("ContentUser", "developer");
            // package.zip stands for the current cache, and it must still exist after each failed
            // import.
            string package = Path.Combine(CommissioningConstants.CloudCacheDir, "package.zip");
            File.WriteAllText(package, "a package");
            PickedZip.File = Path.Combine(dir, "uploads", "personal", Tenant + "-developer", "CloudCache.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(PickedZip.File));
            File.WriteAllText(PickedZip.File, "not a zip");
            // Shown lives in the shared base dialogs class, so it is cleared before counting. Each
            // import is awaited by waiting up to ten seconds for one more shown message.
            PickedZip.Shown.Clear();
            var page = new SyncPacketsViewModel();

            // Import › Cloud, then Import › User storage
            page.Settings[4].OnClick(page.Settings[4]);
            Assert.True(SpinWait.SpinUntil(() => PickedZip.Shown.Count == 1, 10000));
            Assert.True(File.Exists(package));
            page.Settings[5].OnClick(page.Settings[5]);
            Assert.True(SpinWait.SpinUntil(() => PickedZip.Shown.Count == 2, 10000));
            Assert.True(File.Exists(package));
            // Neither import may end with the download success message.
            Assert.DoesNotContain(ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.DownloadFileSucceded, PickedZip.Shown);
        }

        [Fact]
        public async Task CrashLog_IsUploaded()
        {
            StartServer();
            string log = Path.Combine(dir, "crash.txt");
            File.WriteAllText(log, "NullReferenceException at Main");
            // The progress callback keeps the last total reported, which must equal the file
            // length.
            long reported = 0;
            using (var response = await ContentManagerApi.ExtraUpload(log, "crash-logs/phone1/crash.txt", Tenant, (sent, total) => reported = total))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.False(string.IsNullOrWhiteSpace(JsonConvert.DeserializeObject<ExtraUploadResponse>(await response.Content.ReadAsStringAsync()).Success));
            }
            Assert.Equal(new FileInfo(log).Length, reported);
            // The remote path lands below the server's uploads folder with the same subfolders.
            Assert.Equal("NullReferenceException at Main", File.ReadAllText(Path.Combine(dir, "uploads", "crash-logs", "phone1", "crash.txt")));
        }

        [Fact]
        public async Task ServerNotRunning_LoginFailsAndPackageDownloadGivesAnError()
        {
            StartServer();
            // Stopping the server right after it starts leaves the settings pointing at a port
            // nobody listens on.
            server.Dispose();
            await Assert.ThrowsAnyAsync<Exception>(() => Login("secret"));
            // A failed download gives an error and creates no version folder.
            Assert.NotNull(WorkspacePackageProvider.EnsureWorkspacePackage(this.paths, null, false, "desktop", "applica", new[] { "profiles" }, new[] { "en" }, null, Tenant, "token"));
            Assert.False(Directory.Exists(this.paths.VersionFolder));
        }
    }

    /// <summary>Platform with network.</summary>
    public class OnlinePlatform : ObvaVex.Tests.Workspace.OfflinePlatform
    {
        public override bool IsConnected(int timeout = 5000) => true;
    }

    /// <summary>Registry kept in memory.</summary>
    public class MemoryRegistry : BaseRegistryService
    {
        /// <summary>
        /// Serialize replaces the held data and Deserialize returns that same object, so values
        /// last as long as this instance and never reach the disk.
        /// </summary>
        private RegistryData data = new RegistryData();
        protected override RegistryData Deserialize() => data;
        protected override void Serialize(RegistryData data) => this.data = data;
    }
}
