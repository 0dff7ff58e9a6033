using System;
using System.Linq;
using System.Text;
using ObvaVex.Communication;
using ObvaVex.Modbus.Message;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Response to the report slave ID request (function 0x11). Devices that report their identity
    /// append an optional section of type <see cref="IDENTITY_SECTION_TYPE"/>: firmware and boot
    /// versions, serial number, OEM, OV OEM and system codes, OEM date, then ASCII texts of
    /// <see cref="TEXT_LENGTH"/> bytes (machine code, OV machine code, OEM name, OEM info,
    /// OEM fields 1 to 3, build info)
    /// </summary>
    public class ModbusReportSlaveResponse : ModbusMessage
    {
        #region constants
        /// <summary>
        /// Type of the identity optional section
        /// </summary>
        public const byte IDENTITY_SECTION_TYPE = 0x10;

        /// <summary>
        /// Length of the texts of the identity section
        /// </summary>
        public const int TEXT_LENGTH = 16;

        private const int TEXTS_OFFSET = 71;
        #endregion

        /// <summary>
        /// Initializes the response
        /// </summary>
        public ModbusReportSlaveResponse(ModbusMessage response) : base(response)
        {
            Data = new ModbusReportSlaveData(base.Data[1..]);
        }

        #region public properties
        /// <summary>
        /// The reported data
        /// </summary>
        public new ModbusReportSlaveData Data { get; }

        public string FwVersion => Identity == null ? null : CommMasterTypes.DevVer.Format((uint)BigEndianBytesConverter.ToInt32(Identity, 3));

        public string BlVersion => Identity == null ? null : CommMasterTypes.DevVer.Format((uint)BigEndianBytesConverter.ToInt32(Identity, 7));

        public string SerialNumber => Identity == null ? null : BigEndianBytesConverter.ToUInt64(Identity, 11).ToString();

        public Guid OemId => GuidAt(19);

        public Guid OVOemId => GuidAt(35);

        public Guid SystemCode => GuidAt(51);

        public DateTime OEMDate => Identity == null ? default : ((uint)BigEndianBytesConverter.ToInt32(Identity, 67)).FromDeviceTime();

        public string MachineCode => TextAt(0);

        public string OVMachineCode => TextAt(1);

        public string OEM_Name => TextAt(2);

        public string OEMInfo => TextAt(3);

        public string OEMField1 => TextAt(4);

        public string OEMField2 => TextAt(5);

        public string OEMField3 => TextAt(6);

        public string BuildInfo => TextAt(7);
        #endregion

        #region private members
        private byte[] Identity => Data.OptionalSections.FirstOrDefault(section => section.Type == IDENTITY_SECTION_TYPE)?.Payload;

        private Guid GuidAt(int offset)
        {
            return Identity == null ? Guid.Empty : new Guid(Identity.Slice(offset, 16));
        }

        private string TextAt(int index)
        {
            return Identity == null ? null : Encoding.ASCII.GetString(Identity, TEXTS_OFFSET + index * TEXT_LENGTH, TEXT_LENGTH).TrimEnd('\0');
        }
        #endregion
    }
}
