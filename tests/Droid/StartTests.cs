using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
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

        /// <summary>Starts the app, types the commands and gives what the phone printed.</summary>
        private string Run(params string[] commands) => Run(() => true, commands);

        /// <summary>Starts the app, types the commands, waits until <paramref name="done"/> (10 s at most), quits and gives what the phone printed.</summary>
        private string Run(Func<bool> done, params string[] commands)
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
            using (Process app = Process.Start(start))
            {
                app.StandardInput.WriteLine(string.Join(Environment.NewLine, commands));
                var output = app.StandardOutput.ReadToEndAsync();
                SpinWait.SpinUntil(done, 10000);
                app.StandardInput.WriteLine("quit");
                Assert.True(app.WaitForExit(30000));
                return output.Result;
            }
        }

        [Fact]
        public void FirstStart_ShowsTheDisclaimer_WhoseAcceptanceOpensTheConnectionPage_AndIsRemembered()
        {
            string first = Run("tap CheckBox", "tap OK");
            Assert.StartsWith("== DisclaimerView", first);
            Assert.Contains("Button [OK] (disabled)", first);
            Assert.Contains("== ConnectionView", first.Substring(first.IndexOf("CheckBox [x]")));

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
    }
}
