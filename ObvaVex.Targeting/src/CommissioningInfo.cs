using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace ObvaVex.Targeting
{
    /// <summary>Commissioning information of a device application: the application, the device, its parameters and the memory layouts.</summary>
    public class CommissioningInfo
    {
        /// <summary>Gets or sets the information of the application.</summary>
        public ApplicationInfo Info { get; set; } = new ApplicationInfo();

        /// <summary>Gets or sets the information of the device.</summary>
        public DeviceInfo DeviceInfo { get; set; } = new DeviceInfo();

        /// <summary>Gets or sets the parameters of the application.</summary>
        public IEnumerable<ParameterInfo> Parameters { get; set; } = new ParameterInfo[0];

        /// <summary>Gets or sets the memory layouts (parameters, logs...).</summary>
        public CommissioningLayoutInfo[] Layouts { get; set; } = new CommissioningLayoutInfo[0];

        /// <summary>Gets the parameter with the name indicated, or null.</summary>
        public ParameterInfo GetParameter(string name) => Parameters?.FirstOrDefault(p => p.Name == name);

        /// <summary>Reads commissioning information (JSON, as in the "Commissioning.stc" entry of a package).</summary>
        /// <param name="data">UTF-8 JSON text.</param>
        public static CommissioningInfo Load(byte[] data) => JsonConvert.DeserializeObject<CommissioningInfo>(Encoding.UTF8.GetString(data));

        /// <summary>Reads commissioning information from a file (JSON).</summary>
        /// <param name="path">Path of the file.</param>
        public static CommissioningInfo Load(string path) => Load(File.ReadAllBytes(path));
    }

    /// <summary>Information of a device application.</summary>
    public class ApplicationInfo
    {
        /// <summary>Gets or sets the identifier of the application.</summary>
        public System.Guid Guid { get; set; }

        /// <summary>Gets or sets the version of the application.</summary>
        public string Version { get; set; }

        /// <summary>Gets or sets the CRC of the application model.</summary>
        public uint Crc { get; set; }

        /// <summary>Gets or sets the name of the application.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the firmware version the application needs ("major.minor.build"; null when any).</summary>
        public string FirmwareVersion { get; set; }

        /// <summary>Gets or sets the bootloader version the application needs ("major.minor.build"; null when any).</summary>
        public string BootloaderVersion { get; set; }
    }

    /// <summary>Information of the device that runs the application.</summary>
    public class DeviceInfo
    {
        /// <summary>Gets or sets if the device clock holds local time only (no time zone).</summary>
        public bool LocalTimeOnly { get; set; }

        /// <summary>Gets or sets the high part of the product code (the name of the profile of the device).</summary>
        public string productCodeHigh { get; set; }

        /// <summary>Gets or sets the category of the device, that selects its units of measure.</summary>
        public int Category { get; set; }

        /// <summary>Gets or sets if the device is an IO-Link device.</summary>
        public bool IOLink { get; set; }

        /// <summary>Gets or sets the scale of the units of the device.</summary>
        public int UnitScale { get; set; }
    }

    /// <summary>Memory layout of a group of parameters (a log, a parameter table...).</summary>
    public class CommissioningLayoutInfo
    {
        /// <summary>Gets or sets the identifier of the layout.</summary>
        public int Id { get; set; }

        /// <summary>Gets or sets the name of the layout.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the type of the layout.</summary>
        public CommissioningLayoutType Type { get; set; }

        /// <summary>Gets or sets the parameters of the layout.</summary>
        public ParameterLayoutInfo[] Parameters { get; set; } = new ParameterLayoutInfo[0];

        /// <summary>Gets or sets the size of the layout on the device (bytes).</summary>
        public int Size { get; set; }

        /// <summary>Gets or sets the CRC of the layout, which the device reports for the layout it runs.</summary>
        public uint Crc { get; set; }

        /// <summary>Gets the parameter of the layout with the name indicated, or null.</summary>
        public ParameterLayoutInfo GetParameter(string name) => Parameters?.FirstOrDefault(p => p.Name == name);
    }

    /// <summary>Position and scaling of a parameter in a memory layout.</summary>
    public class ParameterLayoutInfo
    {
        /// <summary>Gets or sets the name of the parameter.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the byte offset of the parameter.</summary>
        public uint Offset { get; set; }

        /// <summary>Gets or sets the bit of the first byte where the parameter starts.</summary>
        public uint Bit { get; set; }

        /// <summary>Gets or sets the factor applied to the raw value.</summary>
        public float Factor { get; set; } = 1;

        /// <summary>Gets or sets the increment added to the scaled value.</summary>
        public int Increment { get; set; }

        /// <summary>Gets or sets the first (Modbus) register of the parameter.</summary>
        public ushort GroupAddress { get; set; }

        /// <summary>Gets or sets the count of registers of the parameter.</summary>
        public uint Size { get; set; }

        /// <summary>Gets or sets the Modbus table of the parameter (a <see cref="DataItemKind"/> value).</summary>
        public int Kind { get; set; }

        /// <summary>Gets or sets the count of registers the parameter spans.</summary>
        public int Dimension { get; set; } = 1;

        /// <summary>Gets or sets the order of the bytes of the parameter in its registers.</summary>
        public Endianness Endianness { get; set; }
    }

    /// <summary>Information of a parameter of the application.</summary>
    public class ParameterInfo
    {
        /// <summary>Gets or sets the name of the parameter.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the data kind of the parameter.</summary>
        public DataKind DataKind { get; set; }

        /// <summary>Gets or sets the attributes of the parameter (<see cref="ParameterAttributes"/> flags).</summary>
        public uint Attributes { get; set; }

        /// <summary>Gets or sets the categories of the parameter, separated by ';'.</summary>
        public string TagsString { get; set; }

        /// <summary>Gets or sets the description of the parameter.</summary>
        public string Description { get; set; }

        /// <summary>Gets or sets the default value of the parameter (invariant text).</summary>
        public string DefaultValue { get; set; }

        /// <summary>Gets or sets the minimum value of the parameter (invariant text).</summary>
        public string Min { get; set; }

        /// <summary>Gets or sets the maximum value of the parameter (invariant text).</summary>
        public string Max { get; set; }

        /// <summary>Gets or sets if the parameter cannot be written.</summary>
        public bool ReadOnly { get; set; }

        /// <summary>Gets or sets the name of the BOOL parameter that shows this parameter when true (null: always shown).</summary>
        public string Visibility { get; set; }

        /// <summary>Gets the main category of the parameter (the first of <see cref="TagsString"/>).</summary>
        public string Tag => TagsString?.Split(';')[0];

        /// <summary>Gets or sets the symbol of the unit of measure of the parameter.</summary>
        public string UomSymbol { get; set; }

        /// <summary>Gets or sets the address of the parameter on the device (its table letter, 'A' analog or 'P' parameter, then its number).</summary>
        public string Address { get; set; }

        /// <summary>Gets or sets the position of the parameter in its table.</summary>
        public int Index { get; set; }

        /// <summary>Gets or sets the type of the value of the parameter on the device.</summary>
        public DataLogs.AlarmDataLog.DataTypes DataType { get; set; }

        /// <summary>Gets or sets how the value of the parameter is shown.</summary>
        public DataLogs.AlarmDataLog.PresentationTypes PresentationType { get; set; }

        /// <summary>Gets or sets the id of the unit of measure of the parameter (see <see cref="UnitOfMeasure.Parse"/>).</summary>
        public string UoM { get; set; }

        /// <summary>Gets or sets the unit of measure of the parameter as a Pribero ISAI_VarUoMT value.</summary>
        public long ISAI_UoM { get; set; }
    }
}
