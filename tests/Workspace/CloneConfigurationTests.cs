/*
 * Checks how a cloned configuration is applied, using a clone made for application 1.0 with
 * firmware 1.2.3. NeedBinaryDownload decides for each binary type whether the device needs it,
 * from the clone's versions and the device's versions. ApplyCloneConfigurationViewModel reads a
 * packet chosen through ScriptedDialogs and sets CanApply, DetailsVisible, Packet and the status
 * flags from what the packet holds and the device needs. The packet is a zip the test writes
 * itself: each entry is a four-byte big-endian number followed by one more byte.
 */
using System;
using System.IO;
using System.IO.Compression;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using Xunit;
using static ObvaVex.Communication.CommMasterTypes;
using BinTypes = ObvaVex.Commissioning.BusinessModels.ConfigurationManager.BinTypes;

namespace ObvaVex.Tests.Workspace
{
    [Collection("Workspace")]
    public class CloneConfigurationTests
    {
        /// <summary>
        /// The clone and the device share this application Guid, so only their versions differ from
        /// case to case.
        /// </summary>
        private static readonly Guid App = Guid.NewGuid();
        private static readonly ApplicationInfo Clone = new ApplicationInfo { Guid = App, Version = "1.0", Name = "Sample", FirmwareVersion = "1.2.3" };

        /// <summary>
        /// Tracing the rows: for App, device 1.0 equals the clone's 1.0, so nothing is needed even
        /// with firmware 1.2.0, while 0.9 needs a download. For Fw, 1.2.3 equals the clone's
        /// firmware and 1.2.0 does not. For Boot, the one row needs nothing.
        /// </summary>
        [Theory]
        [InlineData(BinTypes.App, "1.0", "1.2.0", false)]
        [InlineData(BinTypes.App, "0.9", "1.2.3", true)]
        [InlineData(BinTypes.Fw, "1.0", "1.2.3", false)]
        [InlineData(BinTypes.Fw, "1.0", "1.2.0", true)]
        [InlineData(BinTypes.Boot, "1.0", "0.0.1", false)]
        public void NeedBinaryDownload_ComparesTheConfigurationWithTheDevice(BinTypes type, string deviceApp, string deviceFw, bool needed)
        {
            // The device's application info carries only the Guid and the version. Its firmware
            // comes through DevVer.
            Assert.Equal(needed, ConfigurationManager.NeedBinaryDownload(type, Clone, new ApplicationInfo { Guid = App, Version = deviceApp }, new DevVer { FirmwareVersion = deviceFw }));
        }

        /// <summary>
        /// The first two rows differ only in the number of the packet's firmware entry, and that
        /// alone switches CanApply. In the third row the device already has firmware 1.2.3, so the
        /// packet is dropped and its details are hidden.
        /// </summary>
        [Theory]
        [InlineData("1.2.0", 0x01020003u, true, true, false)]
        [InlineData("1.2.0", 0x01020001u, false, true, false)]
        [InlineData("1.2.3", 0x01020001u, true, false, true)]
        public void ApplyClone_KeepsOnlyTheNeededMatchingBinaries(string deviceFw, uint packFw, bool canApply, bool details, bool packetDropped)
        {
            // ScriptedDialogs answers the file browser with the static File path set next.
            IoC.Instance.Register<IDialogService, ScriptedDialogs>(true);
            ScriptedDialogs.File = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + CommissioningConstants.PackFileExtension);
            using (var zip = ZipFile.Open(ScriptedDialogs.File, ZipArchiveMode.Create))
            {
                // Each entry holds its number with the most significant byte first, followed by
                // one extra byte.
                foreach (var (name, version) in new[] { ("Firmware.bin", packFw), ("Boot.bin", 0x00090000u) })
                {
                    using var entry = zip.CreateEntry(name).Open();
                    entry.Write(new byte[] { (byte)(version >> 24), (byte)(version >> 16), (byte)(version >> 8), (byte)version, 0xAA });
                }
            }

            // Choosing the path reads the packet through BrowseFile, so it has to come after Init
            // and before Apply.
            var vm = new ApplyCloneConfigurationViewModel();
            vm.Init(new Configuration(new ConfigurationData { Name = "Clone", Type = ConfigurationType.Cloned, Info = Clone }, new ObvaVex.Commissioning.BusinessModels.Workspace()), new DevVer { FirmwareVersion = deviceFw }, new ApplicationInfo { Guid = App, Version = "1.0" });
            vm.CmdChoosePath.Execute(null);
            vm.CmdApply.Execute(null);

            // ConfigApp shows the clone's name with its version in brackets.
            Assert.Equal("Sample (1.0)", vm.ConfigApp);
            Assert.Equal((canApply, details, packetDropped), (vm.CanApply, vm.DetailsVisible, vm.Packet == null));
            // ScriptedDialogs answers every message with Ok, so the result is Ok in all three
            // cases.
            Assert.Equal(DialogResult.Ok, vm.Result);
            // When the packet is kept, it carries the firmware but not the boot binary, which none
            // of these devices needs.
            Assert.True(packetDropped || vm.Packet.ContainsFirmware && !vm.Packet.ContainsBoot);
        }

        [Fact]
        public void ApplyClone_OfAPacketWithNoBinaries_FailsTheNeededFirmware()
        {
            IoC.Instance.Register<IDialogService, ScriptedDialogs>(true);
            ScriptedDialogs.File = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + CommissioningConstants.PackFileExtension);
            // An empty zip: a packet with no binaries at all.
            ZipFile.Open(ScriptedDialogs.File, ZipArchiveMode.Create).Dispose();

            var vm = new ApplyCloneConfigurationViewModel();
            vm.Init(new Configuration(new ConfigurationData { Name = "Clone", Type = ConfigurationType.Cloned, Info = Clone }, new ObvaVex.Commissioning.BusinessModels.Workspace()), new DevVer { FirmwareVersion = "1.2.0" }, new ApplicationInfo { Guid = App, Version = "1.0" });
            vm.CmdChoosePath.Execute(null);

            // The application status holds and the boot status holds because no boot binary is
            // needed. The firmware is needed but absent, so its status and CanApply are both
            // false.
            Assert.Equal((true, false, true, false), (vm.StatusApp, vm.StatusFw, vm.StatusBoot, vm.CanApply));
        }
    }
}
