/*
 * Loads sample layout files from Data/Legacy next to the test assembly and checks the model the
 * helpers build. On the ISAI side that covers the line, its device parameters turned into layout
 * and parameter infos, an alarm, a log record and an extra text. On the other side it covers the
 * 2CF device, port and variables, and a 2CT language translation.
 */
using System;
using System.IO;
using System.Linq;
using File2CFHelper.HighLevel;
using Pribero.Compiler.DataModel;
using Pribero.Compiler.Helpers;
using ObvaVex.Targeting;
using Xunit;

namespace ObvaVex.Tests.Legacy
{
    /// <summary>
    /// The memory layout files of legacy devices: ISAI (c.pCO) and 2CF/2CT (pCO)
    /// </summary>
    public class LegacyFilesTests
    {
        /// <summary>
        /// Resolved from AppContext.BaseDirectory, so the files are found whatever the working
        /// directory is.
        /// </summary>
        private static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", "Legacy", name);

        [Fact]
        public void LoadsIsaiVariablesPointsLogsAndAlarms()
        {
            ISAI_section_list isai = ISAIHelper.Load(DataFile("Application.isai.xml"));

            // Single requires the sample to hold exactly one line item, and the cast requires it
            // to be a Modbus slave line.
            var line = (ISAI_ModbusSlaveLineFileItemT)isai.isai_line.Items.Single();
            Assert.Equal("A1B2", line.crc);
            ParameterLayoutInfo[] layouts = line.dev[0].p.Select(p => p.ToParameterLayoutInfo()).ToArray();
            // analog holding register in tenths; coil; input float on two registers with the device endianness
            Assert.Equal(("Setpoint", 3, 10u, 0.1f, 1), (layouts[0].Name, layouts[0].Kind, layouts[0].Offset, layouts[0].Factor, layouts[0].Dimension));
            // The second parameter is a coil, so its factor stays 1.
            Assert.Equal((1, 1f), (layouts[1].Kind, layouts[1].Factor));
            Assert.Equal((4, 2, (Endianness)1), (layouts[2].Kind, layouts[2].Dimension, layouts[2].Endianness));

            // The same coil turned into a ParameterInfo becomes a read-only BOOL.
            ParameterInfo alarm = line.dev[0].p[1].ToParameterInfo();
            Assert.Equal(("HighPressure", DataKind.BOOL, true), (alarm.Name, alarm.DataKind, alarm.ReadOnly));
            Assert.Equal(("5", "HighPressure"), AlarmInfo.ToASwitchLayoutInfo(isai.isai_alm.Items[0]));

            ISAI_LogFileItemT log = isai.isai_log.Items.Single();
            // isSpecified flags follow the XmlSerializer convention: true means the optional
            // isSmall value was present in the file.
            Assert.True(log.isSmallSpecified);
            CommissioningLayoutInfo record = log.ToCommissioningLayoutInfo();
            // The log becomes a Record layout with id 2 whose first parameter is Setpoint at
            // offset 4.
            Assert.Equal((CommissioningLayoutType.Record, (ushort)2, "Setpoint", 4u), (record.Type, record.Id, record.Parameters[0].Name, record.Parameters[0].Offset));
            Assert.Equal("Water setpoint", isai.isai_ext.e[0].d);
        }

        [Fact]
        public void Loads2CFPortsAnd2CTLanguages()
        {
            var cf = new File2CF();
            cf.Load(DataFile("Device.2cf"));
            Assert.Equal(("pCO5+", "3.2"), (cf.Device.HWType, cf.Device.FWVer));
            // Port 7 is the one the sample gives Crc 0C1D and the Setpoint and Alarm variables.
            var port = cf.SVPorts[7];
            Assert.Equal("0C1D", port.Crc);
            Assert.Equal((File2CFHelper.HighLevel.CF.SVVarType.Temperature, 12, 400f), (port.Variables["Setpoint"].Type, port.Variables["Setpoint"].Index, port.Variables["Setpoint"].Max));
            Assert.Equal((File2CFHelper.HighLevel.CF.SVVarRW.ReadOnly, 2), (port.Variables["Alarm"].RW, port.Variables["Alarm"].BitPosition));

            var ct = new File2CT();
            ct.Load(DataFile("Device.2ct"));
            // Takes the first translation of the Setpoint key in the IT language.
            Assert.Equal("Valore impostato", ct.LanguagesDefinition.Languages["IT"].Keys["Setpoint"].Translations.First().Value.Description);
        }
    }
}
