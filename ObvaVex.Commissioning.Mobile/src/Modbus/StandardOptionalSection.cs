using System;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Applicable optional modbus section with mandatory header
    /// </summary>
    public class StandardOptionalSection : OptionalSection
    {
        /// <summary>
        /// Size of the section in bytes
        /// </summary>
        public const byte MODBUS_SECTION_LENGTH = 11;

        /// <summary>
        /// Section type
        /// </summary>
        public const byte SECTION_TYPE = 0;

        /// <summary>
        /// Section version
        /// </summary>
        public const byte SECTION_VERSION = 1;

        public override byte Lenght
        {
            get { return MODBUS_SECTION_LENGTH; }
        }

        public override byte Type
        {
            get { return SECTION_TYPE; }
        }

        public override byte Version
        {
            get { return SECTION_VERSION; }
        }

        public override OptionalSectionType SectionType
        {
            get { return OptionalSectionType.v3_Standard; }
        }

        /// <summary>
        /// Gets the flag telling if all the slave data response is backward compatible (with new data appended after)
        /// </summary>
        public byte BackCompatibility
        {
            get { return Payload[0]; }
        }

        /// <summary>
        /// Gets the bios protocol response revision
        /// </summary>
        public UInt16 ProtocolRevision
        {
            get { return BigEndianBytesConverter.ToUInt16(Payload, 1); }
        }

        /// <summary>
        /// Gets the cPCO machine identification number
        /// </summary>
        public UInt64 UUIDPribero
        {
            get
            {
                return BigEndianBytesConverter.ToUInt64(Payload, 3);
            }
        }

        /// <summary>
        /// Initializes the section data collection
        /// </summary>
        public StandardOptionalSection(byte[] data) : base(data)
        {

        }
    }
}
