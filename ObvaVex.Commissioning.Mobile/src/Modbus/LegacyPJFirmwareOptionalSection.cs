using System;
using System.Text;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Applicable legacy optional modbus firmware section
    /// </summary>
    public class LegacyPJFirmwareOptionalSection : LegacyPJBootOptionalSection
    {
        public override OptionalSectionType SectionType
        {
            get { return OptionalSectionType.v2_Legacy_PJ_Firmware; }
        }


        /// <summary>
        /// OEM identification code
        /// </summary>
        public Guid OemID
        {
            get { return new Guid(Payload.Slice(52, 16)); }
        }

        /// <summary>
        /// Machine code name
        /// </summary>
        public string MachineCode
        {
            get { return Encoding.UTF8.GetString(Payload.Slice(68, 16)).Trim('\0', ' '); }
        }

        /// <summary>
        /// Project identification code
        /// </summary>
        public Guid ProjectID
        {
            get { return new Guid(Payload.Slice(84, 16)); }
        }

        /// <summary>
        /// Initializes the legacy section
        /// </summary>
        public LegacyPJFirmwareOptionalSection(byte[] data) : base(data)
        {

        }
    }
}
