using System;
using System.Diagnostics;
using System.IO;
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
        private string Run(params string[] commands)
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
                app.StandardInput.WriteLine("quit");
                string output = app.StandardOutput.ReadToEnd();
                Assert.True(app.WaitForExit(30000));
                return output;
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
    }
}
