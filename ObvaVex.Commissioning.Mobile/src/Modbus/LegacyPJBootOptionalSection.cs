using System;
using System.Text;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Applicable optional mandatory section for legacy powerjet boot version
    /// </summary>
    public class LegacyPJBootOptionalSection : OptionalSection
    {
        public override byte Lenght { get { return (byte)(Payload?.Length ?? 0); } }
        public override byte Type { get { return (byte)0; } }
        public override byte Version { get { return (byte)(1); } }

        public override OptionalSectionType SectionType
        {
            get { return OptionalSectionType.v2_Legacy_PJ_Boot; }
        }

        /// <summary>
        /// Hardware description string
        /// </summary>
        public string HwDescription
        {
            get { return Encoding.UTF8.GetString(Payload, 0, 14).Trim('\0', ' '); }
        }

        /// <summary>
        /// Development tool release formatted as unsigned number
        /// </summary>
        public UInt16 DevelopmentToolVersion
        {
            get { return BigEndianBytesConverter.ToUInt16(Payload, 14); }
        }

        /// <summary>
        /// Project release formatted for development number
        /// </summary>
        public byte[] ProjectRelease
        {
            get { return Payload.Slice(16, 4); }
        }

        /// <summary>
        /// Project name string
        /// </summary>
        public string ProjectName
        {
            get { return Encoding.UTF8.GetString(Payload.Slice(20, 20)).Trim('\0', ' '); }
        }

        /// <summary>
        /// Unique pribero ID
        /// </summary>
        public UInt64 UUIDPribero
        {
            get { return BigEndianBytesConverter.ToUInt64(Payload, 40); }
        }

        /// <summary>
        /// Application CRC
        /// </summary>
        public UInt16 AppRecipesCRC
        {
            get { return BigEndianBytesConverter.ToUInt16(Payload, 48); }
        }

        /// <summary>
        /// Layout identification code
        /// </summary>
        public UInt16 LayoutID
        {
            get { return BigEndianBytesConverter.ToUInt16(Payload, 50); }
        }

        /// <summary>
        /// Initializes the legacy section
        /// </summary>
        public LegacyPJBootOptionalSection(byte[] data) : base(data)
        {

        }
    }
}
