using System;
using System.Text;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Applicable optional modbus section for the pCO Project
    /// </summary>
    public class PcoOptionalSection : OptionalSection
    {
        /// <summary>
        /// Section type
        /// </summary>
        public const byte SECTION_TYPE = 4;

        /// <summary>
        /// Section version
        /// </summary>
        public const byte SECTION_VERSION = 1;

        /// <summary>
        /// Size of the section in bytes
        /// </summary>
        public const byte MODBUS_SECTION_LENGTH = 31;


        public override OptionalSectionType SectionType
        {
            get { return OptionalSectionType.v3_pCO; }
        }


        /// <summary>
        /// Pco release formatted as unsigned number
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
        /// Bios version
        /// </summary>
        public UInt16 BiosVersion
        {
            get { return BigEndianBytesConverter.ToUInt16(Payload, 25); }
        }

        /// <summary>
        /// Modbus slave type image
        /// </summary>
        public byte PcoType
        {
            get { return Payload[27]; }
        }

        /// <summary>
        /// Modbus slave core image
        /// </summary>
        public byte PcoCore
        {
            get { return Payload[28]; }
        }

        /// <summary>
        /// Modbus protocol kind
        /// </summary>
        public byte ProtocolKind
        {
            get { return Payload[29]; }
        }
        
        /// <summary>
        /// Supervisor extension
        /// </summary>
        public byte SupervisorExtension
        {
            get { return Payload[30]; }
        }

        /// <summary>
        /// Initializes the section data collection
        /// </summary>
        public PcoOptionalSection(byte[] data) : base(data)
        {
        }
    }
}
