using System;
using System.Formats.Tar;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.DeviceStandIn;
using ObvaVex.Targeting;
using Xunit;

namespace ObvaVex.Tests.Legacy
{
    /// <summary>
    /// The legacy manager reading the files of a legacy device (the device stand-in on loopback)
    /// </summary>
    [Collection("Workspace")]
    public sealed class LegacyManagerTests : IDisposable
    {
        private static readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private DeviceServer device;

        /// <summary>Platform whose data folder is a temporary folder (the file cache goes there).</summary>
        private class TempPlatform : ObvaVex.Tests.Workspace.OfflinePlatform, IPlatformService
        {
            public new string ApplicationDataDirectory => folder;
        }

        public void Dispose()
        {
            device?.Dispose();
            Directory.Delete(folder, true);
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
            using (var writer = new TarWriter(tar, TarEntryFormat.Ustar, true))
            {
                byte[] language = Encoding.UTF8.GetBytes("<LanguageData><Name>?</Name><Values><LanguageValue Name=\"Setpoint\">Setpoint</LanguageValue></Values></LanguageData>");
                writer.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, "EN") { DataStream = new MemoryStream(language) });
            }
            var deflated = new MemoryStream();
            using (var deflate = new DeflateStream(deflated, CompressionMode.Compress, true))
            {
                deflate.Write(tar.ToArray());
            }
            Assert.Equal(1, info.Length % 2);
            byte[] file = [.. Block(0, 0, info, 1), 0, .. Block(1, 1, deflated.ToArray(), 2)];

            JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "device.json")));
            data["files"]["11"] = Convert.ToBase64String(file);
            string dataFile = Path.Combine(folder, "device.json");
            File.WriteAllText(dataFile, data.ToJsonString());
            device = new DeviceServer(new DeviceSlave(dataFile));
            device.Start();
            IoC.Instance.Register<IPlatformService, TempPlatform>(true);

            var manager = new LegacyManager();
            Assert.Equal(Err.OK, manager.Connect(new CommChannelTcp { TcpConfig = new TcpCfg { HostName = "127.0.0.1", HostPort = device.TcpPort } }));

            Assert.Null(manager.GetLanguageData(out LanguageData[] languages, 1));
            LanguageData english = Assert.Single(languages);
            Assert.Equal("EN", english.Name);
            Assert.Equal("Setpoint", english.Values.Single(v => v.Name == "Setpoint").Text);

            Assert.Null(manager.GetCommissioningInfo(out CommissioningInfo commissioningInfo, 1));
            Assert.Equal("pCO", commissioningInfo.Info.Name);
            manager.Disconnect();
        }
    }
}
