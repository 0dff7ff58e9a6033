using System;
using System.Text;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Applicable optional modbus section for the CpCO Project
    /// </summary>
    public class CpcoOptionalSection : OptionalSection
    {
        /// <summary>
        /// Section type
        /// </summary>
        public const byte SECTION_TYPE = 3;

        /// <summary>
        /// Section version
        /// </summary>
        public const byte SECTION_VERSION = 1;

        /// <summary>
        /// Size of the section in bytes
        /// </summary>
        public const byte MODBUS_SECTION_LENGTH = 53;


        public override OptionalSectionType SectionType
        {
            get { return OptionalSectionType.v3_cpCO; }
        }


        /// <summary>
        /// Cpco release formatted as unsigned number
        /// </summary>
        public UInt16 ToolVersion
        {
            get { return BigEndianBytesConverter.ToUInt16(Payload, 3); }
        }

        /// <summary>
        /// Project name string
        /// </summary>
        public string ProjectName
        {
            get { return Encoding.UTF8.GetString(Payload.Slice(5, 20)).Trim('\0', ' '); }
        }

        /// <summary>
        /// Configuration name string
        /// </summary>
        public string ConfigurationName
        {
            get { return Encoding.UTF8.GetString(Payload.Slice(25, 20)).Trim('\0', ' '); }
        }

        /// <summary>
        /// Active plugin name string
        /// </summary>
        public string ActivePlugins
        {
            get { return Encoding.UTF8.GetString(Payload.Slice(45, 8)).Trim('\0', ' '); }
        }
        
        /// <summary>
        /// Initializes the section data collection
        /// </summary>
        public CpcoOptionalSection(byte[] data) : base(data)
        {

        }
    }
}
