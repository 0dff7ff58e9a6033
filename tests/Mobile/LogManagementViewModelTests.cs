using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using AndroidHost;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.Droid.Services;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.DeviceStandIn;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.DataLogs;
using ObvaVex.Targeting.Services;
using ObvaVex.Tests.Nfc;
using ObvaVex.Tests.Workspace;
using ObvaVex.Utils;
using Xunit;
using static ObvaVex.Communication.CommMasterTypes;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>
    /// The data page of a device on Wi-Fi (the device stand-in holding a periodic log "Trend" of Setpoint and an event log
    /// "Events" of Setpoint and Enable, a sample of each yesterday at 19:00, 20:00 and 21:00 UTC), with the presets of its package.
    /// </summary>
    [Collection("Workspace")]
    public sealed class LogManagementViewModelTests : IDisposable
    {
        /// <summary>
        /// This is midnight UTC of the previous day, so the sample hours 19, 20 and 21 added to it
        /// are always in the past.
        /// </summary>
        private static readonly DateTime Yesterday = DateTime.UtcNow.Date.AddDays(-1);
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly DeviceServer device;
        private readonly MobileWorkspace workspace;
        /// <summary>
        /// The page is created before the workspace opens, but InitializeData only runs once the
        /// workspace has finished loading.
        /// </summary>
        private readonly LogManagementViewModel page = new LogManagementViewModel();

        public LogManagementViewModelTests()
        {
            JsonNode info = JsonNode.Parse(File.ReadAllText(Path.Combine("Data", "Commissioning.stc")));
            // Setpoint and Enable are device parameters. Inside a log sample, Setpoint is at
            // offset 0 and Enable at offset 4, which matches the 4-byte float and the following
            // byte that LogMemory writes for each sample.
            info["Layouts"] = JsonNode.Parse("[{\"Type\":\"Parameters\",\"Name\":\"Parameters\",\"Parameters\":[{\"Name\":\"Setpoint\",\"Offset\":400},{\"Name\":\"Enable\",\"Offset\":404}]}," +
                "{\"Type\":\"Log\",\"Id\":1,\"Name\":\"Trend\",\"Parameters\":[{\"Name\":\"Setpoint\",\"Offset\":0}]},{\"Type\":\"Log\",\"Id\":2,\"Name\":\"Events\",\"Parameters\":[{\"Name\":\"Setpoint\",\"Offset\":0},{\"Name\":\"Enable\",\"Offset\":4}]}]");
            JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "device.json")));
            data["files"]["1000"] = Convert.ToBase64String(LogMemory(new[] { 19, 20, 21 }.Select(hour => (uint)DateAndTime.ToSeconds(Yesterday.AddHours(hour))).ToArray()));
            // the sample package holds the presets of the data page: two live ones, a custom graph one and an event one
            workspace = MobileWorkspaceTests.Open(folder, info, data, Path.Combine("Data", "SamplePackage"), out device);
            CommissioningConstants.ApplicationDir = folder;
            // The live trend test depends on live support being on.
            ApplicationConstants.LiveSupport = true;
            // The export screen answers every export request at once, so export commands run
            // without a real dialog.
            IoC.Instance.Register<IPopupService, ExportScreen>(true);
            // Registering LogsDatabase makes the downloads of these tests land in the sqlite cache
            // that the assertions read.
            IoC.Instance.Register<ILogsDbService, LogsDatabase>(true);

            // The handler is attached before connecting, so a load that completes quickly still
            // sets the event.
            var loaded = new ManualResetEventSlim();
            workspace.LoadCompleted += (sender, e) => loaded.Set();
            // as the Wi-Fi page joins a standard device: its report slave id read, then the target connected
            var channel = new CommChannelTcp { TcpConfig = new TcpCfg { HostName = "127.0.0.1", HostPort = device.TcpPort } };
            // The legacy connect and the report slave id read come before the target connect, in
            // the order the Wi-Fi page uses.
            Assert.Equal(Err.OK, workspace.LegacyManager.Connect(channel));
            workspace.GetReportSlaveID(channel, 1);
            RuntimeTarget target = workspace.TargetsManager.GetOrAddTarget("wifi", true);
            target.CommunicationType = CommTypes.cmtTCP;
            // An empty string is passed as the second argument of Connect.
            Assert.True(target.Connect(channel, string.Empty));
            // Waits up to ten seconds for the workspace load; InitializeData needs the loaded
            // device and its presets.
            Assert.True(loaded.Wait(10000));
            page.InitializeData();
        }

        public void Dispose()
        {
            // Cancelling the page's token stops its background work before the workspace and the
            // device it talks to are closed.
            page.Cts?.Cancel();
            CommissioningConstants.ApplicationDir = null;
            workspace.Close(false).Wait();
            device.Dispose();
            // The landing factory is put back to the connect page, so later tests in the
            // collection start from it.
            MobileWorkspace.LandingViewModelFactory = MasterPageViewModel.ConnectPageViewModelFactory;
        }

        [Fact]
        public void ChosenPreset_IsAnnounced()
        {
            var changed = new List<string>();
            page.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // Setting the name selects the preset of that name and raises the change for the name.
            page.SelectedFilterName = "All live values";

            Assert.Contains(nameof(page.SelectedFilterName), changed);
            Assert.Equal("All live values", page.SelectedFilterName);
            // The preset has a single association, listing Setpoint then Enable.
            Assert.Equal(new[] { "Setpoint", "Enable" }, page.SelectedDataFilter.DataAssociation.Single().Vars.Values);
        }

        [Fact]
        public void LiveTrend_UpdatesWithoutATapOnPause()
        {
            // After InitializeData the live trend is the selected view.
            Assert.True(page.IsLiveTrendSelected);
            var updated = new ManualResetEventSlim();
            page.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(page.LiveSeriesList)) updated.Set(); };

            Assert.False(page.IsPaused);
            // The live series change within three seconds while the page is not paused, with no
            // tap on pause.
            Assert.True(updated.Wait(3000));
            Assert.Equal("Setpoint", Assert.Single(page.LiveSeriesList).Name);
        }

        [Fact]
        public void CustomGraphPreset_YieldsTheSeriesOfItsLog()
        {
            // Switching to the periodic page selects the sample package's custom graph preset; the
            // refresh then downloads the logs.
            page.CmdPeriodicalPage.Execute(null);
            page.CmdRefreshData.Execute(null);

            Assert.True(page.SelectedDataFilter.IsCustom);
            SerieViewModel serie = Assert.Single(page.LogSeriesList);
            Assert.Equal("Setpoint", serie.Name);
            // The three Trend samples give 20.5, 21.5 and 22.5 (20.5 plus the sample index), and
            // null values are left out.
            Assert.Equal(new double?[] { 20.5, 21.5, 22.5 }, serie.Source.Where(s => s.ConvertedDoubleValue != null).Select(s => s.ConvertedDoubleValue));
        }

        [Fact]
        public void GraphPreset_WithAVariableNotLoggedThisMonth_GivesTheNextOneItsOwnLimits()
        {
            // a preset with the limits of each variable; Enable was last logged in Trend 40 days ago: its series of the month is empty and left out
            File.AppendAllText(Path.Combine(workspace.Paths.DataPresentationFolder, "data.ini"), "\n[Limits]\ntype=graph\na.log=Trend\na.vars=Enable,Setpoint\na.maxs=5,100\na.mins=0,-100\n");
            // The only Enable value in the database is forty days old, outside the month, so
            // Enable's series is empty and dropped. Setpoint must then keep its own 100 and -100
            // and not take 5 and 0 from the dropped first position.
            IoC.Instance.Resolve<ILogsDbService>().SaveItemAsync(new LogItem(DateTime.UtcNow.AddDays(-40), new ValueUnion(true), DataKind.BOOL, null, null) { DeviceUUID = workspace.DeviceInfo.SerialNumber, LogName = "Trend", VarName = "Enable" }).Wait();
            // A new page is needed so InitializeData reads the data.ini that now holds the
            // appended preset.
            var opened = new LogManagementViewModel();
            opened.InitializeData();
            opened.CmdPeriodicalPage.Execute(null);
            opened.SelectedFilterName = "Limits";
            opened.CmdRefreshData.Execute(null);

            SerieViewModel serie = Assert.Single(opened.LogSeriesList);
            Assert.Equal(("Setpoint", (double?)100, (double?)-100), (serie.Name, serie.Max, serie.Min));
        }

        [Fact]
        public void PresetOfTwoLogs_WithVarsOfTheFirstOnly_ShowsTheVariablesOfTheSecondLog()
        {
            // the vars of the Events log are not given: they are the variables of its layout
            File.AppendAllText(Path.Combine(workspace.Paths.DataPresentationFolder, "data.ini"), "\n[Both]\ntype=graph\na.log=Trend\na.vars=Setpoint\nb.log=Events\n");
            var opened = new LogManagementViewModel();
            opened.InitializeData();
            opened.CmdPeriodicalPage.Execute(null);
            opened.SelectedFilterName = "Both";

            // The vars missing for Events are filled from its layout, Setpoint then Enable.
            Assert.Equal(new[] { "Setpoint", "Enable" }, opened.SelectedDataFilter.DataAssociation.Single(a => a.LogName == "Events").Vars.Values);
        }

        [Fact]
        public void DateQuery_ListsTheSamplesOfThatTimeFirst_AndAFutureDateIsRefused()
        {
            // On the events page the refresh downloads the Events log, giving one group per sample
            // time, three in all.
            page.CmdEventsPage.Execute(null);
            page.CmdRefreshData.Execute(null);
            Assert.Equal(3, page.Timestamps.Count);

            page.SelectedTimestampLiveDate = Yesterday;
            page.SelectedTimestampLiveTime = Yesterday.AddHours(20);
            // The date and time together pick 20:00 yesterday, and DateSelected runs the query.
            page.DateSelected();

            // Only the samples at or before the chosen time are listed, newest first: 20:00, then
            // 19:00, while 21:00 is left out.
            Assert.Equal(new DateTime?[] { Yesterday.AddHours(20), Yesterday.AddHours(19) }, page.Timestamps.Select(g => g.TimeStamp));
            // The 20:00 sample is index 1, so Setpoint is 21.5 and Enable is (1+1)%2, which is 0.
            Assert.Equal(new[] { "21.5", "0" }, page.Timestamps[0].Select(l => l.TextValue.ToLowerInvariant()));

            page.SelectedTimestampLiveDate = DateTime.Today.AddDays(1);
            page.DateSelected();
            // A date after today shows the invalid date message.
            Assert.Equal(ApplicaStrings.LogInvalidDateSelectionMessage1, MobileWorkspaceTests.Dialogs.Shown.Last());
            // After the refused date the list keeps the two groups of the last valid query.
            Assert.Equal(2, page.Timestamps.Count);
        }

        [Fact]
        public void Export_WithNoLogs_SaysThereAreNone()
        {
            page.CmdEventsPage.Execute(null);
            // No refresh has run, so there are no timestamps and nothing has been downloaded.
            Assert.Empty(page.Timestamps);

            page.CmdExportLogs.Execute(null);

            // The export runs asynchronously, so the test waits up to five seconds for the message
            // that there are no logs.
            Assert.True(SpinWait.SpinUntil(() => MobileWorkspaceTests.Dialogs.Shown.Contains(ApplicaStrings.NoLogsToExport), 5000));
        }

        [Fact]
        public void ExportOfTwoLogs_AttachesACsvFileOfEachLog_WithItsOwnRows()
        {
            // the logs downloaded, then sent as the app offers after a connect
            page.CmdPeriodicalPage.Execute(null);
            page.CmdRefreshData.Execute(null);
            // The Droid mail sender turns the send into a started intent that the test can
            // inspect.
            IoC.Instance.Register<IMailSender, DroidMailSender>(true);
            // With download and ask-to-send on connection enabled and dialogs answering Yes, the
            // send goes ahead without stopping at a question.
            IoC.Instance.Resolve<IRegistryService>().TrySetValue(RegistryKeys.LogMgmtDownloadOnConnection, true);
            IoC.Instance.Resolve<IRegistryService>().TrySetValue(RegistryKeys.LogMgmtAskSendLogsOnConnection, true);
            MobileWorkspaceTests.Dialogs.Answer = DialogResult.Yes;
            // The intent count is taken first, so only the intent started by this send is looked
            // at.
            int intents = Phone.StartedIntents.Count;

            // The period starts the export day count before today and ends at the last second of
            // today.
            workspace.SendPeriodicLogs(DateTime.Today.AddDays(-LogSettingsViewModel.DayCountToExport()), DateTime.Today.AddDays(1).AddSeconds(-1));

            Assert.True(SpinWait.SpinUntil(() => Phone.StartedIntents.Count > intents, 5000));
            // The attached files come from the intent's stream extra as a list of Uris; only the
            // CSV paths are kept.
            var csv = ((IList<Android.OS.IParcelable>)Phone.StartedIntents.Last().Extras[Intent.ExtraStream]).Cast<Android.Net.Uri>()
                .Select(uri => uri.Path).Where(path => Path.GetExtension(path) == ".csv").ToList();
            // One distinct CSV file is expected for each of the two logs.
            Assert.Equal(2, csv.Distinct().Count());
            // the header, then a row per sample of each of the log's variables
            Assert.Equal(new[] { ("Trend", 3), ("Events", 6) }, csv.Select(path => File.ReadAllLines(path).Skip(1).ToList())
                .Select(rows => (rows.Select(row => row.Contains(",Trend,") ? "Trend" : row.Contains(",Events,") ? "Events" : row).Distinct().Single(), rows.Count)));
        }

        [Fact]
        public void ClearDataOnTheLogSettingsPage_EmptiesTheLogsDatabaseAfterYes_AndKeepsItAfterNo()
        {
            page.CmdPeriodicalPage.Execute(null);
            // The refresh stores logs of this device, so the clear has something to delete.
            page.CmdRefreshData.Execute(null);
            ILogsDbService logs = IoC.Instance.Resolve<ILogsDbService>();
            string device = workspace.DeviceInfo.SerialNumber;
            Assert.True(logs.HasLogsForDevice(device));
            var settings = new LogSettingsViewModel();
            settings.Initialize();
            // The clear action is the settings row named Delete.
            LogSettingsViewModel.LogAdapter clear = settings.Logs.Single(row => row.Name == ApplicaStrings.Delete);

            MobileWorkspaceTests.Dialogs.Answer = DialogResult.No;
            clear.OnClick(clear);
            Assert.True(SpinWait.SpinUntil(() => MobileWorkspaceTests.Dialogs.Shown.Contains(ApplicaStrings.LogFeatureLogsWillBeDeletedDescription), 5000));
            // A SpinUntil that returns false after a second shows the logs stayed for that whole
            // second after No.
            Assert.False(SpinWait.SpinUntil(() => !logs.HasLogsForDevice(device), 1000));

            MobileWorkspaceTests.Dialogs.Answer = DialogResult.Yes;
            clear.OnClick(clear);
            Assert.True(SpinWait.SpinUntil(() => MobileWorkspaceTests.Dialogs.Shown.Contains(ApplicaStrings.OperationComplete), 5000));
            // After Yes and the completion message, the device has no logs left.
            Assert.False(logs.HasLogsForDevice(device));
        }

        [Fact]
        public void DownloadPeriodChosenOnTheLogSettingsPage_IsTheOneTheDownloadReachesBackTo()
        {
            var settings = new LogSettingsViewModel();
            settings.Initialize();
            LogSettingsViewModel.LogAdapter period = settings.Logs.Single(row => row.Name == ApplicaStrings.LogFeatureDownloadPeriod);
            // Month is the default download period.
            Assert.Equal(ApplicaStrings.Month, period.Value);

            MobileWorkspaceTests.Dialogs.Pick = ApplicaStrings.Week;
            period.OnClick(period);

            Assert.Equal(ApplicaStrings.Week, settings.Logs.Single(row => row.Name == ApplicaStrings.LogFeatureDownloadPeriod).Value);
            // A week ago is expressed in seconds since DateAndTime.MinValue, the unit of the last
            // managed log date.
            uint weekAgo = Convert.ToUInt32((DateTime.UtcNow.AddDays(-7) - DateAndTime.MinValue).TotalSeconds);
            // The two-second range allows for the time that passes between the settings change and
            // this read.
            Assert.InRange(workspace.GetLastManagedTargetLogDate(), weekAgo, weekAgo + 2);
        }

        /// <summary>Log memory: the generic header, then a periodic log (id 1) and an event log (id 2), each with a sample at each time (Setpoint 20.5, 21.5…, Enable on every other).</summary>
        private static byte[] LogMemory(uint[] times)
        {
            // A leading 1 and two ushorts, followed by eight zero bytes, form the generic header.
            // A CRC16 of those bytes closes it.
            var memory = new List<byte> { 1 };
            memory.AddRange(BitConverter.GetBytes((ushort)15));
            memory.AddRange(BitConverter.GetBytes((ushort)2));
            memory.AddRange(new byte[8]);
            memory.AddRange(BitConverter.GetBytes(new Crc16().ComputeChecksum(memory.ToArray(), 0)));
            foreach (LogKind kind in new[] { LogKind.Periodic, LogKind.Event })
            {
                // Each log header holds a fixed 64-bit value, then the kind and the byte 2.
                var header = new List<byte>(BitConverter.GetBytes(0x1234UL)) { (byte)kind, 2 };
                header.AddRange(BitConverter.GetBytes((ushort)(kind == LogKind.Periodic ? 48 : 36)));
                // The periodic log takes id 1 and the event log id 2, matching the Log layouts.
                header.AddRange(BitConverter.GetBytes((ushort)(kind == LogKind.Periodic ? 1 : 2)));
                // Four counts derived from the sample count follow. For the periodic log only,
                // they are followed by 3600 and the first and last sample times.
                foreach (uint value in new uint[] { (uint)times.Length, 5, (uint)times.Length, (uint)times.Length - 1 }.Concat(kind == LogKind.Periodic ? new[] { 3600u, times[0], times[^1] } : []))
                    header.AddRange(BitConverter.GetBytes(value));
                header.AddRange(new byte[4]);
                // Each log header ends in four zero bytes and a CRC16 computed over the header
                // bytes before it.
                header.AddRange(BitConverter.GetBytes(new Crc16().ComputeChecksum(header.ToArray(), 0)));
                memory.AddRange(header);
                // All sample times come first, then the samples themselves.
                memory.AddRange(times.SelectMany(BitConverter.GetBytes));
                // Sample i is the float 20.5 + i followed by the byte (i+1)%2. For three times
                // this gives 20.5/1, 21.5/0 and 22.5/1.
                memory.AddRange(times.SelectMany((time, i) => BitConverter.GetBytes(20.5f + i).Append((byte)((i + 1) % 2))));
            }
            return memory.ToArray();
        }

        /// <summary>The export dialog, confirmed on the period it offers.</summary>
        public class ExportScreen : Screen, IPopupService
        {
            /// <summary>
            /// The export answers with the request's default start, or today when there is none, up
            /// to the start of tomorrow, and shares the result.
            /// </summary>
            Task<(string path, ExportType exportType, (DateTime startTime, DateTime stopTime))?> IPopupService.ShowExport(ExportRequest request) =>
                Task.FromResult<(string, ExportType, (DateTime, DateTime))?>(("export", ExportType.ShareWith, (request.DefaultStart ?? DateTime.Today, DateTime.Today.AddDays(1))));
        }
    }
}
