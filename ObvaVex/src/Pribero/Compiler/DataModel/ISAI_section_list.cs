namespace Pribero.Compiler.DataModel
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using ObvaVex.Targeting;

    /// <summary>
    /// ISAI file of a c.pCO application (XML, root <c>isai</c>): the sections describing its variables
    /// </summary>
    [XmlRoot("isai")]
    public class ISAI_section_list
    {
        [XmlAttribute] public string swName { get; set; }
        [XmlAttribute] public string swVers { get; set; }
        [XmlAttribute] public string pGUID { get; set; }

        /// <summary>Optional section of the application (base64)</summary>
        public string isai_opt { get; set; }

        /// <summary>Variables of the application</summary>
        public ISAI_MainFile isai_main { get; set; }

        /// <summary>Variables of the main file</summary>
        public ISAI_MainFile isai_mf { get; set; }

        /// <summary>Names and descriptions of the variables</summary>
        public ISAI_EXT isai_ext { get; set; }

        public ISAI_AlarmFile isai_alm { get; set; }

        public ISAI_LogFile isai_log { get; set; }

        /// <summary>Modbus slave lines (memory layouts)</summary>
        public ISAI_LineFile isai_line { get; set; }

        public ISAI_ModbusSlave isai_mbs { get; set; }

        /// <summary>Limits and categories of the variables</summary>
        public CField cfield { get; set; }

        /// <summary>Conversion zones of the units of measure</summary>
        [XmlArrayItem("z")]
        public ISAI_UoMZone[] isai_uom { get; set; }

        /// <summary>
        /// Reads an ISAI file
        /// </summary>
        /// <param name="fileName">Path of the file</param>
        public static ISAI_section_list parseFile(string fileName)
        {
            using var stream = File.OpenRead(fileName);
            return (ISAI_section_list)new XmlSerializer(typeof(ISAI_section_list)).Deserialize(stream);
        }
    }

    public enum IsaiBoolT
    {
        @false,
        @true,
        [XmlEnum("0")] Item0,
        [XmlEnum("1")] Item1,
    }

    public enum ISAI_VarTypeT
    {
        ISAI_VarType_Bool,
        /// <summary>Integer</summary>
        ISAI_VarType_Int,
        /// <summary>Analog value in tenths</summary>
        ISAI_VarType_Word,
        /// <summary>Voltage in tenths</summary>
        ISAI_VarType_Volt,
        ISAI_VarType_DInt,
        ISAI_VarType_Real,
    }

    public enum ISAI_PointModbusTypeT
    {
        ISAI_Point_Coil,
        ISAI_Point_DigitalInput,
        ISAI_Point_HoldingRegister,
        ISAI_Point_InputRegister,
        ISAI_Point_HoldingDoublewordB,
        ISAI_Point_InputDoublewordB,
        ISAI_Point_HoldingFloat,
        ISAI_Point_InputFloat,
    }

    public enum ISAI_PointWriteT
    {
        ISAI_PointWrite_RO,
        ISAI_PointWrite_RW,
    }

    /// <summary>
    /// Data kinds of the ISAI variable types
    /// </summary>
    public static class ISAI_VarTypeExtensions
    {
        public static DataKind GetVarType(this ISAI_VarTypeT type)
        {
            switch (type)
            {
                case ISAI_VarTypeT.ISAI_VarType_Bool: return DataKind.BOOL;
                case ISAI_VarTypeT.ISAI_VarType_DInt: return DataKind.DINT;
                case ISAI_VarTypeT.ISAI_VarType_Real: return DataKind.REAL;
                default: return DataKind.INT;
            }
        }
    }

    public class ISAI_MainFile
    {
        [XmlElement("i")] public ISAI_MainFileItemT[] Items { get; set; }
    }

    /// <summary>
    /// Variable of the application
    /// </summary>
    public class ISAI_MainFileItemT
    {
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public ISAI_VarTypeT type { get; set; }
        [XmlAttribute] public ISAI_VarUoMT uom { get; set; }
        [XmlAttribute] public IsaiBoolT w { get; set; }

        /// <summary>Name from the extension section (set by <c>ISAIHelper.Load</c>)</summary>
        [XmlIgnore] public string Name { get; set; }

        public ParameterInfo ToParameterInfo() => new ParameterInfo
        {
            DataKind = type.GetVarType(),
            Name = Name,
            ISAI_UoM = (long)uom,
            ReadOnly = w == IsaiBoolT.Item1,
            Attributes = 512,
        };
    }

    public class ISAI_AlarmFile
    {
        [XmlElement("a")] public ISAI_AlarmFileItemT[] Items { get; set; }
    }

    /// <summary>
    /// Alarm: its number and the variable that activates it
    /// </summary>
    public class ISAI_AlarmFileItemT
    {
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public string actId { get; set; }

        /// <summary>Name of the activating variable (set by <c>ISAIHelper.Load</c>)</summary>
        [XmlIgnore] public string Name { get; set; }
    }

    public class ISAI_LogFile
    {
        [XmlElement("l")] public ISAI_LogFileItemT[] Items { get; set; }
    }

    /// <summary>
    /// Data log of the application and its variables
    /// </summary>
    public class ISAI_LogFileItemT
    {
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public string name { get; set; }
        [XmlAttribute] public IsaiBoolT isSmall { get; set; }
        [XmlIgnore] public bool isSmallSpecified { get; set; }
        public ISAI_LogVars logVars { get; set; } = new ISAI_LogVars();

        public IEnumerable<ParameterInfo> ToParameterInfo() => logVars.v.Select(v => new ParameterInfo
        {
            DataKind = v.Main?.type.GetVarType() ?? DataKind.BOOL,
            Name = v.Name,
            ISAI_UoM = (long)(v.Main?.uom ?? ISAI_VarUoMT.ISAI_VarUoM_adim),
        });

        public CommissioningLayoutInfo ToCommissioningLayoutInfo() => new CommissioningLayoutInfo
        {
            Type = CommissioningLayoutType.Record,
            Id = ushort.TryParse(id, out ushort logId) ? logId : (ushort)0,
            Name = name,
            Parameters = logVars.v.Select(v => new ParameterLayoutInfo
            {
                Offset = uint.TryParse(v.o, out uint offset) ? offset : 0,
                Bit = uint.TryParse(v.b, out uint bit) ? bit : 0,
                Name = v.Name,
            }).ToArray(),
        };
    }

    public class ISAI_LogVars
    {
        [XmlElement("v")] public ISAI_LogVarT[] v { get; set; } = new ISAI_LogVarT[0];
    }

    /// <summary>
    /// Variable of a data log: its offset and bit in the record
    /// </summary>
    public class ISAI_LogVarT
    {
        [XmlAttribute] public string varId { get; set; }
        [XmlAttribute] public string o { get; set; }
        [XmlAttribute] public string b { get; set; }

        /// <summary>Name and variable (set by <c>ISAIHelper.Load</c>)</summary>
        [XmlIgnore] public string Name { get; set; }
        [XmlIgnore] public ISAI_MainFileItemT Main { get; set; }
    }

    public class ISAI_LineFile
    {
        [XmlElement("H", typeof(ISAI_ModbusSlaveLineFileItemT))] public object[] Items { get; set; }
    }

    public class ISAI_ModbusSlave
    {
        public ISAI_ModbusSlaveLines lines { get; set; }
    }

    public class ISAI_ModbusSlaveLines
    {
        [XmlElement("H")] public ISAI_ModbusSlaveLineFileItemT[] H { get; set; } = new ISAI_ModbusSlaveLineFileItemT[0];
    }

    /// <summary>
    /// Modbus slave line: a memory layout (id and CRC) with its devices and points
    /// </summary>
    public class ISAI_ModbusSlaveLineFileItemT
    {
        [XmlAttribute] public string id { get; set; }
        /// <summary>CRC of the layout (hex)</summary>
        [XmlAttribute] public string crc { get; set; }
        [XmlElement("dev")] public ISAI_ModbusSlaveDevT[] dev { get; set; } = new ISAI_ModbusSlaveDevT[0];
        public ISAI_ModbusSlavePoints dpts { get; set; } = new ISAI_ModbusSlavePoints();
    }

    public class ISAI_ModbusSlaveDevT
    {
        /// <summary>Endianness of the points of two registers</summary>
        [XmlAttribute] public int end { get; set; }
        [XmlElement("p")] public ISAI_ModbusSlavePointT[] p { get; set; } = new ISAI_ModbusSlavePointT[0];
    }

    public class ISAI_ModbusSlavePoints
    {
        [XmlElement("H")] public ISAI_ModbusSlavePointT[] H { get; set; } = new ISAI_ModbusSlavePointT[0];
    }

    /// <summary>
    /// Modbus point of a variable
    /// </summary>
    public class ISAI_ModbusSlavePointT
    {
        [XmlAttribute] public string varId { get; set; }
        [XmlAttribute] public ISAI_PointModbusTypeT type { get; set; }
        /// <summary>Address (unsigned decimal)</summary>
        [XmlAttribute] public string addr { get; set; }
        [XmlAttribute] public int end { get; set; }
        [XmlIgnore] public bool endSpecified { get; set; }
        [XmlAttribute] public ISAI_PointWriteT w { get; set; }

        /// <summary>Name, variable and device endianness (set by <c>ISAIHelper.Load</c>)</summary>
        [XmlIgnore] public string Name { get; set; }
        [XmlIgnore] public ISAI_MainFileItemT Main { get; set; }
        [XmlIgnore] public int DeviceEnd { get; set; }

        public ParameterInfo ToParameterInfo() => new ParameterInfo
        {
            DataKind = Main?.type.GetVarType() ?? DataKind.BOOL,
            ReadOnly = w == ISAI_PointWriteT.ISAI_PointWrite_RO,
            Attributes = 512,
            Name = Name,
            ISAI_UoM = (long)(Main?.uom ?? ISAI_VarUoMT.ISAI_VarUoM_adim),
        };

        /// <summary>
        /// Gets the layout: kind 1 coil, 2 discrete input, 3 holding register, 4 input register; two registers for
        /// double words and floats (with the device endianness unless the point gives one); tenths for single
        /// registers of analog variables
        /// </summary>
        public ParameterLayoutInfo ToParameterLayoutInfo()
        {
            bool single = type <= ISAI_PointModbusTypeT.ISAI_Point_InputRegister;
            bool input = type == ISAI_PointModbusTypeT.ISAI_Point_InputRegister || type == ISAI_PointModbusTypeT.ISAI_Point_InputDoublewordB || type == ISAI_PointModbusTypeT.ISAI_Point_InputFloat;
            bool tenths = Main?.type == ISAI_VarTypeT.ISAI_VarType_Word || Main?.type == ISAI_VarTypeT.ISAI_VarType_Volt;
            return new ParameterLayoutInfo
            {
                Name = Name,
                Offset = uint.Parse(addr),
                Kind = type == ISAI_PointModbusTypeT.ISAI_Point_Coil ? 1 : type == ISAI_PointModbusTypeT.ISAI_Point_DigitalInput ? 2 : input ? 4 : 3,
                Dimension = single ? 1 : 2,
                Factor = single && type >= ISAI_PointModbusTypeT.ISAI_Point_HoldingRegister && tenths ? 0.1f : 1,
                Endianness = (Endianness)(endSpecified ? end : single ? 0 : DeviceEnd),
            };
        }
    }

    /// <summary>
    /// Limits and categories of the variables
    /// </summary>
    public class CField
    {
        public CFieldMain ISAIMain { get; set; }
        public CFieldCategories cats { get; set; }
        public CFieldVariables vars { get; set; } = new CFieldVariables();
    }

    public class CFieldMain
    {
        [XmlAttribute] public string onto { get; set; }
    }

    public class CFieldCategories
    {
        [XmlElement("cat")] public CFieldCategory[] cat { get; set; }
    }

    public class CFieldCategory
    {
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public string n { get; set; }
    }

    public class CFieldVariables
    {
        [XmlElement("v")] public CFieldVariable[] v { get; set; } = new CFieldVariable[0];
    }

    /// <summary>
    /// Limits (a value, the id of the variable giving it, or the IEEE float in hex) and categories of a variable
    /// </summary>
    public class CFieldVariable
    {
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public string minV { get; set; }
        [XmlAttribute] public string minId { get; set; }
        [XmlAttribute] public string minVIEEE { get; set; }
        [XmlAttribute] public string maxV { get; set; }
        [XmlAttribute] public string maxId { get; set; }
        [XmlAttribute] public string maxVIEEE { get; set; }
        [XmlElement("cat")] public List<CFieldCategory> cat { get; set; }
    }

    /// <summary>
    /// A conversion zone: the unit each unit of the application is shown in, with factor and offset
    /// </summary>
    public class ISAI_UoMZone
    {
        [XmlAttribute] public int idx { get; set; }
        [XmlAttribute] public string n { get; set; }
        [XmlElement("c")] public ISAI_UoMConversion[] c { get; set; }
    }

    /// <summary>
    /// Conversion of a unit: shown = value * factor + offset, in the unit To
    /// </summary>
    public class ISAI_UoMConversion
    {
        [XmlAttribute] public ISAI_VarUoMT From { get; set; }
        [XmlAttribute] public ISAI_VarUoMT To { get; set; }
        [XmlAttribute] public double Factor { get; set; } = 1;
        [XmlAttribute] public double Offset { get; set; }
    }
}
