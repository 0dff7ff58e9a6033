using ObvaVex.Modbus.Message;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.DataModels
{
    /// <summary>
    /// Everything a workspace is opened from: the application parameters and the profiles, languages and configurations of its content
    /// </summary>
    public class WorkspaceData
    {
        public string Name { get; set; }

        public ApplicationInfo Info { get; set; }

        public ParameterData[] Parameters { get; set; } = new ParameterData[0];

        /// <summary>
        /// Name prefixes of the groups of alarm log parameters
        /// </summary>
        public string[] Alarms { get; set; } = new string[0];

        /// <summary>
        /// Active alarms: the parameter that shows each alarm and the one that holds its code
        /// </summary>
        public AlarmActiveData[] AlarmsActive { get; set; } = new AlarmActiveData[0];

        /// <summary>
        /// Memory layouts of the application on the device
        /// </summary>
        public CommissioningLayoutInfo[] Layouts { get; set; } = new CommissioningLayoutInfo[0];

        /// <summary>
        /// Modbus function codes the device of the application answers to
        /// </summary>
        public ModbusCommandsInfo ModbusCommandsInfo { get; set; } = new ModbusCommandsInfo();

        public ProfileData[] Profiles { get; set; } = new ProfileData[0];

        public LanguageData[] Languages { get; set; } = new LanguageData[0];

        public ConfigurationData[] Configurations { get; set; } = new ConfigurationData[0];
    }

    /// <summary>
    /// An active alarm: the name of the parameter that shows it and the name of the parameter that holds its code
    /// </summary>
    public class AlarmActiveData
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string Code { get; set; }
    }
}
