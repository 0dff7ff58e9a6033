/*
 * Runs MobileWorkspace end to end against a Modbus TCP device server that works from a JSON data
 * file, and against NFC tags stored as files. The constructor builds the device data from
 * Data/Commissioning.stc. StartApp places a package in the cloud cache and registers the app's
 * services, many of them replaced by test classes; Dialogs among these records every message.
 * Connect opens the workspace and waits for the first monitoring pass. The tests then check
 * parameter values against the device's holding registers or the tag image, and cover
 * configurations, unit conversion, pages, the local web server and NFC loading and writing.
 * Dispose releases the connection page, disconnects, stops the device and restores static
 * factories that tests replace.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.NFC;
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
using ObvaVex.Targeting.Services;
using ObvaVex.Tests.Mobile;
using ObvaVex.Tests.Nfc;
using Xunit;
using static ObvaVex.Communication.CommMasterTypes;

namespace ObvaVex.Tests.Workspace
{
    /// <summary>
    /// MobileWorkspace as the connection screen joins it: a device on Wi-Fi (Modbus TCP, the device stand-in) whose
    /// workspace opens from the sample package with the values read from the device
    /// </summary>
    [Collection("Workspace")]
    public sealed class MobileWorkspaceTests : IDisposable
    {
        /// <summary>
        /// A fresh temporary folder for each test, used as the app's data directory, the settings
        /// file location and the location of the NFC package.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly DeviceServer device;
        private readonly MobileWorkspace workspace;
        /// <summary>
        /// Saved here so that Dispose can restore the static factory that
        /// HoldTagOnTheConnectionPage replaces.
        /// </summary>
        private readonly Func<ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses.BaseMobileNavigableViewModel> homeFactory = MasterPageViewModel.HomeViewModelFactory;
        /// <summary>
        /// Set only by HoldTagOnTheConnectionPage and released in Dispose.
        /// </summary>
        private ConnectionViewModel connection;

        public MobileWorkspaceTests()
        {
            // the device: the sample application's commissioning info with its parameter layout, Setpoint 21.5 at byte 400, Enable at bit 0 of byte 404, the alarm AlarmLog1 raised (code 7 at byte 406)
            JsonNode info = JsonNode.Parse(File.ReadAllText(Path.Combine("Data", "Commissioning.stc")));
            // Parameter 1 gets the unit DEGREE_CELSIUS. The imperial unit tests show Setpoint
            // converted from Celsius to Fahrenheit.
            info["Parameters"][1]["UoM"] = "DEGREE_CELSIUS";
            // The layout offsets are in bytes. At two bytes per register, 400, 404 and 406 fall in
            // registers 200, 202 and 203, which are filled next.
            info["Layouts"] = JsonNode.Parse("[{\"Type\":\"Parameters\",\"Name\":\"Parameters\",\"Parameters\":[{\"Name\":\"Setpoint\",\"Offset\":400},{\"Name\":\"Enable\",\"Offset\":404},{\"Name\":\"AlarmLog1_Code\",\"Offset\":406}]}]");
            byte[] setpoint = BitConverter.GetBytes(21.5f);
            JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "device.json")));
            // Each register pairs two of the float's bytes, the first one low. Register 200 gets
            // the first pair and 201 the second, which is why the tests read the float back as 200
            // | 201 << 16. Enable is 1 in register 202, and the alarm code is 7 in register 203.
            data["holdingRegisters"]["200"] = new JsonArray(setpoint[0] | setpoint[1] << 8, setpoint[2] | setpoint[3] << 8, 1, 7);
            // as a legacy device: its report names the application (an Applica section), file 11 holds the commissioning info
            // as one stored block, whose layout gives Setpoint in registers 300-301 (most significant first), Enable and the alarm code in 302 and 303
            JsonNode legacy = info.DeepClone();
            legacy["Layouts"][0]["Parameters"][0]["Offset"] = 300;
            legacy["Layouts"][0]["Parameters"][1]["Offset"] = 302;
            legacy["Layouts"][0]["Parameters"][2]["Offset"] = 303;
            byte[] legacyInfo = Encoding.UTF8.GetBytes(legacy.ToJsonString());
            // The block is 4 zero bytes, the JSON length as a uint, a zero uint, a random 64-bit
            // number, the JSON, and one zero byte when the length is odd. A 1001-byte JSON
            // therefore gives a 1022-byte block. The random part changes on every run.
            data["files"]["11"] = Convert.ToBase64String([0, 0, 0, 0, .. BitConverter.GetBytes((uint)legacyInfo.Length), .. BitConverter.GetBytes(0u), .. BitConverter.GetBytes((ulong)Random.Shared.NextInt64()), .. legacyInfo, .. new byte[legacyInfo.Length % 2]]);
            // The same words as at register 200, in the opposite order.
            data["holdingRegisters"]["300"] = new JsonArray(setpoint[2] | setpoint[3] << 8, setpoint[0] | setpoint[1] << 8, 1, 7);
            // The two Guids and the serial MC-0001 are the ones StartApp passes to SetProductPath,
            // so the package cached there is the one found for this device.
            byte[] applica = [94, 1, 1, .. Guid.Parse("5b1e3c2a-0d4f-4a8e-9c1b-2f6d7e8a9b10").ToByteArray(true), 1, 0, 0, 0,
                .. Guid.Parse("6f1c2a9e-3b7d-4c1e-9a55-0d2e4b8f7a10").ToByteArray(true), .. Encoding.UTF8.GetBytes("MC-0001".PadRight(16, '\0')),
                .. new byte[16], .. new byte[16], 0, 0, 0, 0, 0, 0, 0];
            data["reportSlaveId"]["sections"] = new JsonArray(Convert.ToBase64String(applica));
            workspace = Open(folder, info, data, Path.Combine("Data", "SamplePackage"), out device);
        }

        /// <summary>
        /// Starts the device stand-in on its data with the commissioning info as its file 21, and the app's services, with the
        /// package in the cloud cache for the device's OEM and application
        /// </summary>
        internal static MobileWorkspace Open(string folder, JsonNode info, JsonNode data, string package, out DeviceServer device)
        {
            // File 21 is a two-byte length, high byte first, followed by the JSON. A 300-byte JSON
            // gives the prefix 0x01, 0x2C.
            byte[] stc = Encoding.UTF8.GetBytes(info.ToJsonString());
            data["files"]["21"] = Convert.ToBase64String([(byte)(stc.Length >> 8), (byte)stc.Length, .. stc]);
            string dataFile = Path.Combine(folder, "device.json");
            // The server reads this copy, which now also holds file 21.
            File.WriteAllText(dataFile, data.ToJsonString());
            device = new DeviceServer(new DeviceSlave(dataFile));
            device.Start();

            // The app's own MobileSettingsService keeps its settings in the test folder.
            return StartApp<MobileSettingsService>(folder, package);
        }

        /// <summary>The app with its services over the folder (the test's own over the app's), and the package (by default the sample) in the cloud cache for the device's OEM and application.</summary>
        internal static MobileWorkspace StartApp<TRegistry>(string folder, string package = null) where TRegistry : class, IRegistryService
        {
            // InitIoC runs first, so the registrations below replace the app's ones.
            ObvaVex.Commissioning.Mobile.UI.App.InitIoC();
            // The app data directory, the UI culture and the settings file all point at this run.
            // Each test gets its own folder.
            CommissioningConstants.ApplicationDataDir = folder;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("en-US");
            ObvaVex.Commissioning.Mobile.ApplicationConstants.ContentManagerApp = "applica";
            Environment.SetEnvironmentVariable("OBVAVEX_SETTINGS_FILE", Path.Combine(folder, "Settings.json"));
            IoC.Instance.Register<IPlatformService, OfflinePlatform>(true);
            IoC.Instance.Register<IDialogService, Dialogs>(true);
            // Dialogs keeps its messages and answer in static fields, so every start clears the
            // list and answers Ok again.
            Dialogs.Shown.Clear();
            Dialogs.Answer = DialogResult.Ok;
            IoC.Instance.Register<ILoadingService, ImmediateLoading>(true);
            IoC.Instance.Register<IDispatcherService, CallerThreadDispatcher>(true);
            IoC.Instance.Register<IPopupService, Screen>(true);
            IoC.Instance.Register<ObvaVex.Commissioning.Contracts.IResourcesDictionaryService, ExportColors>(true);
            IoC.Instance.Register<IToPdfService, ObvaVex.Commissioning.Mobile.Droid.Services.DroidToPdfService>(true);
            // Xamarin.Essentials is given an Activity before any service that may use it.
            Xamarin.Essentials.Platform.Init(new Android.App.Activity(), null);
            IoC.Instance.Register<IRegistryService, TRegistry>(true);
            IoC.Instance.Register<ITargetsManager, TargetsManager>(true);
            // LanguageService is replaced by LanguageServiceTests.ItalianPhone.
            IoC.Instance.Register<LanguageService, LanguageServiceTests.ItalianPhone>(true);
            IoC.Instance.Register<BaseNFCManager, TestNFCManager>(true);
            IoC.Instance.Register<ObvaVex.Commissioning.Services.MultistateService>(true);
            IoC.Instance.Register<WorkspaceDesignerViewModel, MobileWorkspace>(true);
            // no page opens when the device goes (the screens are not under test here)
            MobileWorkspace.LandingViewModelFactory = null;
            // The workspace is resolved only after every service it needs has been registered.
            var workspace = (MobileWorkspace)IoC.Instance.Resolve<WorkspaceDesignerViewModel>();

            // The paths are built under the cloud cache folder for the OEM Guid, product Guid,
            // version 1.0 and serial MC-0001.
            var paths = new ObvaVex.Utils.WorkspacePathsProvider { AppFolder = CommissioningConstants.CloudCacheDir };
            paths.SetProductPath("6f1c2a9e-3b7d-4c1e-9a55-0d2e4b8f7a10", "5b1e3c2a-0d4f-4a8e-9c1b-2f6d7e8a9b10", "1.0", "MC-0001");
            Directory.CreateDirectory(paths.ProductPath);
            // With includeBaseDirectory true, the zip entries sit under the source folder's name,
            // for example SamplePackage/… or content/… for the NFC package.
            ZipFile.CreateFromDirectory(package ?? Path.Combine("Data", "SamplePackage"), paths.VersionFolder + ".zip", CompressionLevel.Fastest, true);
            // package.xml goes beside the zip. File.Copy needs the target to be absent, which
            // holds in a fresh folder.
            File.Copy(Path.Combine("Data", "package.xml"), paths.PackageInfoFilePath);
            return workspace;
        }

        public void Dispose()
        {
            // Nothing is released when no test built a connection page.
            connection?.Release();
            MasterPageViewModel.HomeViewModelFactory = homeFactory;
            // A test that never connected has no active target.
            workspace.TargetsManager.ActiveTarget?.Disconnect();
            // The device is stopped after the disconnect, so the disconnect still reaches a live
            // server.
            device.Dispose();
            // The landing page factory is put back, because StartApp and some tests replace it.
            MobileWorkspace.LandingViewModelFactory = ObvaVex.Commissioning.Mobile.UI.ViewModels.MasterPageViewModel.ConnectPageViewModelFactory;
        }

        private RuntimeTarget Connect() => Connect(workspace, device);

        /// <summary>Connects the workspace to the device over Wi-Fi and waits for its load and the first reading of its values.</summary>
        internal static RuntimeTarget Connect(MobileWorkspace workspace, DeviceServer device)
        {
            // LoadCompleted is subscribed before Connect because the load may finish while Connect
            // is still running.
            var loaded = new ManualResetEventSlim();
            workspace.LoadCompleted += (sender, e) => loaded.Set();
            // The wifi target is created on the first call and returned on later ones, such as a
            // reconnect.
            RuntimeTarget target = workspace.TargetsManager.GetOrAddTarget("wifi", true);
            target.CommunicationType = CommTypes.cmtTCP;
            Assert.True(target.Connect(new CommChannelTcp { TcpConfig = new TcpCfg { HostName = "127.0.0.1", HostPort = device.TcpPort } }, string.Empty));
            // The test waits up to 10 s for the workspace load and then up to 5 s for the first
            // monitoring pass, so device values are in place before any assertion.
            Assert.True(loaded.Wait(10000));
            Assert.True(SpinWait.SpinUntil(() => workspace.FirstMonitoringCompleted, 5000));
            return target;
        }

        [Fact]
        public void ConnectOverWifi_OpensTheWorkspaceWithTheDeviceValues_AndWritesBack()
        {
            Connect();

            // After a connect, the sample package's Installer profile is the active one.
            Assert.Equal("Installer", workspace.ActiveProfile.Name);
            Parameter setpoint = workspace.Workspace.GetParameter("Setpoint");
            Assert.True(setpoint.Watch.Read(out ValueUnion value));
            // 21.5 is the value the constructor placed in registers 200 and 201.
            Assert.Equal(21.5f, value.REAL);
            // Enable comes from bit 0 of register 202, which holds 1.
            Assert.True(workspace.Workspace.GetParameter("Enable").Watch.Read(out value) && value.BOOL);

            // The write goes to the device: 30 is read back from register 200 as the low word and
            // 201 as the high word.
            Assert.True(setpoint.Watch.Write(new ValueUnion(30f)));
            Assert.Equal(30f, BitConverter.ToSingle(BitConverter.GetBytes((uint)(device.Slave.GetRegister(200) | device.Slave.GetRegister(201) << 16))));
        }

        [Fact]
        public async System.Threading.Tasks.Task ParameterList_ExportsToPdf()
        {
            Connect();
            // Setpoint is listed once Enable, its visibility, is read true (the polling may not have read it yet)
            workspace.Workspace.GetParameter("Enable").Watch.Read(out _);

            // ExportParametersList returns the path of the PDF it wrote.
            string pdf = await workspace.ExportParametersList();
            using (var document = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                // The words of page 1 are joined so the parameter name can be found whatever the
                // layout splits it into.
                Assert.Contains("Setpoint", string.Join(" ", document.GetPage(1).GetWords().Select(w => w.Text)));
            }
        }

        [Fact]
        public void LostDevice_IsReportedAndClosesTheWorkspace()
        {
            Connect();
            // The server is stopped while the workspace is still monitoring it.
            device.Dispose();

            // the monitoring of the device finds it lost
            Assert.True(SpinWait.SpinUntil(() => !workspace.Workspace.IsOpen, 5000));
            // The loss is reported through the dialog service, which records the message.
            Assert.Contains(ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.ConnectionLost, Dialogs.Shown);
        }

        [Fact]
        public async System.Threading.Tasks.Task SavedAndFactoryConfigurations_AreListed_AndApplyingThemWritesTheDevice()
        {
            Connect();
            Assert.True(SpinWait.SpinUntil(() => workspace.FirstMonitoringCompleted, 5000));
            // the versions the device reports (this one's report slave id holds an Applica section instead of its identity)
            workspace.DeviceInfo = new ObvaVex.Commissioning.Mobile.DataModels.DeviceInfoData { FirmwareVersion = "1.2.3", BootloaderVersion = string.Empty };
            // The current device values, with Setpoint at 21.5, are saved as the personal
            // configuration Mine.
            Assert.True(workspace.SaveCloudConfigurationSilent("Mine"));
            // The device is then moved to 30, so applying Mine has something to change.
            Assert.True(workspace.Workspace.GetParameter("Setpoint").Watch.Write(new ValueUnion(30f)));
            var list = new ConfigurationsListViewModel();
            var refreshed = new ManualResetEventSlim();
            list.RefreshEnd += (sender, e) => refreshed.Set();
            // Refresh finishes asynchronously and signals RefreshEnd, which is waited on for up to
            // 10 s.
            list.Refresh.Execute(null);
            Assert.True(refreshed.Wait(10000));
            Assert.Equal(new[] { "Mine" }, list.ListPersonal.Select(e => e.Name));
            // Default is the factory configuration of the sample package.
            Assert.Equal(new[] { "Default" }, list.ListFactory.Select(e => e.Name));

            float Setpoint() => BitConverter.ToSingle(BitConverter.GetBytes((uint)(device.Slave.GetRegister(200) | device.Slave.GetRegister(201) << 16)));
            // Mine brings Setpoint back to 21.5.
            Assert.True((await workspace.ApplyConfiguration(list.ListPersonal[0].Configuration, null)).Item1);
            Assert.Equal(21.5f, Setpoint());
            // Default sets Setpoint to 25.
            Assert.True((await workspace.ApplyConfiguration(list.ListFactory[0].Configuration, null)).Item1);
            Assert.Equal(25f, Setpoint());

            // made for another version of the application: the versions are shown and nothing is written
            var data = new ConfigurationData("Old") { Type = ConfigurationType.Personnal, Info = new ApplicationInfo { Guid = workspace.Workspace.Info.Guid, Version = "0.9" }, Parameters = new[] { new ParameterData("Setpoint") { Value = "10" } } };
            var (applied, warnings) = await workspace.ApplyConfiguration(new Configuration(data, workspace.Workspace), null);
            Assert.False(applied);
            Assert.Null(warnings);
            // Screen records the confirmation text, which names 0.9 after the FirmwareB label.
            Assert.Contains($"{ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.FirmwareB}: 0.9", ((Screen)IoC.Instance.Resolve<IPopupService>()).Confirmed);
            // The device still holds Default's 25.
            Assert.Equal(25f, Setpoint());
        }

        [Fact]
        public void UnreadableConfigurationFiles_AreSkipped_TheNextConnectOpens_AndTheOthersAreListed()
        {
            var target = Connect();
            Assert.True(workspace.SaveCloudConfigurationSilent("Mine"));
            // Tampered is saved like Mine and then changed on disk.
            Assert.True(workspace.SaveCloudConfigurationSilent("Tampered"));
            // One space appended after saving makes the file differ from what was saved beside its
            // .sign file.
            File.AppendAllText(Path.Combine(workspace.PersonalPaths.ConfigurationsFolder, "Tampered.stconfiguration"), " ");
            // Broken is not a configuration at all.
            File.WriteAllText(Path.Combine(workspace.PersonalPaths.ConfigurationsFolder, "Broken.stconfiguration"), "not a configuration");
            // A disconnect and a reconnect open the workspace again with both bad files present.
            target.Disconnect();
            Assert.True(SpinWait.SpinUntil(() => !workspace.Workspace.IsOpen, 5000));

            Connect();
            var list = new ConfigurationsListViewModel();
            var refreshed = new ManualResetEventSlim();
            list.RefreshEnd += (sender, e) => refreshed.Set();
            list.Refresh.Execute(null);
            Assert.True(refreshed.Wait(10000));
            // Only Mine is listed. Both bad files are left out, and neither stops the list.
            Assert.Equal(new[] { "Mine" }, list.ListPersonal.Select(e => e.Name));
        }

        [Fact]
        public void Share_ListsTheSavedConfigurationsBesideTheirSignatures_AndOnesSavedLater()
        {
            Connect();
            Assert.True(workspace.SaveCloudConfigurationSilent("Mine"));
            // Every saved configuration gets a .sign file beside it.
            Assert.True(File.Exists(Path.Combine(workspace.PersonalPaths.ConfigurationsFolder, "Mine.stconfiguration.sign")));
            var share = IoC.Instance.Resolve<ShareConfigurationViewModel>();
            Assert.Equal(new[] { "Mine" }, share.ConfigurationsGroup.Select(c => c.Name));

            // Later is saved after the share view model was resolved, yet it appears without
            // resolving it again.
            Assert.True(workspace.SaveCloudConfigurationSilent("Later"));
            // The names are sorted because the order of the group is not fixed.
            Assert.Equal(new[] { "Later", "Mine" }, share.ConfigurationsGroup.Select(c => c.Name).OrderBy(n => n));
        }

        [Fact]
        public void LegacyDevice_LoadsItsCommissioningInfoAndPollsItsRegisters()
        {
            var loaded = new ManualResetEventSlim();
            workspace.LoadCompleted += (sender, e) => loaded.Set();
            var channel = new CommChannelTcp { TcpConfig = new TcpCfg { HostName = "127.0.0.1", HostPort = device.TcpPort } };
            // LegacyManager connects to the same server as the Wi-Fi tests.
            Assert.Equal(Err.OK, workspace.LegacyManager.Connect(channel));

            // Slave 1 answers with the report whose section the constructor built.
            var identity = workspace.GetReportSlaveID(channel, 1);
            workspace.LoadWorkspaceModbus(channel, false, false, false, identity);

            // If the load fails, the messages shown are joined into the assertion text.
            Assert.True(loaded.Wait(10000), string.Join("|", Dialogs.Shown));
            // The version comes from the commissioning info held in file 11.
            Assert.Equal("1.0", workspace.ProjectVersion);
            ValueUnion value = default;
            // Polling may not have read Setpoint yet, so the read is retried for up to 5 s.
            Assert.True(SpinWait.SpinUntil(() => workspace.Workspace.GetParameter("Setpoint").Watch.Read(out value), 5000));
            // 21.5 comes from registers 300 and 301, high word first.
            Assert.Equal(21.5f, value.REAL);
            workspace.LegacyManager.Disconnect();
        }

        [Fact]
        public void ImperialUnits_ChosenInTheSettings_ShowTheValueInFahrenheit_AndWriteItBackInCelsius()
        {
            Connect();
            // The row is taken from the active profile, whose value is shown as text.
            Parameter setpoint = workspace.ActiveProfile.Parameters.Single(p => p.Name == "Setpoint");
            // The test waits for the first poll to fill the value.
            Assert.True(SpinWait.SpinUntil(() => setpoint.Value != null, 5000));
            var settings = new SettingsViewModel();
            settings.Initialize();

            // one row of the units of the device (none for the ISAI zones it does not have), showing the zone by its name
            var units = Assert.Single(settings.DeviceSettings, row => row.Name == ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.UoM);
            // Dialogs.Pick answers the list that the row's click opens.
            Dialogs.Pick = ObvaVex.Commissioning.Resources.CommissioningStrings.UOM_Imperial;
            units.OnClick(units);
            Assert.Equal(ObvaVex.Commissioning.Resources.CommissioningStrings.UOM_Imperial, units.Value);

            var edit = new CustomParameterDialogViewModel(setpoint, null);
            // 21.5 °C is shown as 70.7 °F (21.5 × 1.8 + 32), and the 0..100 °C range as 32..212.
            Assert.Equal("70.7 °F (32..212)", $"{edit.Value} {edit.UoM} ({edit.MinMax})");
            // 250 °F is above 212, so it is refused, and the error names the Fahrenheit range.
            Assert.False(ObvaVex.Commissioning.Mobile.Utils.ParametersHelpers.IsValidValueForVariable(setpoint, "250", true, out string error));
            Assert.Contains("[32;212]", error);
            // 86 °F is sent to the device as 30 °C, because (86 − 32) / 1.8 = 30.
            edit.Value = "86";
            edit.SetVariableFromView();
            Assert.True(SpinWait.SpinUntil(() => BitConverter.ToSingle(BitConverter.GetBytes((uint)(device.Slave.GetRegister(200) | device.Slave.GetRegister(201) << 16))) == 30f, 5000));
            // The row keeps showing the entered Fahrenheit value.
            Assert.Equal("86", setpoint.MultistateValue);

            // the next start (an app not older than the minimum version) applies the stored zone again
            IoC.Instance.Register<ObvaVex.Commissioning.Services.ConversionService>(true);
            IoC.Instance.Register<IPlatformService, StartedPhone>(true);
            ObvaVex.Commissioning.Mobile.ApplicationConstants.TeraPortalDefaultAutoFill = string.Empty;
            new ConnectionViewModel().OnInizialize();
            // After the start the value is still shown in °F.
            Assert.Equal("86 °F", $"{setpoint.MultistateValue} {setpoint.ConvertedUoMSymbol}");
        }

        [Fact]
        public void SettingsPage_AfterATapOnAHeaderRow_StillOpensTheRowTappedNext()
        {
            StartForms();
            IoC.Instance.Register<ObvaVex.Commissioning.Mobile.UI.IMobileNavigator, NavigationTests.RecordingNavigator>(true);
            var navigator = (NavigationTests.RecordingNavigator)IoC.Instance.Resolve<ObvaVex.Commissioning.Mobile.UI.IMobileNavigator>();
            var settings = new SettingsViewModel();
            settings.Initialize();
            var page = new ObvaVex.Commissioning.Mobile.UI.Views.SettingsView { BindingContext = settings };
            // One row is built from the page's settingTemplate and reused for every tap by
            // changing its BindingContext.
            var row = (Xamarin.Forms.View)((Xamarin.Forms.DataTemplate)page.Resources["settingTemplate"]).CreateContent();
            void Tap(SettingsViewModel.SettingAdapter setting)
            {
                row.BindingContext = setting;
                ((Xamarin.Forms.TapGestureRecognizer)row.GestureRecognizers.Single()).SendTapped(row);
            }

            // the content manager header (no action), then its sign-in row, tapped until the tap on the header is over
            Tap(settings.ApplicaSettings.First(s => s.IsHeader));
            var signIn = settings.ApplicaSettings.Single(s => s.Name == ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.WelsaliaAuth);
            // Each tap waits 100 ms for a push, and the taps repeat for up to 5 s. A single tap
            // that lands while the header's tap is still running is therefore not enough to pass.
            Assert.True(SpinWait.SpinUntil(() => { Tap(signIn); return SpinWait.SpinUntil(() => navigator.Pushed.Count > 0, 100); }, 5000));
            // The first page pushed is the sign-in view.
            Assert.IsType<ObvaVex.Commissioning.Mobile.UI.Views.WelsaliaView>(navigator.Pushed[0].View);
        }

        [Fact]
        public async System.Threading.Tasks.Task FirmwareUpdate_FromACorruptFile_IsRefusedWithOneMessage()
        {
            Connect();
            Directory.CreateDirectory(workspace.Paths.FirmwareFolder);
            // broken.pack sits in the firmware folder with content that is not a packet.
            File.WriteAllText(Path.Combine(workspace.Paths.FirmwareFolder, "broken.pack"), "not a packet");
            // Dialogs.Pick chooses this file when FullDownload asks for one.
            Dialogs.Pick = "broken.pack";

            await new UploadFirmwareViewModel().FullDownload();

            // Exactly one message reports the corrupted file.
            Assert.Single(Dialogs.Shown, message => message == ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.UpdateFileCorruptedOrNotValid);
        }

        [Fact]
        public void UnsupportedDataTypes_FoundBeforeTheLoad_AreToldOneALine()
        {
            // as the connection page gathers them from the device's tags
            workspace.UnsupportedDataTypes.AddRange(new[] { "Struct", "Int128 - Array" });

            Connect();

            // The message lists the types joined by a line feed.
            Assert.True(SpinWait.SpinUntil(() => Dialogs.Shown.Contains("Struct\nInt128 - Array"), 5000), string.Join("|", Dialogs.Shown));
        }

        [Fact]
        public void IsaiUnits_TheLastZoneChosen_IsShownAgainByTheSettings()
        {
            Connect();
            // Two ISAI zones are loaded, with indexes 5 and 7.
            ObvaVex.Commissioning.Services.ISAIConversionService.Load(new Pribero.Compiler.DataModel.ISAI_section_list { isai_uom = [new() { idx = 5, n = "Metric" }, new() { idx = 7, n = "Imperial" }] });
            try
            {
                var settings = new SettingsViewModel();
                settings.Initialize();
                // The ISAI units row is the last UoM row.
                var units = settings.DeviceSettings.Last(row => row.Name == ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.UoM);
                Dialogs.Pick = "Imperial";
                units.OnClick(units);

                // Initialize builds the rows again, so the value shown comes from what was stored.
                settings.Initialize();
                Assert.Equal("Imperial", settings.DeviceSettings.Last(row => row.Name == ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.UoM).Value);
            }
            finally
            {
                // Unload runs in a finally block so the loaded zones cannot reach other tests.
                ObvaVex.Commissioning.Services.ISAIConversionService.Unload();
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task InfoPage_OpensBeforeAConnect_ShowsTheDeviceAfterOne_AndNotAfterADisconnect_AndExportsItWithThePosition()
        {
            // Each call builds a new InfoViewModel from the master menu's Info item, as opening
            // the page would.
            InfoViewModel Info() => (InfoViewModel)new MasterPageViewModel().MasterPageItems.Single(item => item.Title == ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.Info).ProduceTargetViewModel();
            // Before any connection, no device details are shown.
            Assert.False(Info().IsDeviceInfoVisible);

            RuntimeTarget target = Connect();
            InfoViewModel info = Info();
            // Once connected, a row shows the device's Field 1.
            Assert.Contains(info.DeviceInfos, row => row.Value == "Field 1");

            // the position asked for the first export (answered yes), then the PDF of the rows
            Dialogs.Answer = DialogResult.Yes;
            // ExportDeviceInfo returns the path of the PDF, which holds both the rows and the
            // position.
            string pdf = await workspace.ExportDeviceInfo(info.DeviceInfos);
            using (var document = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                string text = string.Join(" ", document.GetPages().SelectMany(page => page.GetWords()).Select(w => w.Text));
                Assert.Contains("Field 1", text);
                Assert.Contains(ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.Position, text);
            }

            target.Disconnect();
            // After the disconnect, a new Info page again shows no device details.
            Assert.False(Info().IsDeviceInfoVisible);
        }

        /// <summary>Puts the package of the tag's project in the cloud cache: its commissioning info with the tag's variable geometry (CRC 7), and a profile.</summary>
        private void AddNfcPackage()
        {
            // The package folder holds memory-layout and profiles, and is zipped as content/….
            string package = Directory.CreateDirectory(Path.Combine(folder, "nfc", "content")).FullName;
            Directory.CreateDirectory(Path.Combine(package, "memory-layout"));
            Directory.CreateDirectory(Path.Combine(package, "profiles"));
            string project = $"\"Guid\":\"{TagImage.Project}\",\"Version\":\"1.0.2\"";
            // Variable geometry with CRC 7 and 8 bytes: P1 as UINT in bytes 0-1, P2 as UDINT in
            // bytes 2-5, and Flag as bit 3 of byte 6.
            File.WriteAllText(Path.Combine(package, "memory-layout", "tag.stc"), "{\"Info\":{" + project + "},\"Parameters\":[{\"Name\":\"P1\",\"DataKind\":\"UINT\"},{\"Name\":\"P2\",\"DataKind\":\"UDINT\"},{\"Name\":\"Flag\",\"DataKind\":\"BOOL\"}]," +
                "\"Layouts\":[{\"Type\":\"VariableGeometry\",\"Crc\":7,\"Size\":8,\"Parameters\":[{\"Name\":\"P1\",\"Offset\":0},{\"Name\":\"P2\",\"Offset\":2},{\"Name\":\"Flag\",\"Offset\":6,\"Bit\":3}]}]}");
            // The Operator profile lists the three parameters for the same project and version.
            File.WriteAllText(Path.Combine(package, "profiles", "Operator.stprofile"), $"<ProfileData><Name>Operator</Name><Info><Guid>{TagImage.Project}</Guid><Version>1.0.2</Version></Info><Parameters><ParameterData Name=\"P1\" /><ParameterData Name=\"P2\" /><ParameterData Name=\"Flag\" /></Parameters></ProfileData>");
            var paths = new ObvaVex.Utils.WorkspacePathsProvider { AppFolder = CommissioningConstants.CloudCacheDir };
            // The package is cached under the tag's OEM and project, version 1.0.2, serial MC-01.
            paths.SetProductPath(TagImage.Oem, TagImage.Project, "1.0.2", "MC-01");
            Directory.CreateDirectory(paths.ProductPath);
            ZipFile.CreateFromDirectory(package, paths.VersionFolder + ".zip", CompressionLevel.Fastest, true);
            // Every "1.0<" in package.xml becomes "1.0.2<", so the described version matches the
            // cached one.
            File.WriteAllText(paths.PackageInfoFilePath, File.ReadAllText(Path.Combine("Data", "package.xml")).Replace("1.0<", "1.0.2<"));
        }

        /// <summary>Forms as the Android host sets it up, with the app's resources.</summary>
        internal static void StartForms()
        {
            // The app's resources are loaded so that its views can be built.
            Xamarin.Forms.Platform.Android.Forms.Init();
            Xamarin.Forms.Application.Current = new Xamarin.Forms.Application { Resources = new ObvaVex.Commissioning.Mobile.UI.Styles.AppResources() };
        }

        /// <summary>Opens the workspace of a tag (no live connection): the package of its project, then the tag read.</summary>
        private async System.Threading.Tasks.Task<(TestNFCManager Nfc, string Tag)> OpenTag()
        {
            AddNfcPackage();
            // The default tag image is written to a file.
            string tag = TagImage.WriteFile(TagImage.Build());
            var nfc = (TestNFCManager)IoC.Instance.Resolve<BaseNFCManager>();
            // The NFC manager reads the tag from that file.
            nfc.SetNfcSource(new ObvaVex.Mobile.NFC.File2CF.FileNFCSource(tag));
            ObvaVex.Commissioning.Mobile.DataModels.NFC.NFCHeader header = null;
            // The header arrives through the event raised during ReadHeaderAndCacheDataRequest,
            // and is null if the event never comes.
            nfc.NfcReadHeaderCompleted += (sender, e) => header = e.NfcHeader;
            await nfc.ReadHeaderAndCacheDataRequest();

            // The workspace loads from the header's project, which must be the package added
            // above.
            Assert.True(await workspace.LoadWorkspaceNFC(header));
            // The tag's cached data is then read into the workspace.
            nfc.ReadCachedDataRequest();
            return (nfc, tag);
        }

        /// <summary>Opens the workspace of a tag, then edits P1 (300 on the tag) to 500 from the parameter list, as a change to write.</summary>
        private async System.Threading.Tasks.Task<(TestNFCManager Nfc, string Tag)> OpenTagAndEditP1()
        {
            var opened = await OpenTag();
            // SetProfile returns null when it succeeds.
            Assert.Null(workspace.SetProfile());
            // P1 must show the tag's 300 before it is edited, or the edit could be overwritten by
            // the read.
            Assert.True(SpinWait.SpinUntil(() => workspace.ActiveProfile.GetParameter("P1").Value == "300", 5000));
            workspace.SetParameterValue(workspace.ActiveProfile.GetParameter("P1"), "500");
            return opened;
        }

        [Fact]
        public async System.Threading.Tasks.Task NfcTag_LoadsTheWorkspaceOfItsProject_AndWritesAChangeBack()
        {
            var (nfc, tag) = await OpenTag();
            Parameter p1 = workspace.Workspace.GetParameter("P1");
            // The values come from the default image: P1 at 300 and Flag set.
            Assert.True(p1.Watch.Read(out ValueUnion value));
            Assert.Equal(300, value.UINT);
            Assert.True(workspace.Workspace.GetParameter("Flag").Watch.Read(out value) && value.BOOL);

            // The write only changes the workspace. WriteRequest is what sends it to the tag.
            Assert.True(p1.Watch.Write(new ValueUnion { UINT = 500 }));
            await nfc.WriteRequest();
            // The file must equal a freshly built image with P1 at 500 and writtenFromRF at 1, so
            // no other byte may change.
            Assert.Equal(TagImage.Build(p1: 500, writtenFromRF: 1), File.ReadAllBytes(tag));
        }

        [Fact]
        public async System.Threading.Tasks.Task OfflineEdit_IsListedAsAChange_AndWriteSendsItToTheTag()
        {
            var (_, tag) = await OpenTagAndEditP1();
            var changes = new ChangesListViewModel();
            // The edit appears as the one pending change, showing its alias and the entered text.
            Assert.True(SpinWait.SpinUntil(() => changes.Changes.Count == 1, 5000));
            Assert.Equal(("P1", "500"), (changes.Changes[0].Alias, changes.Changes[0].Value));

            changes.Write.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => File.ReadAllBytes(tag).SequenceEqual(TagImage.Build(p1: 500, writtenFromRF: 1)), 5000));
            // A finished write empties the change list.
            Assert.Empty(changes.Changes);
        }

        [Fact]
        public async System.Threading.Tasks.Task OfflineEdit_IsPending_ApplyIsRefusedUntilTheWrite()
        {
            var (nfc, _) = await OpenTagAndEditP1();
            // The edit has to be marked as modified before the apply is tried.
            Assert.True(SpinWait.SpinUntil(() => workspace.Workspace.GetParameter("P1").IsModified, 5000));
            var pumpA = new ConfigurationListView_ElementAdapter("PumpA.stconfiguration", new Configuration(new ConfigurationData("PumpA") { Type = ConfigurationType.Personnal }, workspace.Workspace), ConfigurationType.Personnal);
            // No declines the confirmation, so nothing is applied in either try.
            Dialogs.Answer = DialogResult.No;
            string Apply()
            {
                // Each try clears the recorded messages and returns the first new one.
                Dialogs.Shown.Clear();
                new ConfigurationsListViewModel().ExecuteApply(pumpA);
                Assert.True(SpinWait.SpinUntil(() => Dialogs.Shown.Count > 0, 5000));
                return Dialogs.Shown[0];
            }

            // While P1 is pending, the apply is refused with the apply-or-revert message.
            Assert.EndsWith(ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.PleaseApplyOrRevertChanges, Apply());
            await nfc.WriteRequest();
            // After the write, the apply goes as far as its usual confirmation.
            Assert.Equal(string.Format(ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.ApplyConfigurationRequest, ObvaVex.Commissioning.Resources.CommissioningStrings.Configuration.ToLower()), Apply());
        }

        [Fact]
        public async System.Threading.Tasks.Task EachNfcWrite_ReachesTheTag()
        {
            // the second write shows the NFC popup, a Forms view
            StartForms();
            var (_, tag) = await OpenTag();
            Assert.Null(workspace.SetProfile());
            // The second pass writes after a first write has already finished.
            foreach (ushort p1 in new ushort[] { 500, 600 })
            {
                workspace.SetParameterValue(workspace.ActiveProfile.GetParameter("P1"), p1.ToString());
                var changes = new ChangesListViewModel();
                Assert.True(SpinWait.SpinUntil(() => changes.Changes.Count == 1, 5000));
                changes.Write.Execute(null);
                // Each pass waits until the file holds exactly the image with that pass's P1.
                Assert.True(SpinWait.SpinUntil(() => File.ReadAllBytes(tag).SequenceEqual(TagImage.Build(p1: p1, writtenFromRF: 1)), 5000));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task CancelledApply_IsGivenUpOnTheTag_AndTheWritePagesCancelKeepsItsEditPending()
        {
            // the NFC popup is a Forms view; the tag is taken away, so that each write waits in the popup
            StartForms();
            var (nfc, tag) = await OpenTag();
            Assert.Null(workspace.SetProfile());
            Assert.True(SpinWait.SpinUntil(() => workspace.ActiveProfile.GetParameter("P1").Value == "300", 5000));
            // Disposing the NFC source takes the tag away, so every write waits in the popup.
            nfc.NFCSource.Dispose();
            IoC.Instance.Register<ObvaVex.Commissioning.Mobile.UI.IMobileNavigator, NavigationTests.RecordingNavigator>(true);
            // The popup's view model is resolved so the test can watch for its cancel action and
            // press it.
            var popup = IoC.Instance.Resolve<NfcPopupViewModel>();

            // PumpB would set P1 to 900 and clear Flag.
            var pumpB = new Configuration(new ConfigurationData("PumpB") { Type = ConfigurationType.Personnal, Parameters = [new ParameterData("P1") { Value = "900" }, new ParameterData("Flag") { Value = "0" }] }, workspace.Workspace);
            Dialogs.Answer = DialogResult.Yes;
            new ConfigurationsListViewModel().ExecuteApply(new ConfigurationListView_ElementAdapter("PumpB.stconfiguration", pumpB, ConfigurationType.Personnal));
            // The popup offers Cancel once the write is waiting for a tag.
            Assert.True(SpinWait.SpinUntil(() => popup.CancelAction != null, 5000));
            popup.OnCancel.Execute(null);
            // The cancelled apply leaves P1 at the tag's 300.
            Assert.Equal("300", workspace.ActiveProfile.GetParameter("P1").Value);

            workspace.SetParameterValue(workspace.ActiveProfile.GetParameter("P2"), "80000");
            var changes = new ChangesListViewModel();
            Assert.True(SpinWait.SpinUntil(() => changes.Changes.Count == 1, 5000));
            changes.Write.Execute(null);
            // Cancelling the write in the popup leaves the P2 edit pending, as the new change list
            // shows.
            popup.OnCancel.Execute(null);
            changes = new ChangesListViewModel();
            Assert.Equal(("P2", "80000"), (changes.Changes.Single().Alias, changes.Changes.Single().Value));

            // A new source over the same file brings the tag back.
            nfc.SetNfcSource(new ObvaVex.Mobile.NFC.File2CF.FileNFCSource(tag));
            changes.Write.Execute(null);
            // Only P2 changes on the tag; PumpB's P1 and Flag are not written.
            Assert.True(SpinWait.SpinUntil(() => File.ReadAllBytes(tag).SequenceEqual(TagImage.Build(p2: 80000, writtenFromRF: 1)), 5000));
        }

        [Fact]
        public async System.Threading.Tasks.Task OfflineEdit_ReadBackBeforeItIsMarked_KeepsThePreEditValueToGiveBack()
        {
            var (nfc, tag) = await OpenTag();
            Assert.Null(workspace.SetProfile());
            Assert.True(SpinWait.SpinUntil(() => workspace.ActiveProfile.GetParameter("P1").Value == "300", 5000));
            Parameter p1 = workspace.Workspace.GetParameter("P1");
            // the wizard reads the value back after its dialog, while the edit runs: here once the value is in the watch, before the edit is marked pending
            System.ComponentModel.PropertyChangedEventHandler readBack = (sender, e) => { if (e.PropertyName == nameof(Parameter.ValueUnion)) p1.Watch.Read(out _); };
            p1.PropertyChanged += readBack;
            workspace.SetParameterValue(workspace.ActiveProfile.GetParameter("P1"), "500");
            // The test waits until the edit has both reached the value and been marked as
            // modified.
            Assert.True(SpinWait.SpinUntil(() => p1.IsModified && p1.ValueUnion?.UINT == 500, 5000));
            p1.PropertyChanged -= readBack;
            // The read-back did not replace the value saved before the edit.
            Assert.Equal((ushort)300, p1.SavedValue?.UINT);

            // the cancel of the wizard's NFC write, then a write of another change
            p1.ValueUnion = p1.SavedValue;
            p1.IsModified = false;
            workspace.SetParameterValue(workspace.ActiveProfile.GetParameter("Flag"), "0");
            Assert.True(SpinWait.SpinUntil(() => workspace.Workspace.GetParameter("Flag").IsModified, 5000));
            await nfc.WriteRequest();
            // The tag gets only the Flag change; P1 keeps its 300.
            Assert.Equal(TagImage.Build(flag: false, writtenFromRF: 1), File.ReadAllBytes(tag));
        }

        [Fact]
        public void NfcSession_AfterADisconnect_ATagHeldOpensTheParameterListAgain()
        {
            AddNfcPackage();
            StartForms();
            // The Screen platform and the app's loading service are registered, and the landing
            // page factory goes back to the connection page, so the full app navigation runs.
            IoC.Instance.Register<IPlatformService, Screen>(true);
            IoC.Instance.Register<ILoadingService, MobileLoadingService>(true);
            MobileWorkspace.LandingViewModelFactory = MasterPageViewModel.ConnectPageViewModelFactory;
            ObvaVex.Commissioning.Mobile.ApplicationConstants.TeraPortalDefaultUrl = ObvaVex.Commissioning.Mobile.ApplicationConstants.TeraPortalDefaultAutoFill = string.Empty;
            // the app's shell, whose pages let go of their view models when they leave the screen
            var shell = (ObvaVex.Commissioning.Mobile.UI.Views.MainMasterDetailPage)IoC.Instance.Resolve<ObvaVex.Commissioning.Mobile.UI.IMobileNavigator>();
            // The page on screen is the current page of the shell's detail NavigationPage.
            Xamarin.Forms.Page Shown() => ((Xamarin.Forms.NavigationPage)shell.Detail).CurrentPage;
            var nfc = IoC.Instance.Resolve<BaseNFCManager>();

            // Appear starts the wait for a tag on the connection page.
            MasterPageViewModel.ConnectPageViewModelFactory().Appear();
            foreach (ushort p1 in new ushort[] { 42, 43 })
            {
                Assert.True(SpinWait.SpinUntil(() => Shown() is ObvaVex.Commissioning.Mobile.UI.Views.ConnectionView, 10000));
                // Each pass uses a new tag file with a different P1, so the check shows that the
                // values come from this pass's tag.
                nfc.SetNfcSource(new ObvaVex.Mobile.NFC.File2CF.FileNFCSource(TagImage.WriteFile(TagImage.Build(p1: p1))));
                nfc.AuthenticateRequest();
                Assert.True(SpinWait.SpinUntil(() => Shown() is ObvaVex.Commissioning.Mobile.UI.Views.VariableListView, 10000));
                // The parameter list shows this pass's value.
                Assert.Equal(p1, workspace.Workspace.GetParameter("P1").ValueUnion?.UINT);
                Dialogs.Answer = DialogResult.Yes;
                // Yes confirms the logout, which leads back to the connection page for the next
                // pass.
                new LogoutViewModel().Logout();
            }
        }

        /// <summary>
        /// Holds the tag to the phone on the connection page (with the app's loading service) until the home page shows or
        /// <paramref name="until"/> holds, 10 s at most; true when the home page showed
        /// </summary>
        private bool HoldTagOnTheConnectionPage(ObvaVex.Mobile.NFC.Contracts.INFCSource tag, Func<bool> until = null, Action<NavigationTests.RecordingNavigator> typePasswords = null)
        {
            StartForms();
            IoC.Instance.Register<IPlatformService, Screen>(true);
            IoC.Instance.Register<ILoadingService, MobileLoadingService>(true);
            IoC.Instance.Register<ObvaVex.Commissioning.Mobile.UI.IMobileNavigator, NavigationTests.RecordingNavigator>(true);
            var home = new ManualResetEventSlim();
            // The home factory records that it was called and returns null, so no home page is
            // built. Dispose puts the saved factory back.
            MasterPageViewModel.HomeViewModelFactory = () => { home.Set(); return null; };
            // The page is kept in the field so that Dispose releases it.
            connection = new ConnectionViewModel();
            connection.Initialize();
            IoC.Instance.Resolve<BaseNFCManager>().SetNfcSource(tag);
            IoC.Instance.Resolve<BaseNFCManager>().AuthenticateRequest();
            // The callback runs on the test thread while the connection flow goes on.
            typePasswords?.Invoke((NavigationTests.RecordingNavigator)IoC.Instance.Resolve<ObvaVex.Commissioning.Mobile.UI.IMobileNavigator>());
            // The result is true only if the home page was requested. If until is met first, the
            // result is false.
            return SpinWait.SpinUntil(() => home.IsSet || until?.Invoke() == true, 10000) && home.IsSet;
        }

        [Fact]
        public async System.Threading.Tasks.Task NfcTag_HeldOnTheConnectionPage_OpensItsWorkspaceWithTheTagsValues_AndEachReadRefreshesThem()
        {
            AddNfcPackage();

            // The connection succeeds with a tag whose P1 is 42.
            Assert.True(HoldTagOnTheConnectionPage(new ObvaVex.Mobile.NFC.File2CF.FileNFCSource(TagImage.WriteFile(TagImage.Build(p1: 42)))));
            Assert.Equal((ushort)42, workspace.Workspace.GetParameter("P1").ValueUnion?.UINT);
            // P2 at 70000 and a set Flag are the other defaults of TagImage.Build.
            Assert.Equal(70000u, workspace.Workspace.GetParameter("P2").ValueUnion?.UDINT);
            Assert.True(workspace.Workspace.GetParameter("Flag").ValueUnion?.BOOL);

            // the device changed its values since: the next read of its tag shows them
            var nfc = IoC.Instance.Resolve<BaseNFCManager>();
            nfc.SetNfcSource(new ObvaVex.Mobile.NFC.File2CF.FileNFCSource(TagImage.WriteFile(TagImage.Build(p1: 43, flag: false))));
            // One ReadRequest on the new source updates the open workspace.
            await nfc.ReadRequest();
            Assert.Equal((ushort)43, workspace.Workspace.GetParameter("P1").ValueUnion?.UINT);
            Assert.False(workspace.Workspace.GetParameter("Flag").ValueUnion?.BOOL);
        }

        [Fact]
        public void ProtectedNfcTag_OpensWithTheRightPassword_AndStaysLockedWithAWrongOne()
        {
            AddNfcPackage();
            // The tag is protected by the password 1234.
            var tag = new ObvaVex.Mobile.NFC.File2CF.FileNFCSource(TagImage.WriteFile(TagImage.Build()), Encoding.UTF8.GetBytes("1234"));
            var shownWithThePage = new System.Collections.Generic.List<string>();

            Assert.True(HoldTagOnTheConnectionPage(tag, typePasswords: navigator =>
            {
                // 0000 is wrong and 1234 is right, so the password page opens twice.
                foreach (string password in new[] { "0000", "1234" })
                {
                    // A password page is open once one page more has been pushed than popped.
                    Assert.True(SpinWait.SpinUntil(() => navigator.Pushed.Count == navigator.Popped.Count + 1, 5000));
                    // The message shown with each page is recorded.
                    shownWithThePage.Add(Dialogs.Shown.Last());
                    var page = Assert.IsType<ObvaVex.Commissioning.Mobile.UI.Views.NFCPasswordCheckView>(navigator.Pushed.Last().View);
                    ((ObvaVex.Commissioning.Mobile.ViewModels.PopUps.NFCPasswordCheckViewModel)page.BindingContext).Password = password;
                }
            }));

            // Both pages came with the blocked message.
            Assert.Equal(Enumerable.Repeat(ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.NFCDeviceBlocked, 2), shownWithThePage);
            // After 1234 the workspace opens with the default 300.
            Assert.Equal((ushort)300, workspace.Workspace.GetParameter("P1").ValueUnion?.UINT);
        }

        [Fact]
        public void NfcTag_WithAWrongDataCrc_EndsInTheCodesMessage_AndWaitsForATagOnceTakenAway()
        {
            AddNfcPackage();
            byte[] image = TagImage.Build();
            // Every bit of one byte near the end of the image is flipped.
            image[image.Length - 17] ^= 0xFF;
            var tag = new ObvaVex.Mobile.NFC.File2CF.FileNFCSource(TagImage.WriteFile(image));
            string wrongCrc = ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.WrongDataCRC;

            // held, the tag is read again after each failure, as the connection page asks for a tag again
            Assert.False(HoldTagOnTheConnectionPage(tag, () => Dialogs.Shown.Count(message => message == wrongCrc) >= 50));
            tag.Dispose();

            var nfc = IoC.Instance.Resolve<BaseNFCManager>();
            // Once the tag is gone, the manager goes back to waiting for authentication, with no
            // workspace open, within 15 s.
            Assert.True(SpinWait.SpinUntil(() => nfc.PendingRequest.Operation == ObvaVex.Commissioning.Mobile.NFC.NFCOperation.Auth && workspace.Workspace?.IsOpen != true, 15000));
            Assert.Equal(wrongCrc, Dialogs.Shown.Last());
        }

        [Fact]
        public void NfcTag_OfAnotherVariableGeometry_IsRetriedWithTheCodesMessage_UntilAMatchingTagIsHeld()
        {
            AddNfcPackage();
            string mismatch = ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.GeometryMatchError;

            // The tag is built with geometry 8, and the failure is retried until the mismatch
            // message has appeared 20 times.
            Assert.False(HoldTagOnTheConnectionPage(new ObvaVex.Mobile.NFC.File2CF.FileNFCSource(TagImage.WriteFile(TagImage.Build(geometry: 8))),
                () => Dialogs.Shown.Count(message => message == mismatch) >= 20));
            // A matching tag replaces it, and the waiting connection flow picks it up without a
            // new authenticate request.
            IoC.Instance.Resolve<BaseNFCManager>().SetNfcSource(new ObvaVex.Mobile.NFC.File2CF.FileNFCSource(TagImage.WriteFile(TagImage.Build(p1: 42))));

            Assert.True(SpinWait.SpinUntil(() => workspace.Workspace?.GetParameter("P1")?.ValueUnion?.UINT == 42, 5000));
            // None of the failed tries ended in the message that the workspace could not be
            // loaded.
            Assert.DoesNotContain(ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.UnableToLoadWorkspace, Dialogs.Shown);
        }

        [Fact]
        public void Search_HidesTheRowsThatDoNotMatch()
        {
            Connect();
            var list = new VariableListViewModel();
            // With no search text, both parameters are listed in name order.
            Assert.Equal(new[] { "Enable", "Setpoint" }, list.FilteredParameters.Select(p => p.Name));

            // a category of Setpoint, then the description of Enable
            workspace.SearchText = "control";
            Assert.Equal(new[] { "Setpoint" }, list.FilteredParameters.Select(p => p.Name));
            // The upper-case text still matches, so the search ignores case.
            workspace.SearchText = "OUTPUT";
            Assert.Equal(new[] { "Enable" }, list.FilteredParameters.Select(p => p.Name));
        }

        [Fact]
        public void ParameterList_LeftAndShownAgain_IsLetGoMeanwhile_AndListsTheChangesOnReturn()
        {
            Connect();
            StartForms();
            IoC.Instance.Register<ObvaVex.Commissioning.Mobile.UI.IMobileNavigator, NavigationTests.RecordingNavigator>(true);
            var navigator = (NavigationTests.RecordingNavigator)IoC.Instance.Resolve<ObvaVex.Commissioning.Mobile.UI.IMobileNavigator>();
            // The page is shown and left, and only a weak reference to it is kept.
            WeakReference ShownAndLeft()
            {
                var page = new VariableListViewModel();
                page.Appear();
                page.Disappear();
                return new WeakReference(page);
            }

            WeakReference left = ShownAndLeft();
            // The recording navigator may still reference what was shown, so its list is cleared
            // before collecting.
            navigator.Pushed.Clear();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The page left earlier can be collected, so nothing else holds it.
            Assert.False(left.IsAlive);

            var list = new VariableListViewModel();
            list.Appear();
            list.Disappear();
            // The search changes while the page is away.
            workspace.SearchText = "control";
            list.Appear();
            // When the page is shown again, it applies the search it missed.
            Assert.Equal(new[] { "Setpoint" }, list.FilteredParameters.Select(p => p.Name));
        }

        [Fact]
        public void FilterButton_ShowsItsText()
        {
            Connect();
            StartForms();
            var page = new ObvaVex.Commissioning.Mobile.UI.Views.VariableListView { BindingContext = new VariableListViewModel() };

            // The page's only Button in its top StackLayout carries the Filters text.
            Assert.Equal(ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.Filters, ((Xamarin.Forms.StackLayout)page.Content).Children.OfType<Xamarin.Forms.Button>().Single().Text);
        }

        [Fact]
        public void ValueChangedOnTheDevice_IsAnnouncedOnTheRow()
        {
            Connect();
            Parameter row = new VariableListViewModel().FilteredParameters.Single(p => p.Name == "Setpoint");
            var announced = new ManualResetEventSlim();
            row.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Parameter.MultistateValue) && row.MultistateValue == "30")
                {
                    announced.Set();
                }
            };

            // 30 as a REAL: its high word in register 201
            device.Slave.Handle([device.Slave.SlaveAddress, 0x06, 0, 201, 0x41, 0xF0]);
            // The row announces the new value within one polling period, waited on for up to 5 s.
            Assert.True(announced.Wait(5000));
        }

        [Fact]
        public void BooleanSwitch_ShowsTrue_AndOneFlipWritesFalse()
        {
            Connect();
            StartForms();
            var list = new VariableListViewModel();
            var page = new ObvaVex.Commissioning.Mobile.UI.Views.VariableListView { BindingContext = list };
            // One row is built from the list's ItemTemplate and bound to Enable.
            var row = (Xamarin.Forms.View)((Xamarin.Forms.StackLayout)page.Content).Children.OfType<Xamarin.Forms.CollectionView>().Single().ItemTemplate.CreateContent();
            row.BindingContext = list.FilteredParameters.Single(p => p.Name == "Enable");
            var toggle = ((Xamarin.Forms.Grid)row).Children.OfType<Xamarin.Forms.Switch>().Single();
            // Enable reads 1 from register 202, so the switch is on.
            Assert.True(toggle.IsToggled);

            toggle.IsToggled = false;
            // The flip clears bit 0 of register 202.
            Assert.True(SpinWait.SpinUntil(() => (device.Slave.GetRegister(202) & 1) == 0, 5000));
        }

        [Fact]
        public void BooleanValueDialog_OpensOnForTrue_AndSwitchedOffOkWritesFalse()
        {
            Connect();
            StartForms();
            Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.ContentPage();
            // The app's PopupService is used, so selecting a row opens the real dialog view.
            IoC.Instance.Register<IPopupService, PopupService>(true);
            var list = new VariableListViewModel();
            // Selecting Enable opens its edit dialog.
            list.SelectedParameter = list.FilteredParameters.Single(p => p.Name == "Enable");
            Assert.True(SpinWait.SpinUntil(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault() is ObvaVex.Commissioning.Mobile.UI.Views.CustomParameterDialogView, 5000));
            var dialog = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last();
            var toggle = dialog.Descendants().OfType<Xamarin.Forms.Switch>().Single();
            Assert.True(toggle.IsToggled);

            toggle.IsToggled = false;
            ((Xamarin.Forms.IButtonController)dialog.Descendants().OfType<Xamarin.Forms.Button>().Single(b => b.Text == ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.Ok)).SendClicked();
            // Ok writes false, which clears bit 0 of register 202.
            Assert.True(SpinWait.SpinUntil(() => (device.Slave.GetRegister(202) & 1) == 0, 5000));
        }

        [Fact]
        public void ConfigurationEdit_ChangesTheConfigurationFile_AndNotTheDevice()
        {
            Connect();
            Assert.True(workspace.SaveCloudConfigurationSilent("Mine"));
            string path = Path.Combine(workspace.PersonalPaths.ConfigurationsFolder, "Mine.stconfiguration");
            var configuration = workspace.LoadConfiguration(path);
            // The list edits the loaded configuration, not the device.
            var list = new VariableListViewModel { CurrentConfiguration = configuration };
            // This fills the rows from the configuration.
            workspace.ProcessParametersOperation(null);
            Parameter row = list.FilteredParameters.Single(p => p.Name == "Setpoint");
            // The file holds the 21.5 saved from the device.
            Assert.Equal("21.5", row.MultistateValue);

            workspace.SetParameterValue(row, "42");
            var changes = new ChangesListViewModel { CurrentConfiguration = configuration };
            Assert.True(SpinWait.SpinUntil(() => changes.Changes.Count == 1, 5000));
            changes.Write.Execute(null);

            // The write saves 42 into the file and clears the change.
            Assert.Equal("42", workspace.LoadConfiguration(path).Parameters["Setpoint"]);
            Assert.Empty(changes.Changes);
            // Register 201 still holds 0x41AC, the high word of 21.5f (0x41AC0000), so the device
            // was left alone.
            Assert.Equal(0x41AC, device.Slave.GetRegister(201));
        }

        [Fact]
        public void ConfigurationEdit_SwitchToggledOffAndOnAgain_IsSavedOn()
        {
            Connect();
            StartForms();
            Assert.True(workspace.SaveCloudConfigurationSilent("Mine"));
            string path = Path.Combine(workspace.PersonalPaths.ConfigurationsFolder, "Mine.stconfiguration");
            var list = new VariableListViewModel { CurrentConfiguration = workspace.LoadConfiguration(path) };
            var page = new ObvaVex.Commissioning.Mobile.UI.Views.VariableListView { BindingContext = list };
            var row = (Xamarin.Forms.View)((Xamarin.Forms.StackLayout)page.Content).Children.OfType<Xamarin.Forms.CollectionView>().Single().ItemTemplate.CreateContent();
            Parameter enable = list.FilteredParameters.Single(p => p.Name == "Enable");
            row.BindingContext = enable;
            var toggle = ((Xamarin.Forms.Grid)row).Children.OfType<Xamarin.Forms.Switch>().Single();

            // SetValueFromRenderer changes the switch the way a user's tap does.
            toggle.SetValueFromRenderer(Xamarin.Forms.Switch.IsToggledProperty, false);
            Assert.True(SpinWait.SpinUntil(() => !enable.BoolValue, 5000));
            toggle.SetValueFromRenderer(Xamarin.Forms.Switch.IsToggledProperty, true);
            Assert.True(SpinWait.SpinUntil(() => enable.BoolValue, 5000));
            // The write runs after the switch has gone off and on again.
            new ChangesListViewModel { CurrentConfiguration = list.CurrentConfiguration }.Write.Execute(null);

            // The file stores the final state as 1.
            Assert.Equal("1", workspace.LoadConfiguration(path).Parameters["Enable"]);
        }

        [Fact]
        public void CloneMachine_SavesTheDeviceValuesInAStcloneFile()
        {
            Connect();
            // The clone is saved as Machine.stclone in the personal configurations folder.
            workspace.SaveCloneConfiguration("Machine");

            var clone = ObvaVex.Commissioning.DataModels.ConfigurationData.Load(Path.Combine(workspace.PersonalPaths.ConfigurationsFolder, "Machine.stclone"));
            // The pairs are sorted by name, as the clone's order is not fixed.
            Assert.Equal(new[] { ("Enable", "1"), ("Setpoint", "21.5") }, clone.Parameters.Select(p => (p.Name, p.Value)).OrderBy(p => p.Name));
            // The clone records the workspace's application Guid and version.
            Assert.Equal((workspace.Workspace.Info.Guid, workspace.Workspace.Info.Version), (clone.Info.Guid, clone.Info.Version));
            Assert.Contains(ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.Saved, Dialogs.Shown);
        }

        [Fact]
        public async System.Threading.Tasks.Task LocalServer_AnswersTheWebServicesOfTheDynamicUI()
        {
            Connect();
            // The app's device info and parameter edit services answer the posts.
            IoC.Instance.Register<ObvaVex.Commissioning.Mobile.Services.Atvise.BaseDeviceInfoService, ObvaVex.Commissioning.Mobile.Services.Atvise.DeviceInfoService>(true);
            IoC.Instance.Register<ObvaVex.Commissioning.Mobile.Services.Atvise.BaseEditParameterService, ObvaVex.Commissioning.Mobile.Services.Atvise.EditParameterService>(true);
            IoC.Instance.Register<ObvaVex.Commissioning.WebServices.LocalServersManager>(true);
            var server = IoC.Instance.Resolve<ObvaVex.Commissioning.WebServices.LocalServersManager>();
            server.StartListen();
            using var client = new System.Net.Http.HttpClient();
            client.DefaultRequestHeaders.ConnectionClose = true;
            System.Net.Http.HttpResponseMessage Post(string service, string json) =>
                client.PostAsync(server.BaseUrl + "services/" + service, new System.Net.Http.StringContent(json)).Result;

            JsonArray info = JsonNode.Parse(await Post("DeviceInfo", "").Content.ReadAsStringAsync()).AsArray();
            // One line of the device info carries the project version.
            Assert.Contains(info, line => (string)line["value"] == workspace.ProjectVersion);

            var edited = Post("EditParameter", "{\"name\":\"Setpoint\",\"value\":\"30\"}");
            // A successful edit echoes the request body.
            Assert.Equal("{\"name\":\"Setpoint\",\"value\":\"30\"}", await edited.Content.ReadAsStringAsync());
            Assert.Equal(30f, BitConverter.ToSingle(BitConverter.GetBytes((uint)(device.Slave.GetRegister(200) | device.Slave.GetRegister(201) << 16))));
            // An unknown parameter name gives 400.
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, Post("EditParameter", "{\"name\":\"Nothing\",\"value\":\"1\"}").StatusCode);
            var beyond = Post("EditParameter", "{\"name\":\"Setpoint\",\"value\":\"500\"}");
            // 500 is outside Setpoint's range of 0 to 100, so the reply is 400 with the error
            // text.
            Assert.Equal((System.Net.HttpStatusCode.BadRequest, "{\"error\":\"500 is out of range [0;100]\"}"), (beyond.StatusCode, await beyond.Content.ReadAsStringAsync()));
            // The refused edit leaves the device at 30.
            Assert.Equal(30f, BitConverter.ToSingle(BitConverter.GetBytes((uint)(device.Slave.GetRegister(200) | device.Slave.GetRegister(201) << 16))));
            server.StopListen();
        }

        /// <summary>The phone at a start: the app's version, no network.</summary>
        private class StartedPhone : OfflinePlatform, IPlatformService
        {
            /// <summary>
            /// AssemblyVersion is not virtual in OfflinePlatform, so this class implements
            /// IPlatformService again and maps only this member to 1.0.0.
            /// </summary>
            string IPlatformService.AssemblyVersion => "1.0.0";
        }

        /// <summary>Keeps the messages shown.</summary>
        public class Dialogs : ScriptedDialogs, IDialogService
        {
            /// <summary>
            /// Static, so it collects across every instance and is cleared by StartApp and by
            /// tests.
            /// </summary>
            public static readonly System.Collections.Generic.List<string> Shown = new System.Collections.Generic.List<string>();
            /// <summary>The answer to the messages, and the item picked from a list.</summary>
            public static DialogResult Answer;
            /// <summary>
            /// The text returned by every SelectInput.
            /// </summary>
            public static string Pick;
            /// <summary>
            /// Records the message and returns the scripted answer. Re-implementing IDialogService
            /// lets these three members replace the inherited ones.
            /// </summary>
            DialogResult IDialogService.ShowMessage(DialogMessageSettings settings) { Shown.Add(settings.Message); return Answer; }
            /// <summary>
            /// The same single pick for any list.
            /// </summary>
            string[] IDialogService.SelectInput(DialogInputSettings settings) => new[] { Pick };
            /// <summary>
            /// Asynchronous messages are recorded the same way but need no answer.
            /// </summary>
            void IDialogService.ShowMessageAsync(DialogMessageSettings settings, int timeoutMilliseconds) => Shown.Add(settings.Message);
        }

        /// <summary>The colours of the exported reports.</summary>
        public class ExportColors : ObvaVex.Commissioning.Contracts.IResourcesDictionaryService
        {
            /// <summary>
            /// Every colour key gets black.
            /// </summary>
            public object Get(string key) => "#000000";
            /// <summary>
            /// Changes are refused.
            /// </summary>
            public bool Set(string key, object value) => false;
        }
    }
}
