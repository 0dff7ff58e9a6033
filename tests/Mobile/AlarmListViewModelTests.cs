using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.DeviceStandIn;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.Services;
using ObvaVex.Tests.Nfc;
using ObvaVex.Tests.Workspace;
using Xunit;
using static ObvaVex.Communication.CommMasterTypes;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>The alarm page of a device on Wi-Fi (the device stand-in with an alarm raised): active alarms, then the history.</summary>
    [Collection("Workspace")]
    public class AlarmListViewModelTests
    {
        [Fact]
        public void AlarmPage_ListsTheRaisedAlarm_ThenTheHistoryOnItsTab()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            JsonNode info = JsonNode.Parse(File.ReadAllText(Path.Combine("Data", "Commissioning.stc")));
            info["Layouts"] = JsonNode.Parse("[{\"Type\":\"Parameters\",\"Name\":\"Parameters\",\"Parameters\":[{\"Name\":\"Setpoint\",\"Offset\":400},{\"Name\":\"Enable\",\"Offset\":404},{\"Name\":\"AlarmLog1_Code\",\"Offset\":406}]}]");
            byte[] stc = Encoding.UTF8.GetBytes(info.ToJsonString());
            JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "device.json")));
            data["files"]["21"] = Convert.ToBase64String([(byte)(stc.Length >> 8), (byte)stc.Length, .. stc]);
            data["holdingRegisters"]["200"] = new JsonArray(0, 0, 1, 7);
            File.WriteAllText(Path.Combine(folder, "device.json"), data.ToJsonString());
            using var device = new DeviceServer(new DeviceSlave(Path.Combine(folder, "device.json")));
            device.Start();
            CommissioningConstants.ApplicationDataDir = folder;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("en-US");
            Xamarin.Essentials.Platform.Init(new Android.App.Activity(), null);
            ObvaVex.Commissioning.Mobile.ApplicationConstants.ContentManagerApp = "applica";
            IoC.Instance.Register<IPlatformService, OfflinePlatform>(true);
            IoC.Instance.Register<IDialogService, MobileWorkspaceTests.Dialogs>(true);
            IoC.Instance.Register<ILoadingService, ImmediateLoading>(true);
            IoC.Instance.Register<IDispatcherService, CallerThreadDispatcher>(true);
            Environment.SetEnvironmentVariable("OBVAVEX_SETTINGS_FILE", Path.Combine(folder, "Settings.json"));
            IoC.Instance.Register<IRegistryService, MobileSettingsService>(true);
            IoC.Instance.Register<ITargetsManager, TargetsManager>(true);
            IoC.Instance.Register<LanguageService, LanguageServiceTests.ItalianPhone>(true);
            IoC.Instance.Register<BaseNFCManager, TestNFCManager>(true);
            IoC.Instance.Register<MobileWorkspace>(true);
            IoC.Instance.Register<WorkspaceDesignerViewModel, MobileWorkspace>(true);
            var workspace = (MobileWorkspace)IoC.Instance.Resolve<WorkspaceDesignerViewModel>();
            var paths = new ObvaVex.Utils.WorkspacePathsProvider { AppFolder = CommissioningConstants.CloudCacheDir };
            paths.SetProductPath("6f1c2a9e-3b7d-4c1e-9a55-0d2e4b8f7a10", "5b1e3c2a-0d4f-4a8e-9c1b-2f6d7e8a9b10", "1.0", "MC-0001");
            Directory.CreateDirectory(paths.ProductPath);
            ZipFile.CreateFromDirectory(Path.Combine("Data", "SamplePackage"), paths.VersionFolder + ".zip", CompressionLevel.Fastest, true);
            File.Copy(Path.Combine("Data", "package.xml"), paths.PackageInfoFilePath);
            var loaded = new ManualResetEventSlim();
            workspace.LoadCompleted += (sender, e) => loaded.Set();
            RuntimeTarget target = workspace.TargetsManager.GetOrAddTarget("wifi", true);
            target.CommunicationType = CommTypes.cmtTCP;
            Assert.True(target.Connect(new CommChannelTcp { TcpConfig = new TcpCfg { HostName = "127.0.0.1", HostPort = device.TcpPort } }, string.Empty));
            Assert.True(loaded.Wait(10000));
            workspace.Workspace.GetParameter("AlarmLog1_Code").Watch.Read(out _);
            var page = new AlarmListViewModel();
            int shownTab = -1;
            page.TabChanged += (sender, e) => shownTab = ((AlarmListViewModel.TabChangedEventArgs)e).TabIndex;

            page.Initialize();
            Assert.Equal("AlarmLog1_Code", Assert.Single(page.Alarms).AlarmName);
            page.SelectTab.Execute("1");

            Assert.Equal(1, shownTab);
            Assert.Equal(workspace.LoadAlarmsDataHistory().ConvertAll(a => a.AlarmCode), page.Alarms.ConvertAll(a => a.AlarmCode));
            workspace.Close(false).Wait();
        }
    }
}
