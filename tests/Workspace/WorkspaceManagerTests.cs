/*
 * Covers the manager side of the commissioning workspace: hex and IEEE parsing, version-folder
 * parsing, and offline edits against a watched device value. The last test opens a three-parameter
 * clock workspace, reads a date from two watches, and generates a configuration with and without
 * stop-on-error. It then saves and reloads the workspace.
 */
using System;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using Xunit;

namespace ObvaVex.Tests.Workspace
{
    /// <summary>
    /// Shares a collection with WorkspacePackageTests, so xUnit does not run them in parallel while
    /// both change the static data directory and the IoC registration.
    /// </summary>
    [Collection("Workspace")]
    public class WorkspaceManagerTests
    {
        /// <summary>Designer with the conversions and the configuration generation at hand.</summary>
        private class ManagerWorkspace : SampleWorkspace
        {
            /// <summary>
            /// Fixed OEM and product ids, the same ones WorkspacePackageTests uses.
            /// </summary>
            public ManagerWorkspace() : base("OEM1", "PRD1") { }
            public static byte[] Hex(string text) => ConvertFromHex(text);
            public static float Ieee(string text) => BitConverter.ToSingle(GetIeeeBytes(text), 0);
            public bool Generate(Configuration cfg, bool stopOnError, out DiagnosticsContainer diagnostics) => this.GenerateAdvanced(cfg, out diagnostics, true, 2, stopOnError, true, null);
            /// <summary>
            /// WorkspaceName must be set before LoadWorkspaceFile, which loads the workspace by
            /// that name.
            /// </summary>
            public void Reload(string name) { this.WorkspaceName = name; this.LoadWorkspaceFile(); }
        }

        /// <summary>
        /// A DINT clock field limited to 0..235959, the range of an hhmmss value. Every parameter
        /// gets the single tag "Clock".
        /// </summary>
        private static ParameterData Data(string name, bool readOnly, params ParameterAttributes[] attributes) =>
            new ParameterData(name) { DataKind = DataKind.DINT, Min = "0", Max = "235959", ReadOnly = readOnly, Attributes = attributes, Tags = new[] { "Clock" } };

        private static ValueUnion Dint(int value)
        {
            var union = new ValueUnion();
            union.DINT = value;
            return union;
        }

        public WorkspaceManagerTests()
        {
            // Each test gets its own empty temporary data directory, so saved workspaces and
            // packages never leak between tests.
            CommissioningConstants.ApplicationDataDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            IoC.Instance.Register<IPlatformService, OfflinePlatform>(true);
        }

        [Theory]
        [InlineData("0x3F80", new byte[] { 0x3F, 0x80 })]
        [InlineData("A01", new byte[] { 0x0A, 0x01 })]
        public void ConvertFromHex_GivesTheBytesInTheOrderWritten(string text, byte[] bytes)
        {
            Assert.Equal(bytes, ManagerWorkspace.Hex(text));
        }

        [Fact]
        public void GetIeeeBytes_ReadsTheValueWrittenMostSignificantFirst()
        {
            // 3FC00000 read most-significant byte first is sign 0, exponent 127, mantissa 0.5,
            // which is 1.5.
            Assert.Equal(1.5f, ManagerWorkspace.Ieee("3FC00000"));
        }

        [Theory]
        [InlineData("OEM1-PRD1/v1.0", "OEM1", "PRD1", null)]
        [InlineData("00000000-0000-0000-0000-00000000000a-00000000-0000-0000-0000-00000000000b/M7_v1.0", "00000000-0000-0000-0000-00000000000a", "00000000-0000-0000-0000-00000000000b", "M7")]
        public void SetVersionFolder_FindsTheProductAndVersionOfTheFolder(string folder, string oem, string product, string machine)
        {
            var paths = new ObvaVex.Utils.WorkspacePathsProvider { AppFolder = "root" };
            paths.SetVersionFolder(folder);
            Assert.Equal((oem, product, "1.0", machine), (paths.OemId, paths.ProductId, paths.ProjectVersion, paths.MachineCode));
            // VersionFolder is AppFolder combined with the folder name as given.
            Assert.Equal(Path.Combine("root", folder), paths.VersionFolder);
        }

