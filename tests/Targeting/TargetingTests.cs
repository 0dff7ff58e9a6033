/*
 * Covers three parts of the targeting library. It loads target definitions from a folder and looks
 * up targets and signatures. It looks up unit converters in the Imperial conversion zone. It
 * parses data logs from a small device memory whose headers are protected by a CRC16. The log
 * tests build that memory in BuildLogMemory and serve it through a read delegate that returns
 * slices of the array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaVex.Targeting;
using ObvaVex.Targeting.DataLogs;
using ObvaVex.Targeting.Resources;
using ObvaVex.Utils;
using Xunit;

namespace ObvaVex.Tests.Targeting
{
    public class TargetingTests
    {
        [Fact]
        public void LoadTargetsInfo_ReadsTdefFilesOfTheFolder()
        {
            // A fresh folder holds one .tdef file and one .txt file, so the load runs over a
            // folder that also contains a non-target file.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(dir, "c300.tdef"),
                "<Target><Identity><Family Id=\"7\" /><Model Id=\"301\" /><Description>C300 controller</Description>" +
                "<Signatures><Signature Type=\"OS\">C300-OS</Signature><Signature Type=\"Boot\">C300-BL</Signature></Signatures></Identity>" +
                "<Segments><Segment Name=\"NVRAM\"><MinWriteTime>T#1s500ms</MinWriteTime></Segment></Segments></Target>");
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "not a target");

            TargetsInfoManager.LoadTargetsInfo(dir);

            // The target is looked up by family Id 7 and model Id 301 from the file.
            TargetInfo info = TargetsInfoManager.GetTargetInfo(7, 301);
            Assert.Equal("c300.tdef", info.FileName);
            Assert.Equal(1500, info.Segments[0].MinWriteTime.Value.TotalMilliseconds);
            // By model and type, the Boot signature is C300-BL. Asked for C300-OS as a Boot
            // signature, the lookup gives null, because that signature is of type OS.
            Assert.Equal("C300-BL", TargetsInfoManager.GetSignature(301, BinaryType.Boot).Sign);
            Assert.Null(TargetsInfoManager.GetSignature("C300-OS", BinaryType.Boot));
            Assert.Equal(BinaryType.OS, TargetsInfoManager.GetSignature("C300-OS", out string description).Type);
            Assert.Equal("C300 controller", description);
        }

        [Fact]
        public void ImperialZone_ConvertsCelsiusAndRelativeUnitsThroughTheirReference()
        {
            // Single throws unless there is exactly one zone with the Id "Imperial".
            ConversionZone imperial = ConversionInfo.Default.Zones.Single(z => z.Id == "Imperial");

            // 1.8 is the scale factor from Celsius to Fahrenheit (F = C × 1.8 + 32).
            Assert.Equal(1.8, imperial.GetConverterFrom(UnitOfMeasure.Parse("DEGREE_CELSIUS")).Factor);
            Assert.Equal("BAR_TO_PSI", ConversionConverter.GetConverterId(UnitOfMeasure.Parse("BAR_G"), UnitOfMeasure.Parse("PSI")));
            Assert.Equal("KILO", ((BasicUnitOfMeasure)UnitOfMeasure.Parse("KILOWATT")).MultiplierPrefix);
            // The Imperial zone has no converter from VOLT, so the lookup gives null.
            Assert.Null(imperial.GetConverterFrom(UnitOfMeasure.Parse("VOLT")));
        }

        [Fact]
        public void RetrieveLogs_ParsesHeadersAndRecordsOfAnEventLog()
        {
            byte[] memory = BuildLogMemory(out CommissioningInfo info);
            var logs = new DeviceLogs(info, DateTime.UtcNow);

            // RetrieveLogs returns null on success and an error text otherwise.
            string error = logs.RetrieveLogs(Read(memory), 0, false, 0, null);

            Assert.Null(error);
            BaseDataLogAssert(logs);
        }

        [Fact]
        public void RetrieveLogs_RefusesAHeaderWithAWrongCrc()
        {
            byte[] memory = BuildLogMemory(out CommissioningInfo info);
            // Byte 3 lies in the second ushort of the generic header, so that header's CRC no
            // longer matches.
            memory[3] ^= 0xFF;

            Assert.Equal(TargetingStrings.WrongGenericLogsHeaderCRC, new DeviceLogs(info, DateTime.UtcNow).RetrieveLogs(Read(memory), 0, false, 0, null));
        }

        private static void BaseDataLogAssert(DeviceLogs logs)
        {
            // Exactly one log is expected, named after the layout. Only the two used sample slots
            // appear.
            var log = Assert.Single(logs.Logs);
            Assert.Equal("Temperatures", log.Name);
            Assert.Equal(new object[] { (short)215, (short)-40 }, log.Variables[0].Samples.Select(s => s.Value));
            Assert.Equal(new object[] { true, false }, log.Variables[1].Samples.Select(s => s.Value));
        }

        /// <summary>
        /// The delegate ignores the operation, progress and token arguments. It returns null as its
        /// first item, together with the requested address range of the memory.
        /// </summary>
        private static ObvaVex.Targeting.DataLogs.ReadLogData Read(byte[] memory) =>
            (address, size, operation, offset, total, token) => (null, memory.Skip((int)address).Take((int)size).ToArray());

        /// <summary>Memory of a device with one event log of 2 samples (INT temperature, BOOL flag) out of 3, a minute apart from the time given.</summary>
        internal static byte[] BuildLogMemory(out CommissioningInfo info, uint first = 1700000000)
        {
            info = new CommissioningInfo
            {
                Parameters = new[] { new ParameterInfo { Name = "T", DataKind = DataKind.INT }, new ParameterInfo { Name = "On", DataKind = DataKind.BOOL } },
                Layouts = new[] { new CommissioningLayoutInfo { Id = 5, Name = "Temperatures", Type = CommissioningLayoutType.Log,
                    Parameters = new[] { new ParameterLayoutInfo { Name = "T", Offset = 0 }, new ParameterLayoutInfo { Name = "On", Offset = 2 } } } }
            };

            // The generic header is 1 byte, two ushorts (15 and 1) and 8 zero bytes, 13 bytes in
            // all. With its 2-byte CRC it takes 15 bytes.
            var generic = new List<byte> { 1 };
            generic.AddRange(BitConverter.GetBytes((ushort)15));
            generic.AddRange(BitConverter.GetBytes((ushort)1));
            generic.AddRange(new byte[8]);
            WithCrc(generic);

            // The log header is the 8 bytes of the ulong, the Event kind, 1, ushort 36, ushort 5
            // (the Id of the layout), four uints, 4 zero bytes and the CRC: 34 + 2 = 36 bytes.
            var header = new List<byte>(BitConverter.GetBytes(0x1122334455667788UL)) { (byte)LogKind.Event, 1 };
            header.AddRange(BitConverter.GetBytes((ushort)36));
            header.AddRange(BitConverter.GetBytes((ushort)5));
            foreach (uint value in new uint[] { 3, 3, 2, 1 })
                header.AddRange(BitConverter.GetBytes(value));
            header.AddRange(new byte[4]);
            WithCrc(header);

            var memory = generic.Concat(header).ToList();
            // There are three timestamp slots: first, first plus 60 seconds, and 0 for the unused
            // third slot.
            foreach (uint timestamp in new uint[] { first, first + 60, 0 })
                memory.AddRange(BitConverter.GetBytes(timestamp));
            // There are three 3-byte records, each a short at offset 0 and a bool at offset 2.
            // 215, 0 is 215 and 1 is true. 0xD8, 0xFF is 0xFFD8, which is -40, and 0 is false. The
            // last three zero bytes fill the unused slot.
            memory.AddRange(new byte[] { 215, 0, 1, 0xD8, 0xFF, 0, 0, 0, 0 });
            return memory.ToArray();
        }

        /// <summary>
        /// The Crc16 is computed over every byte added so far and appended in BitConverter byte
        /// order.
        /// </summary>
        private static void WithCrc(List<byte> bytes) => bytes.AddRange(BitConverter.GetBytes(new Crc16().ComputeChecksum(bytes.ToArray(), 0)));
    }
}
