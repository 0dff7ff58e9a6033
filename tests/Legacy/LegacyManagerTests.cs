/*
 * Runs LegacyManager and a mobile workspace against a device server on loopback whose device.json
 * data is edited per test. The first test builds file 11 from raw blocks carrying commissioning
 * info and a deflated tar of languages. The second uses report sections for a device with no
 * commissioning info, whose parameters come from a .2cf inside a package zip. A static temporary
 * folder acts as the platform data folder: it is created in the constructor and deleted in
 * Dispose, which also resets a shared static factory.
 */
using System;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.DeviceStandIn;
using ObvaVex.Targeting;
using ObvaVex.Tests.Workspace;
using ObvaVex.Utils;
using Xunit;

namespace ObvaVex.Tests.Legacy
{
    /// <summary>
    /// The legacy manager reading the files of a legacy device (the device stand-in on loopback)
    /// </summary>
    [Collection("Workspace")]
    public sealed class LegacyManagerTests : IDisposable
    {
        /// <summary>
        /// Static because TempPlatform, created by IoC, has no instance to read the folder from.
        /// The constructor recreates it after the previous test's Dispose deleted it.
        /// </summary>
        private static readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private DeviceServer device;

        /// <summary>Platform whose data folder is a temporary folder (the file cache goes there).</summary>
        private class TempPlatform : ObvaVex.Tests.Workspace.OfflinePlatform, IPlatformService
        {
            /// <summary>
            /// new hides the base property. Because TempPlatform re-declares IPlatformService,
            /// calls through the interface get this temporary folder.
            /// </summary>
            public new string ApplicationDataDirectory => folder;
        }

        public LegacyManagerTests() => Directory.CreateDirectory(folder);

        public void Dispose()
        {
            device?.Dispose();
            Directory.Delete(folder, true);
            // LandingViewModelFactory is a static shared across the collection; it is set back to
            // the connect page factory.
            MobileWorkspace.LandingViewModelFactory = MasterPageViewModel.ConnectPageViewModelFactory;
        }

        /// <summary>A data block of the device file: the 20 byte header, then the data.</summary>
        private static byte[] Block(byte fileType, byte compression, byte[] data, ulong id) =>
            [fileType, compression, 0, 0, .. BitConverter.GetBytes((uint)data.Length), .. BitConverter.GetBytes(0u), .. BitConverter.GetBytes(id), .. data];

        [Fact]
        public void ReadsCommissioningInfoAndEmbeddedLanguage()
        {
            // file 11: the commissioning info (odd size, stored, then a pad byte), then the languages (a deflated tar)
            byte[] info = Encoding.UTF8.GetBytes("{\"Info\":{\"Name\":\"pCO\"}}");
            var tar = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the writer is disposed; disposing is
            // what writes the tar's closing records.
            using (var writer = new TarWriter(tar, TarEntryFormat.Ustar, true))
            {
                byte[] language = Encoding.UTF8.GetBytes("<LanguageData><Name>?</Name><Values><LanguageValue Name=\"Setpoint\">Setpoint</LanguageValue></Values></LanguageData>");
                writer.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, "EN") { DataStream = new MemoryStream(language) });
            }
            var deflated = new MemoryStream();
            // Disposing the DeflateStream flushes the compressed data, and leaveOpen lets
            // deflated.ToArray() read it afterwards.
            using (var deflate = new DeflateStream(deflated, CompressionMode.Compress, true))
            {
                deflate.Write(tar.ToArray());
            }
            // The info JSON is 23 bytes, so the pad byte after its block is really exercised.
            Assert.Equal(1, info.Length % 2);
            // The first block is 20 header bytes plus 23 data bytes, which is 43; the zero byte
            // makes 44. The second block then follows with type 1, compression 1, the deflated tar
            // and id 2.
            byte[] file = [.. Block(0, 0, info, 1), 0, .. Block(1, 1, deflated.ToArray(), 2)];

            JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "device.json")));
            // Only file 11 of the device data is replaced, with the built bytes as base64; the
            // rest of device.json stays as loaded.
            data["files"]["11"] = Convert.ToBase64String(file);
            string dataFile = Path.Combine(folder, "device.json");
            File.WriteAllText(dataFile, data.ToJsonString());
            device = new DeviceServer(new DeviceSlave(dataFile));
            device.Start();
            // Registered before the manager is created, so its file cache goes to the temporary
            // folder.
            IoC.Instance.Register<IPlatformService, TempPlatform>(true);

            var manager = new LegacyManager();
            Assert.Equal(Err.OK, manager.Connect(new CommChannelTcp { TcpConfig = new TcpCfg { HostName = "127.0.0.1", HostPort = device.TcpPort } }));

            // A null result comes with the single EN language taken from the tar entry.
            Assert.Null(manager.GetLanguageData(out LanguageData[] languages, 1));
            LanguageData english = Assert.Single(languages);
            Assert.Equal("EN", english.Name);
            Assert.Equal("Setpoint", english.Values.Single(v => v.Name == "Setpoint").Text);

            Assert.Null(manager.GetCommissioningInfo(out CommissioningInfo commissioningInfo, 1));
            Assert.Equal("pCO", commissioningInfo.Info.Name);
            manager.Disconnect();
        }

        [Fact]
        public void Pco2cfLayout_SignedWord_TakesAValueOfSixteenBits()
        {
            // a pCO device: its report names the application (an Applica section with layout 7 of Crc 00000C1D) and a pCO section;
            // no commissioning info in file 11, so the .2cf of the package gives the parameters: Offset, a signed word within -1000..1000
            const string oem = "6f1c2a9e-3b7d-4c1e-9a55-0d2e4b8f7a10", project = "5b1e3c2a-0d4f-4a8e-9c1b-2f6d7e8a9b10";
            JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "device.json")));
            byte[] applica = [94, 1, 1, .. Guid.Parse(project).ToByteArray(true), 1, 0, 0, 0, .. Guid.Parse(oem).ToByteArray(true),
                .. Encoding.UTF8.GetBytes("MC-0001".PadRight(16, '\0')), .. new byte[32], 0, 7, 0, 0, 0x0C, 0x1D, 0];
            data["reportSlaveId"]["sections"] = new JsonArray(Convert.ToBase64String(applica), Convert.ToBase64String([31, 4, 1, .. new byte[28]]));
            // Open starts the device server from the edited data and hands it back through device,
            // so Dispose stops it.
            MobileWorkspace workspace = MobileWorkspaceTests.Open(folder, new JsonObject(), data, null, out device);
            // The paths provider, rooted at the cloud cache folder, computes where the package zip
            // and package.xml for this oem, project, version and machine code must go.
            var paths = new WorkspacePathsProvider { AppFolder = CommissioningConstants.CloudCacheDir };
            paths.SetProductPath(oem, project, "1.0.0", "MC-0001");
            // The .2cf entry sits at Pco/memory-layout in the zip; its Port Id 7 and Crc 00000C1D
            // match the layout the report names.
            using (ZipArchive zip = ZipFile.Open(paths.VersionFolder + ".zip", ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("Pco/memory-layout/Device.2cf").Open()))
            {
                writer.Write("<File2CF><Device HWType=\"pCO5+\" FWVer=\"3.2\" /><Port Id=\"7\" Crc=\"00000C1D\">" +
                    "<Variable Name=\"Offset\" Index=\"5\" Type=\"UInteger16\" Dimension=\"16\" RW=\"ReadWrite\" Signed=\"true\" Min=\"-1000\" Max=\"1000\" /></Port></File2CF>");
            }
            File.Copy(Path.Combine("Data", "package.xml"), paths.PackageInfoFilePath);

            var loaded = new ManualResetEventSlim();
            // The handler is attached before the load starts, so completion cannot be missed.
            workspace.LoadCompleted += (sender, e) => loaded.Set();
            var channel = new CommChannelTcp { TcpConfig = new TcpCfg { HostName = "127.0.0.1", HostPort = device.TcpPort } };
            Assert.Equal(Err.OK, workspace.LegacyManager.Connect(channel));
            workspace.LoadWorkspaceModbus(channel, true, false, false, workspace.GetReportSlaveID(channel, 1));
            // The load completes in the background. On timeout the message lists the dialogs
            // shown, which is where load errors surface.
            Assert.True(loaded.Wait(10000), string.Join("|", MobileWorkspaceTests.Dialogs.Shown));

            // as the value dialog checks a value typed
            Assert.True(ParametersHelpers.IsValidValueForVariable(workspace.ActiveProfile.GetParameter("Offset"), "-300", true, out string error), error);
            workspace.LegacyManager.Disconnect();
        }
    }
}
