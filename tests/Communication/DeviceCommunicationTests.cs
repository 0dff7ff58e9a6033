/*
 * Drives the app's Modbus master, communication channels and RuntimeTarget against a DeviceServer
 * that wraps a DeviceSlave loaded from device.json. The server is started anew for each test and
 * disposed after it. TCP tests connect through ConnectTcp to the server's TCP port, and the
 * Bluetooth LE test lists the server's RTU port as a device through OBVAVEX_BLE_DEVICES. The CRC
 * test does not use the server: it feeds the master fixed bytes through ScriptedChannel. The tests
 * check identification, register reads and writes, password change, rejection of a bad CRC,
 * connection loss and a firmware packet download.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Linq;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Communication;
using ObvaVex.DeviceStandIn;
using ObvaVex.Modbus.Device;
using ObvaVex.Modbus.Message;
using ObvaVex.Targeting.BusinessModels;
using Plugin.BluetoothLE;
using Xunit;
using static ObvaVex.Communication.CommMasterTypes;

namespace ObvaVex.Tests.Communication
{
    /// <summary>
    /// The app's Modbus master, channels and runtime target against the device stand-in on loopback
    /// </summary>
    [Collection("Workspace")]
    public sealed class DeviceCommunicationTests : IDisposable
    {
        /// <summary>
        /// Its identity and register values come from device.json in the output folder. Tests that
        /// stop it early make the target see the loss.
        /// </summary>
        private readonly DeviceServer device = new DeviceServer(new DeviceSlave(Path.Combine(AppContext.BaseDirectory, "device.json")));

        public DeviceCommunicationTests()
        {
            device.Start();
        }

        public void Dispose()
        {
            device.Dispose();
        }

        private CommChannelTcp ConnectTcp()
        {
            var channel = new CommChannelTcp { TcpConfig = new TcpCfg { HostName = "127.0.0.1", HostPort = device.TcpPort } };
            Assert.Equal(Err.OK, channel.Connect());
            channel.SetReceiveTimeout(5000);
            return channel;
        }

        [Fact]
        public void IdentifiesReadsAndWritesOverTcp()
        {
            ModbusMaster master = ModbusIpMaster.CreateIp(new ModbusChannelAdapter(ConnectTcp()));

            // The expected identity and the values of registers 100 to 103 are the ones in
            // device.json.
            ModbusReportSlaveResponse identity = ModbusManager.ReportSlaveID(master, 1);
            Assert.Equal(434, identity.Data.HWCode);
            Assert.Equal("MC-0001", identity.MachineCode);
            Assert.Equal("1.2.3", identity.FwVersion);

            Assert.Equal(new ushort[] { 1, 2, 3, 4 }, master.ReadHoldingRegisters(1, 100, 4));
            master.WriteMultipleRegisters(1, 100, [9, 8]);
            Assert.Equal(new ushort[] { 9, 8, 3, 4 }, master.ReadHoldingRegisters(1, 100, 4));
            // Reading the slave directly shows that the write reached the device itself, not only
            // the reply.
            Assert.Equal(9, device.Slave.GetRegister(100));
        }

        [Fact]
        public void ConnectsRuntimeTargetOverBluetoothLE()
        {
            Environment.SetEnvironmentVariable("OBVAVEX_BLE_DEVICES", $"Stand-in=127.0.0.1:{device.RtuPort}");
            IScanResult found = CrossBleAdapter.Current.Scan().Take(1).Wait();
            // AuthFunc answers authentication by passing the password 12345678 to the validate
            // callback.
            var channel = new CommChannelBluetoothLE { AuthFunc = (guid, validate) => validate("12345678") };
            channel.BLEConfig.DeviceGuid = found.Device.Uuid;
            var target = new RuntimeTarget("ble") { CommunicationType = CommTypes.cmtBLE, BluetoothDevice = found.Device };

            Assert.True(target.Connect(channel, string.Empty));
            Assert.Equal("Device stand-in", channel.DeviceInformation.ModelNumberString);
            // GetRTOption gives null when it succeeds. The OEM data carry the machine code from
            // device.json.
            Assert.Null(target.Master.GetRTOption(RTOptions.oemData, out object oem));
            Assert.Equal("MC-0001", ((OemInfo)oem).MachineCode);
            // Changes the device password, so the connect below with the old password is refused.
            Assert.True(channel.SetPassword("87654321"));
            target.Disconnect();

            // the device now refuses the old password
            var again = new CommChannelBluetoothLE { AuthFunc = (guid, validate) => validate("12345678") };
            again.BLEConfig.DeviceGuid = found.Device.Uuid;
            Assert.False(new RuntimeTarget("ble") { CommunicationType = CommTypes.cmtBLE, BluetoothDevice = found.Device }.Connect(again, string.Empty));
        }

        [Fact]
        public void RejectsResponseWithBadCrc()
        {
            // report slave id response of slave 1 with the CRC bytes swapped
            byte[] frame = [1, 0x11, 2, 1, 0xFF];
            // The checksum covers the whole frame from offset 0. Reversing its two bytes keeps the
            // frame length right but makes the check fail.
            byte[] crc = new ObvaVex.Utils.Crc16().ComputeChecksumBytes(frame, 0);
            var channel = new ScriptedChannel([.. frame, crc[1], crc[0]]);
            ModbusMaster master = ModbusSerialMaster.CreateRtu(new ModbusChannelAdapter(channel));

            // The raw Execute throws IOException, while ReportSlaveID gives null instead. Both
            // read the same bytes because each Send restarts the scripted reply.
            Assert.Throws<IOException>(() => master.Execute(1, ModbusMessage.ReportSlaveId, []));
            Assert.Null(ModbusManager.ReportSlaveID(master, 1));
        }

        [Fact]
        public void ReportsLostConnection()
        {
            var target = new RuntimeTarget("tcp");
            Assert.True(target.Connect(ConnectTcp(), string.Empty));
            bool lost = false;
            target.Master.OnConnectionLost += (sender, e) => lost = true;

            device.Dispose();

            Assert.NotNull(target.Master.GetRTOption(RTOptions.master, out _));
            Assert.True(lost);
        }

        [Fact]
        public void LostDevice_DuringPolling_RaisesTheConnectionLostOnce()
        {
            var target = new RuntimeTarget("tcp");
            Assert.True(target.Connect(ConnectTcp(), string.Empty));
            int lost = 0;
            target.Master.OnConnectionLost += (sender, e) => lost++;

            device.Dispose();

            // each poll of the lost device fails
            Assert.NotNull(target.Master.GetRTOption(RTOptions.master, out _));
            Assert.NotNull(target.Master.GetRTOption(RTOptions.master, out _));
            Assert.Equal(1, lost);
        }

        [Fact]
        public void DownloadsSmartPacket()
        {
            var target = new RuntimeTarget("tcp");
            Assert.True(target.Connect(ConnectTcp(), string.Empty));
            var packet = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposing the
            // archive writes the zip's central directory, which must happen before ToArray.
            using (var archive = new ZipArchive(packet, ZipArchiveMode.Create, true))
            using (Stream entry = archive.CreateEntry("Firmware.bin").Open())
            {
                entry.Write([0x02, 0x00, 0x00, 0x05, .. Enumerable.Range(0, 500).Select(i => (byte)i)]);
            }

            // Null means the download succeeded. The version the device reports afterwards is then
            // checked.
            Assert.Null(target.FullDownloadSmart(packet.ToArray(), null));
            Assert.Equal("2.0.5", ModbusManager.ReportSlaveID(target.Master.Modbus, 1).FwVersion);
        }

        /// <summary>
        /// Channel answering every request with the same bytes
        /// </summary>
        private class ScriptedChannel : ICommChannel
        {
            /// <summary>
            /// Read offset into the reply. Send sets it to zero, so every request is answered from
            /// the start.
            /// </summary>
            private int position;

            private readonly byte[] response;

            public ScriptedChannel(byte[] response)
            {
                this.response = response;
            }

            public bool Connected => true;

            public CommConfiguration Config { get; } = new CommConfiguration();

            public event EventHandler<ConnectionStatus> ConnectionStatusChanged;

            public Err Connect() => Err.OK;

            public Err Disconnect() => Err.OK;

            public void SetReceiveTimeout(int timeout)
            {
            }

            public void Send(byte[] data) => position = 0;

            /// <summary>
            /// Returns the next count bytes and moves the offset on. For example, with a 7-byte
            /// reply, Receive(3) then Receive(4) give bytes 0 to 2 and then 3 to 6, and reading
            /// past the end throws.
            /// </summary>
            public byte[] Receive(int count) => response[position..(position += count)];
        }
    }
}
