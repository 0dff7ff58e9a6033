/*
 * Runs CpcoWebManager and CpcoWebWatch against an in-process server configured from cpcoweb.json.
 * The tests cover parameter and language discovery, a monitoring loop that fills the watches, and
 * a write that becomes visible through polling and is then read by a fresh manager. They also
 * cover a workspace loaded from the same address and the results when nothing answers. xUnit makes
 * a new class instance per test, so each test has its own server, disposed afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.CpcoWeb;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.CpcoWebStandIn;
using ObvaVex.Targeting;
using Xunit;

namespace ObvaVex.Tests.Http
{
    /// <summary>
    /// CpcoWebManager/CpcoWebWatch (c.pCO web API, InterfaceType 11) against the c.pCO stand-in started in-process.
    /// </summary>
    [Collection("Workspace")]
    public class CpcoWebTests : IDisposable
    {
        /// <summary>
        /// The server is built from the configuration copied next to the test assembly; each test
        /// decides when to start it.
        /// </summary>
        private readonly CpcoWebServer server = new CpcoWebServer(Path.Combine(AppContext.BaseDirectory, "cpcoweb.json"));

        public void Dispose() => server.Dispose();

        [Fact]
        public async Task CpcoWebManager_ReadsParametersAndTexts_PollsValues_AndWritesOneBack()
        {
            // Port 0 lets the server take a free port; server.Address then carries the one chosen.
            server.Start(0);
            var manager = new CpcoWebManager(server.Address);

            Assert.True(manager.GetAllParameters(out ParameterInfo[] parameters));
            Assert.Equal(5, parameters.Length);
            ParameterInfo setPoint = parameters.Single(p => p.Name == "SetPoint");
            Assert.Equal(("P1", 1, DataKind.REAL, "30"), (setPoint.Address, setPoint.Index, setPoint.DataKind, setPoint.Max));
            Assert.StartsWith("A", parameters.Single(p => p.Name == "HighTempAlarm").Address);
            Assert.True(manager.GetAllLanguages(out LanguageData[] languages));
            Assert.Equal("Set point", languages.Single(l => l.Name == "EN").Values.Single(v => v.Name == "SetPoint").Text);

            // One watch per discovered parameter, keyed by parameter name so the assertions can
            // pick them out.
            var watches = parameters.ToDictionary(p => p.Name, p => new CpcoWebWatch(manager, p));
            var first = new ManualResetEventSlim();
            // The handler is attached before StartMonitoring, so the first completed poll cannot
            // be missed.
            manager.FirstMonitoringCompleted += (s, e) => first.Set();
            // MonitoringEnabled is static on BaseHttpManager and shared with other tests in the
            // collection. The finally block turns it back off.
            BaseHttpManager.MonitoringEnabled = true;
            manager.StartMonitoring();
            try
            {
                Assert.True(first.Wait(10000));
                Assert.True(watches["SetPoint"].Read(out ValueUnion value));
                Assert.Equal(21.5f, value.REAL);
                Assert.True(watches["UnitOn"].Read(out ValueUnion on) && on.BOOL);

                // The workspace writes through Parameter.Watch, a Watch
                Assert.True(((Watch)watches["SetPoint"]).Write(new ValueUnion { REAL = 23.5f }));
                // The written value is not read back at once. The loop checks the watch every 50
                // ms for up to 10 s until 23.5 comes back from a poll.
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (DateTime.UtcNow < deadline && !(watches["SetPoint"].Read(out value) && value.REAL == 23.5f))
                {
                    await Task.Delay(50);
                }

                Assert.Equal(23.5f, value.REAL);
            }
            finally
            {
                manager.StopMonitoring();
                BaseHttpManager.MonitoringEnabled = false;
            }

            // The stand-in kept the value: a new manager reads it
            var section = new HttpSection("SetPoint");
            // A separate manager reads the section straight from the server. Getting 23.5 shows
            // the write reached the server, not only the first manager's watches.
            Assert.True((await new CpcoWebManager(server.Address).ReadSection(section)).success);
            // The section value is converted to double; 23.5 is exact in both float and double, so
            // equality holds.
            Assert.Equal(23.5, Convert.ToDouble(section.Value));
        }

        [Fact]
        public void Workspace_OfAControllerAnnouncingNoOvOemId_LoadsItsParameters()
        {
            server.Start(0);
            var workspace = ObvaVex.Tests.Workspace.MobileWorkspaceTests.StartApp<ObvaVex.Commissioning.Mobile.Services.MobileSettingsService>(Directory.CreateTempSubdirectory().FullName);

            workspace.LoadWorkspaceCpcoWeb("3f2b6c1e-8a4d-4f0e-9b7a-2d5c8e1f4a60", "7c9e2a41-5b3f-4d8e-a6c2-0f1b9d3e5a72", "1.0.0", "CPCO1", new[] { "SetPoint" }, server.Address,
                new[] { "OemId=3f2b6c1e-8a4d-4f0e-9b7a-2d5c8e1f4a60", "MachineCode=CPCO1", "HWCode=CPCO" });

            // Loading runs in the background, so the test waits up to 10 s for SetPoint to appear
            // in the workspace.
            Assert.True(SpinWait.SpinUntil(() => workspace.Workspace?.GetParameter("SetPoint") != null, 10000));
            // Close is awaited synchronously so the workspace is shut before the next test in the
            // collection.
            workspace.Close(false).Wait();
        }

        [Fact]
        public async Task CpcoWebManager_ControllerNotAnswering_FailsWithEmptyResults()
        {
            server.Start(0);
            // The server is disposed right after starting, so its address is known but nothing
            // answers there.
            server.Dispose();
            var manager = new CpcoWebManager(server.Address);

            Assert.False(manager.GetAllParameters(out ParameterInfo[] parameters));
            // On failure the out arrays come back empty rather than null.
            Assert.Empty(parameters);
            Assert.False(manager.GetAllLanguages(out LanguageData[] languages));
            Assert.Empty(languages);
            // The section read reports failure through its success flag instead of throwing.
            Assert.False((await manager.ReadSections(new[] { new HttpSection("SetPoint") })).success);
        }
    }
}
