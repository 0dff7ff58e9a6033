using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.DeviceStandIn;
using ObvaVex.Targeting;
using ObvaVex.Tests.Cloud;
using ObvaVex.Tests.Targeting;
using ObvaVex.Tests.Workspace;
using Plugin.BluetoothLE;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    [Collection("Workspace")]
    public class ConnectionViewModelTests
    {
        /// <summary>Answers the password prompts with the queued passwords, then cancels; records the messages.</summary>
        public class PasswordDialogs : ScriptedDialogs, IDialogService
        {
            /// <summary>
            /// The queue is static, so the instance the container creates reads the same queue the
            /// test fills. Once the queue is empty, RequestInput returns null, which ends the
            /// prompting as a cancel.
            /// </summary>
            public static readonly Queue<string> Answers = new Queue<string>();
            public static readonly List<string> Shown = new List<string>();
            string IDialogService.RequestInput(DialogInputSettings settings) => Answers.Count > 0 ? Answers.Dequeue() : null;
            /// <summary>
            /// Every message is kept in order and answered with Ok.
            /// </summary>
            DialogResult IDialogService.ShowMessage(DialogMessageSettings settings) { Shown.Add(settings.Message); return DialogResult.Ok; }
        }

        [Fact]
        public void BleAuth_TriesTheDevicePasswordThenTheDefaultThenAsksUntilCancelled()
        {
            IoC.Instance.Register<IRegistryService, MemoryRegistry>(true);
            IoC.Instance.Register<IDialogService, PasswordDialogs>(true);
            // BleAuth is private, so it is bound to a new view model as a delegate. The delegate
            // takes the device id and a check that returns whether the device accepts a password.
            var bleAuth = typeof(ConnectionViewModel).GetMethod("BleAuth", BindingFlags.NonPublic | BindingFlags.Instance)
                .CreateDelegate<Func<Guid, Func<string, bool>, bool>>(new ConnectionViewModel());
            Guid device = Guid.NewGuid();
            var tried = new List<string>();
            // Builds a check that records each password tried and accepts only the given one.
            Func<string, bool> DeviceAccepting(string password) => s => { tried.Add(s); return s == password; };

            PasswordDialogs.Answers.Enqueue("wrong");
            PasswordDialogs.Answers.Enqueue("secret");
            Assert.True(bleAuth(device, DeviceAccepting("secret")));
            // With nothing remembered for the device, 12345678 is tried first, then the queued
            // answers in order. Only the rejected typed password shows WrongPassword; the failed
            // 12345678 shows nothing.
            Assert.Equal(new[] { "12345678", "wrong", "secret" }, tried);
            Assert.Equal(new[] { ApplicaStrings.WrongPassword }, PasswordDialogs.Shown);

            tried.Clear();
            Assert.True(bleAuth(device, DeviceAccepting("secret")));
            // The accepted password is remembered for this device, so the second call tries it
            // first and stops there.
            Assert.Equal(new[] { "secret" }, tried);

            tried.Clear();
            Assert.False(bleAuth(device, DeviceAccepting("other")));
            // Now the device wants a different password: the remembered one fails, then 12345678
            // fails, and the empty queue cancels the prompt, so BleAuth returns false.
            Assert.Equal(new[] { "secret", "12345678" }, tried);
        }

        [Fact]
        public void AppVersion_ComparedWithTheMinimum_WeighsTheBuildBeforeTheRevision()
        {
            // CompareVersion is private too; the delegate takes the two version strings and
            // returns a signed result.
            var compareVersion = typeof(ConnectionViewModel).GetMethod("CompareVersion", BindingFlags.NonPublic | BindingFlags.Instance)
                .CreateDelegate<Func<string, string, int>>(new ConnectionViewModel());

            Assert.True(compareVersion("1.2.3.0", "1.2.2.9") > 0);
            Assert.True(compareVersion("1.2.2.9", "1.2.3.0") < 0);
            // With the first three parts equal, the fourth decides: 1 against 0.
            Assert.True(compareVersion("1.2.3.1", "1.2.3.0") > 0);
        }
    }

    /// <summary>
    /// A standard device (the device stand-in, hwCode 434) connected over BLE from the connection page: its identity
    /// fills DeviceInfo, and the logs downloaded on connect are stored and found under its serial
    /// </summary>
    [Collection("Workspace")]
    public sealed class StandardDeviceConnectionTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly DeviceServer device;
        private readonly MobileWorkspace workspace;
        private readonly ConnectionViewModel connection;
        /// <summary>
        /// The home factory is saved here because the constructor replaces this static and Dispose
        /// must put it back.
        /// </summary>
        private readonly Func<ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses.BaseMobileNavigableViewModel> home = MasterPageViewModel.HomeViewModelFactory;

        /// <summary>Settings that keep the keys asked for.</summary>
        public class AskedSettings : MobileSettingsService, IRegistryService
        {
            /// <summary>
            /// A ConcurrentBag is used because keys are added by the app's code while the test
            /// polls Contains.
            /// </summary>
            public static readonly ConcurrentBag<string> Asked = new ConcurrentBag<string>();
            /// <summary>
            /// Records the key, then answers from the base settings, so the test can wait for a key
            /// that the connection code reads.
            /// </summary>
            bool IRegistryService.TryGetValue<T>(string key, out T value, T defaultValue) { Asked.Add(key); return TryGetValue(key, out value, defaultValue); }
        }

        public StandardDeviceConnectionTests()
        {
            // the device: the sample application with an event log, whose two samples (two minutes and one minute ago) are in the log file
            byte[] logs = TargetingTests.BuildLogMemory(out CommissioningInfo info, (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 120);
            CommissioningInfo sample = CommissioningInfo.Load(Path.Combine("Data", "Commissioning.stc"));
            info.Info = sample.Info;
            // The sample's parameters come first, followed by those that BuildLogMemory returned.
            info.Parameters = sample.Parameters.Concat(info.Parameters).ToArray();
            byte[] stc = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(info));
            JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "device.json")));
            // File 21 holds the JSON with its length in front as two bytes, high byte first; a
            // 300-byte file, for example, starts with 0x01 then 0x2C.
            data["files"]["21"] = Convert.ToBase64String([(byte)(stc.Length >> 8), (byte)stc.Length, .. stc]);
            data["files"]["1000"] = Convert.ToBase64String(logs);
            string dataFile = Path.Combine(folder, "device.json");
            File.WriteAllText(dataFile, data.ToJsonString());
            device = new DeviceServer(new DeviceSlave(dataFile));
            device.Start();
            // advertised as an ACU (type 2)
            Environment.SetEnvironmentVariable("OBVAVEX_BLE_DEVICES", $"Stand-in=127.0.0.1:{device.RtuPort}:2");

            // the app, its package with a data page; logs are downloaded on connect and offered to be sent
            workspace = MobileWorkspaceTests.StartApp<AskedSettings>(folder);
            // The started app leaves exactly one package zip in the cloud cache, and a data.ini
            // entry is added to that zip.
            string package = Directory.GetFiles(CommissioningConstants.CloudCacheDir, "*.zip", SearchOption.AllDirectories).Single();
            // The writer is disposed before the archive, so its text is flushed into the entry
            // before Update mode writes the zip back when the archive is disposed.
            using (ZipArchive zip = ZipFile.Open(package, ZipArchiveMode.Update))
            using (var writer = new StreamWriter(zip.CreateEntry("SamplePackage/data-presentation/data.ini").Open()))
            {
                // One graph preset, Temps, whose entry a reads the variable T from the log
                // Temperatures.
                writer.Write("[Temps]\ntype=graph\na.log=Temperatures\na.vars=T\n");
            }
            CommissioningConstants.ApplicationDir = folder;
            IoC.Instance.Register<ILogsDbService, LogsDatabase>(true);
            // Both settings are turned on so the connect path downloads the logs and then asks
            // whether to send them, which the first test waits for.
            IoC.Instance.Resolve<IRegistryService>().TrySetValue("LogMgmtDownloadOnConnection", true);
            IoC.Instance.Resolve<IRegistryService>().TrySetValue("LogMgmtAskSendLogsOnConnection", true);
            ApplicationConstants.DataSupport = true;
            MasterPageViewModel.HomeViewModelFactory = () => null;

            connection = new ConnectionViewModel();
            connection.Initialize();
            connection.PageIndex = 1;
        }

        public void Dispose()
        {
            // Disconnects before the device server is disposed, then restores the statics that the
            // constructor changed.
            workspace.TargetsManager.ActiveTarget?.Disconnect();
            connection.Release();
            device.Dispose();
            ApplicationConstants.DataSupport = false;
            MasterPageViewModel.HomeViewModelFactory = home;
            MobileWorkspace.LandingViewModelFactory = MasterPageViewModel.ConnectPageViewModelFactory;
        }

        [Fact]
        public void BleConnect_FillsTheDeviceIdentity_ShowsTheDataEntry_AndFindsTheLogsDownloadedOnConnect()
        {
            var loaded = new ManualResetEventSlim();
            workspace.LoadCompleted += (sender, e) => loaded.Set();

            // Blocks until the scan yields its first advertisement, the only configured device,
            // and selects it.
            connection.CmdSelectBLEDevice.Execute(CrossBleAdapter.Current.Scan().Take(1).Wait());

            Assert.True(loaded.Wait(10000), string.Join("|", MobileWorkspaceTests.Dialogs.Shown));
            Assert.Equal(("0000000000001234", "1.2.3", "1.1.1"), (workspace.DeviceInfo.SerialNumber, workspace.DeviceInfo.FirmwareVersion, workspace.DeviceInfo.BootloaderVersion));
            // the connection page's handler of the load goes on to the device's registration
            Assert.True(SpinWait.SpinUntil(() => AskedSettings.Asked.Contains(RegistryKeys.GetProductKey("AskRegisterDevice", "0000000000001234")), 5000));
            // A fresh master page lists the unit data entry once DataSupport is on and the device
            // is connected.
            Assert.Contains(ApplicaStrings.LogFeatureUnitData, new MasterPageViewModel().MasterPageItems.Select(item => item.Title));

            // the data page finds the two samples of both variables, and the logs of the export period are offered to be sent
            Assert.Equal(4, workspace.LogItems.Count);
            Assert.True(SpinWait.SpinUntil(() => MobileWorkspaceTests.Dialogs.Shown.Contains(ApplicaStrings.LogFeatureAskToSendExport), 5000));
        }

        [Fact]
        public void BleConnect_ToADeviceNotAnsweringTheNode_ClosesTheChannel_SoTheNextPickConnects()
        {
            // a second device at node 5: the node 1 asked of an ACU gets no answer
            JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "device.json")));
            data["slaveAddress"] = 5;
            File.WriteAllText(Path.Combine(folder, "node5.json"), data.ToJsonString());
            using var atNode5 = new DeviceServer(new DeviceSlave(Path.Combine(folder, "node5.json")));
            atNode5.Start();
            // Devices in the variable are separated by ';' and written as name=host:port:type, so
            // the scan finds both.
            Environment.SetEnvironmentVariable("OBVAVEX_BLE_DEVICES", $"Node 5=127.0.0.1:{atNode5.RtuPort}:2;Stand-in=127.0.0.1:{device.RtuPort}:2");
            IList<IScanResult> found = CrossBleAdapter.Current.Scan().Take(2).ToList().Wait();
            var loaded = new ManualResetEventSlim();
            workspace.LoadCompleted += (sender, e) => loaded.Set();

            connection.CmdSelectBLEDevice.Execute(found.Single(result => result.AdvertisementData.LocalName == "Node 5"));
            connection.CmdSelectBLEDevice.Execute(found.Single(result => result.AdvertisementData.LocalName == "Stand-in"));

            // no "Disconnect from the device?" for a channel left open
            Assert.True(loaded.Wait(10000), string.Join("|", MobileWorkspaceTests.Dialogs.Shown));
        }
    }
}
