using System;
using System.Text;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Applicable optional modbus section for the AcuBcu Project
    /// </summary>
    public class AcuBcuOptionalSection : OptionalSection
    {
        /// <summary>
        /// Section type
        /// </summary>
        public const byte SECTION_TYPE = 2;

        /// <summary>
        /// Section version
        /// </summary>
        public const byte SECTION_VERSION = 1;

        /// <summary>
        /// Size of the section in bytes
        /// </summary>
        public const byte MODBUS_SECTION_LENGTH = 41;

        public override OptionalSectionType SectionType
        {
            get { return OptionalSectionType.v3_ACU_BCU; }
        }

        /// <summary>
        /// Hardware description string
        /// </summary>
        public string HwDescription
        {
            get { return Encoding.UTF8.GetString(Payload.Slice(3, 14)).Trim('\0', ' '); }
        }

        /// <summary>
        /// Acu Bcu release formatted as unsigned number
        /// </summary>
        public UInt16 ToolVersion
        {
            get { return BigEndianBytesConverter.ToUInt16(Payload, 17); }
        }

        /// <summary>
        /// Project name string
        /// </summary>
        public string ProjectName
        {
            get { return Encoding.UTF8.GetString(Payload.Slice(19, 20)).Trim('\0', ' '); }
        }

        /// <summary>
        /// Application CRC
        /// </summary>
        public UInt16 AppRecipesCRC
        {
            get { return BigEndianBytesConverter.ToUInt16(Payload, 39); }
        }

        /// <summary>
        /// Initializes the section data collection
        /// </summary>
        public AcuBcuOptionalSection(byte[] data) : base(data)
        {

        }
    }
}
