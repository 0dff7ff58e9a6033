/*
 * Runs two ModbusWatch objects against an in-process device server loaded from device.json. One
 * watch covers registers 100 and 101 as a block, and the other covers bit 1 of register 101. A
 * single monitoring pass fills both watches, and the pass is stopped before their cached values
 * are read. Each watch is then written, and the server's registers are checked directly.
 */
using System;
using System.IO;
using System.Threading;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Communication;
using ObvaVex.DeviceStandIn;
using ObvaVex.Modbus.Device;
using ObvaVex.Modbus.Message;
using ObvaVex.Targeting;
using Xunit;

namespace ObvaVex.Tests.Workspace
{
    public sealed class ModbusWatchTests : IDisposable
    {
        /// <summary>
        /// A fresh server for each test instance, started by the constructor and disposed after the
        /// test.
        /// </summary>
        private readonly DeviceServer device = new DeviceServer(new DeviceSlave(Path.Combine(AppContext.BaseDirectory, "device.json")));

        public ModbusWatchTests() => this.device.Start();

        public void Dispose() => this.device.Dispose();

        [Fact]
        public void PollsAndWritesRegisterBlocksAndBits()
        {
            var channel = new CommChannelTcp { TcpConfig = new TcpCfg { HostName = "127.0.0.1", HostPort = this.device.TcpPort } };
            Assert.Equal(Err.OK, channel.Connect());
            channel.SetReceiveTimeout(5000);
            var manager = new ModbusManager(ModbusIpMaster.CreateIp(new ModbusChannelAdapter(channel)), 1, 1, 3, 5, 6, 15, 16, 256, false);
            var block = new ModbusWatch(manager, 100, 2) { IsMonitored = true };
            var flag = new ModbusWatch(manager, new ParameterInfo { Name = "Flag", DataKind = DataKind.BOOL }, new ParameterLayoutInfo { Offset = 101, Bit = 1 }, ModbusParameterPriority.Default) { IsMonitored = true };
            var polled = new ManualResetEventSlim();
            manager.FirstMonitoringCompleted += (s, e) => polled.Set();
            manager.StartMonitoring();
            // Blocks until the first full poll has filled both watches, and fails if that takes
            // longer than 5000 ms.
            Assert.True(polled.Wait(5000));
            manager.StopMonitoring();

            // Together with the later asserts, this implies register 100 holds 1 and register 101
            // holds 2, with the lower address giving the high word of the block value.
            Assert.True(block.Read(out var value) && value.ULINT == 0x00010002);
            Assert.True(flag.Read(out value) && value.BOOL);
            Assert.True(flag.Write(new ValueUnion(false)));
            // Register 101 held 2, so clearing bit 1 leaves 0.
            Assert.Equal(0, this.device.Slave.GetRegister(101));
            Assert.True(block.Write(new ValueUnion(new byte[] { 7, 0, 9 })));
            // Read little-endian, bytes 7, 0, 9 form 0x090007. Its low word 7 lands in register
            // 101 and its high word 9 in register 100, the same word order the read used.
            Assert.Equal(new ushort[] { 9, 7 }, new[] { this.device.Slave.GetRegister(100), this.device.Slave.GetRegister(101) });
        }
    }
}
