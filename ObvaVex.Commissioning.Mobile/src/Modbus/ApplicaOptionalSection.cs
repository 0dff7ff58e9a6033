using ObvaVex.Utils;
using System;
using System.Text;
using ObvaVex.Commissioning.Mobile.Utils;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Applicable optional modbus section for the Applica Project
    /// </summary>
    public class ApplicaOptionalSection : OptionalSection
    {
        /// <summary>
        /// Size of the section in bytes
        /// </summary>
        public const byte MODBUS_SECTION_LENGTH = 94;

        /// <summary>
        /// Section type
        /// </summary>
        public const byte SECTION_TYPE = 1;

        /// <summary>
        /// Section version
        /// </summary>
        public const byte SECTION_VERSION = 1;

        public override OptionalSectionType SectionType
        {
            get { return OptionalSectionType.v3_Applica; }
        }


        /// <summary>
        /// Project identification code
        /// </summary>
        public Guid ProjectID
        {
            get
            {
                var source = Payload.Slice(3, 16);
                return new Guid(
                    BigEndianBytesConverter.ToInt32(source, 0),
                    BigEndianBytesConverter.ToInt16(source, 4),
                    BigEndianBytesConverter.ToInt16(source, 6),
                    source.Slice(8, 8)
                );
            }
        }

        /// <summary>
        /// Project release formatted for development number
        /// </summary>
        public string ProjectRelease
        {
            get { return ProjectVersionHelper.ToString(Payload.Slice(19, 4)); }
        }

        /// <summary>
        /// OEM identification code
        /// </summary>
        public Guid OemID
        {
            get
            {
                var source = Payload.Slice(23, 16);
                return new Guid(
                    BigEndianBytesConverter.ToInt32(source, 0),
                    BigEndianBytesConverter.ToInt16(source, 4),
                    BigEndianBytesConverter.ToInt16(source, 6),
                    source.Slice(8, 8)
                );
            }
        }

        /// <summary>
        /// Machine code name
        /// </summary>
        public string MachineCode
        {
            get { return Encoding.UTF8.GetString(Payload.Slice(39, 16)).Trim('\0', ' '); }
        }

        /// <summary>
        /// OEM identification code
        /// </summary>
        public Guid OvOemID
        {
            get
            {
                var source = Payload.Slice(55, 16);
                return new Guid(
                    BigEndianBytesConverter.ToInt32(source, 0),
                    BigEndianBytesConverter.ToInt16(source, 4),
                    BigEndianBytesConverter.ToInt16(source, 6),
                    source.Slice(8, 8)
                );
            }
        }

        /// <summary>
        /// Machine code name
        /// </summary>
        public string OvMachineCode
        {
            get { return Encoding.UTF8.GetString(Payload.Slice(71, 16)).Trim('\0', ' '); }
        }

        /// <summary>
        /// OEM code for the current active layout
        /// </summary>
        public UInt16 LayoutID
        {
            get { return BigEndianBytesConverter.ToUInt16(Payload, 87); }
        }

        /// <summary>
        /// Layout CRC for the cuttent active layout
        /// </summary>
        public byte[] LayoutCRC
        {
            get { return Payload.Slice(89, 4); }
        }

        /// <summary>
        /// Unity of measurement formatted as a byte
        /// </summary>
        public byte UnityOfMeasurement
        {
            get { return Payload[93]; }
        }

        /// <summary>
        /// Reads the section from its base64 text, as the ISAI file of the application holds it
        /// </summary>
        public static ApplicaOptionalSection GetOptionalId(string onto)
        {
            return new ApplicaOptionalSection(Convert.FromBase64String(onto));
        }

        /// <summary>
        /// Initializes the section data collection
        /// </summary>
        public ApplicaOptionalSection(byte[] data) : base(data)
        {

        }
    }
}
