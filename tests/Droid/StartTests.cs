using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.ContentManagerStandIn;
using Xunit;

namespace ObvaVex.Tests.Droid
{
    /// <summary>
    /// The app's start command on the Android stand-in, in a process of its own: the landing page the stored EULA
    /// version calls for, typed commands and the pages printed as text
    /// </summary>
    public class StartTests
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly StringBuilder printed = new StringBuilder();
        private Process app;

        /// <summary>What the phone printed so far.</summary>
        private string Printed
        {
            get { lock (printed) return printed.ToString(); }
        }

        /// <summary>Starts the app, types the commands and gives what the phone printed.</summary>
        private string Run(params string[] commands) => Run(() => true, commands);

        /// <summary>Starts the app, types the commands, waits until <paramref name="done"/> (10 s at most), quits and gives what the phone printed.</summary>
        private string Run(Func<bool> done, params string[] commands)
        {
            Start(commands);
            return Quit(done);
        }

        /// <summary>Starts the app and types the commands.</summary>
        private void Start(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", typeof(Applica.Droid.MainActivity).Assembly.Location)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = folder,
            };
            start.Environment["OBVAVEX_SETTINGS_FILE"] = Path.Combine(folder, "Settings.json");
            start.Environment["OBVAVEX_FILES_DIR"] = folder;
            start.Environment["HOME"] = folder;
            app = Process.Start(start);
            app.OutputDataReceived += (sender, e) => { lock (printed) printed.AppendLine(e.Data); };
            app.BeginOutputReadLine();
            Type(commands);
        }

        private void Type(params string[] commands) => app.StandardInput.WriteLine(string.Join(Environment.NewLine, commands));

        /// <summary>Waits until <paramref name="done"/> (30 s at most), quits and gives what the phone printed.</summary>
        private string Quit(Func<bool> done)
        {
            SpinWait.SpinUntil(done, 30000);
            Type("quit");
            Assert.True(app.WaitForExit(30000));
            app.WaitForExit();
            app.Dispose();
            return Printed;
        }

        private static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        [Fact]
        public void FirstStart_ShowsTheDisclaimer_WhoseAcceptanceOpensTheConnectionPage_AndIsRemembered()
        {
            string first = Run("tap CheckBox", "tap OK");
            Assert.StartsWith("== DisclaimerView", first);
            Assert.Contains("Button [OK] (disabled)", first);
            Assert.Contains("== ConnectionView", first.Substring(first.IndexOf("CheckBox [x]")));

            printed.Clear();
            Assert.StartsWith("== ConnectionView", Run());
        }

        [Fact]
        public void ConnectionPage_AppearsAndInitializes_UploadingTheQueuedCrashLogToTheContentManager()
        {
            using var server = new ContentManagerServer(Path.Combine(AppContext.BaseDirectory, "contentmanager.json"), Path.Combine(folder, "uploads"));
            server.Start(0);
            File.WriteAllText(Path.Combine(folder, "Settings.json"), $"{{\"SettingsServiceValuesKey\":{{\"Values\":{{\"EulaVersion\":\"1\",\"ContentManagerUrl\":\"{server.BaseUrl}\"}}}}}}");
            string queued = Path.Combine(folder, "Documents", "CrashLogsQueue", "app", "crash.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(queued));
            File.WriteAllText(queued, "stack trace");

            string uploaded = Path.Combine(folder, "uploads", "crash-logs", "app", "crash.txt");
            Assert.StartsWith("== ConnectionView", Run(() => File.Exists(uploaded) && !File.Exists(queued)));
            Assert.Equal("stack trace", File.ReadAllText(uploaded));
            Assert.False(File.Exists(queued));
        }

        [Fact]
        public void Start_RegistersTheReceivers_WhichTheNetworkAndNfcStatesReach()
        {
            string shown = Run(() => Printed.Contains("nfc reader mode on"), "online off", "online on", "nfc disable", "nfc enable");

            Assert.Contains("network lost, told NetworkStateReceiver", shown);
            Assert.Contains("network available, told NetworkStateReceiver", shown);
            // the NFC manager, told by the receiver, turns the reader mode off and on again
            Assert.Contains("broadcast android.nfc.action.ADAPTER_STATE_CHANGED, told NFCStateReceiver" + Environment.NewLine + "nfc reader mode off", shown);
            Assert.Contains("nfc reader mode on", shown.Substring(shown.IndexOf("nfc reader mode off")));
        }

        [Fact]
        public async Task Start_SchedulesTheJobs_WhichUploadTheQueuedFilesAndNotifyANewerPackage_WhoseNotificationOpensThePacketsManagerListingIt()
        {
            using var server = new ContentManagerServer(Path.Combine(AppContext.BaseDirectory, "contentmanager.json"), Path.Combine(folder, "uploads"));
            server.Start(0);
            string token;
            using (var client = new HttpClient())
            using (var answer = await client.PostAsync(server.BaseUrl + "token", new StringContent("{\"tenant\":\"demo.tenant.example\",\"username\":\"installer\",\"password\":\"installer-pass\"}")))
            {
                token = (string)JsonNode.Parse(await answer.Content.ReadAsStringAsync())["token"];
            }
            // signed in, the disclaimer accepted (a second start)
            File.WriteAllText(Path.Combine(folder, "Settings.json"), $"{{\"SettingsServiceValuesKey\":{{\"Values\":{{\"EulaVersion\":\"1\",\"ContentManagerUrl\":\"{server.BaseUrl}\",\"ContentToken\":\"{token}\"}}}}}}");
            // queued: a crash log and a device system error; downloaded: the stand-in's packet at revision r0, older than its r1
            Write(Path.Combine(folder, "Documents", "CrashLogsQueue", "app", "crash.txt"), "stack trace");
            Write(Path.Combine(folder, "Documents", "DeviceSystemErrors", "error.xml"), "<error />");
            Write(Path.Combine(folder, "CloudCache", "6f1c2a9e-3b7d-4c1e-9a55-0d2e4b8f7a10-5b1e3c2a-0d4f-4a8e-9c1b-2f6d7e8a9b10", "MC-0001_v1.0", "manifest.xml"),
                File.ReadAllText(Path.Combine("Data", "package.xml")).Replace(">r1<", ">r0<").Replace("</ProjectVersion>", "</ProjectVersion><MachineCode>MC-0001</MachineCode>"));

            Start();
            string uploads = Path.Combine(folder, "uploads");
            Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(uploads, "crash-logs", "app", "crash.txt")) && File.Exists(Path.Combine(uploads, "device-system-errors", "error.xml"))
                && Printed.Contains("notification 2001: "), 30000), Printed);
            Type("notification 2001");
            Assert.True(SpinWait.SpinUntil(() => Printed.Contains("- MC-0001 [⋮]"), 30000), Printed);
            Type("row MC-0001 ⋮");
            string shown = Quit(() => Printed.Contains("menu: "));

            Assert.Contains("new intent: ShowPageAction rootpage=PacketsManagerViewModel", shown);
            // the progress popup closing in between prints the page below it again first
            Assert.Contains("== PacketsManagerView", shown.Substring(shown.IndexOf("new intent: ShowPageAction")));
            Assert.Contains("menu: Update | Delete", shown);
        }
    }
}