        [Fact]
        public void UpdateWatchValue_MarksTheOfflineValueAndKeepsTheDeviceOne()
        {
            // The MemoryWatch stands in for the device. Writing 5 to it makes 5 the device value.
            var parameter = new Parameter(Data("P", false)) { Watch = new MemoryWatch() };
            parameter.Watch.Write(Dint(5));
            foreach (int value in new[] { 7, 8 })
            {
                parameter.ValueUnion = Dint(value);
                parameter.UpdateWatchValue();
            }

            // After two offline edits (7, then 8), the parameter counts as modified. SavedValue
            // stays at the device's 5, while the watch's latest entry is the last edit, 8.
            Assert.True(parameter.IsModified);
            Assert.Equal(5, parameter.SavedValue?.DINT);
            Assert.Equal(8, parameter.Watch.Values.Last().Value?.DINT);
        }

        [Fact]
        public void TimeRules_GenerationDiagnosticsAndSavedWorkspace()
        {
            // the UI culture the app's LanguageService sets at start
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("en-US");
            var workspace = new ManagerWorkspace();
            Assert.True(workspace.Open(new WorkspaceData
            {
                Name = "Sample",
                Parameters = new[] { Data("Date", false, ParameterAttributes.RTC_DATE, ParameterAttributes.DateGet), Data("Hour", false, ParameterAttributes.RTC_HOUR), Data("Go", true, ParameterAttributes.RTC_COMMAND) },
                Profiles = new[] { new ProfileData("User") { Parameters = new[] { new ParameterData("Date"), new ParameterData("Hour"), new ParameterData("Go") } } }
            }));
            var profile = workspace.Workspace.Profiles[0];
            // Reading the time needs the clock parameters to have watches, so this is false until
            // they are attached.
            Assert.False(workspace.CanGetTime(profile));
            workspace.Workspace.Parameters.ForEach(p => p.Watch = new MemoryWatch());
            Assert.True(workspace.CanGetTime(profile));
            // Setting the time is refused for this profile, where Go is read-only.
            Assert.False(workspace.CanSetTime(profile));
            workspace.Workspace.GetParameter("Date").Watch.Write(Dint(20261218));
            workspace.Workspace.GetParameter("Hour").Watch.Write(Dint(93000));
            // Date is read as yyyymmdd and Hour as hhmmss, so 20261218 and 93000 give 18 December
            // 2026 at 09:30:00.
            Assert.Equal(new DateTime(2026, 12, 18, 9, 30, 0), workspace.GetDate(profile));
            // All three parameters share the "Clock" tag, which yields exactly one category.
            Assert.Equal("Clock", workspace.Workspace.Categories.Single().Name);

            workspace.ActiveProfile = profile;
            // Date's -1 is the only configured value below Min 0.
            var cfg = new Configuration(new ConfigurationData("Cfg") { Parameters = new[] { new ParameterData("Date") { Value = "-1" }, new ParameterData("Hour") { Value = "120000" }, new ParameterData("Go") { Value = "1" } } }, workspace.Workspace);
            Assert.False(workspace.Generate(cfg, true, out var diagnostics));
            Assert.Single(diagnostics.Issues);
            // With stop-on-error set, generation fails and Hour keeps its watched value 93000.
            Assert.Equal("93000", workspace.Workspace.GetParameter("Hour").Value);
            Assert.False(workspace.Generate(cfg, false, out diagnostics));
            // Without stop-on-error, generation still reports failure, but the valid Hour value
            // 120000 has been applied.
            Assert.Equal("120000", workspace.Workspace.GetParameter("Hour").Value);
            Assert.Single(diagnostics.Issues);

            workspace.Workspace.GetParameter("Go").Ignore = true;
            workspace.SerializeWorkspace("Saved");
            var reloaded = new ManagerWorkspace();
            reloaded.Reload("Saved");
            // Go was marked Ignore before saving, so the reloaded workspace keeps only Date and
            // Hour.
            Assert.Equal(new[] { "Date", "Hour" }, reloaded.Workspace.Parameters.Select(p => p.Name));
        }
    }
}
