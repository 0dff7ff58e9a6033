/*
 * Serializes and parses the fixed-layout body of a device identity block: serial number, firmware
 * and bootloader versions, hardware code, machine type and spare bytes. GetBytesInternal writes
 * the fields in a fixed order and LoadInternal reads them back in that same order, so the two must
 * change together. Both methods cover only the body; the surrounding header and tail are sized by
 * HEADER_HEADER_SIZE and HEADER_TAIL_SIZE and are not touched here. Numbers go through
 * BitConverter, so they use the host byte order given by BitConverter.IsLittleEndian.
 */
using System;

namespace ObvaVex.Commissioning.Mobile.DataModels.NFC
{
    public class DeviceInfoNFCHeader : BaseNFCHeader
    {
        /// <summary>
        /// Field widths come from the integer types they hold, so the body is 8 + 4 + 4 + 2 + 2 + 8
        /// = 28 bytes; Size adds the base header and tail lengths to that.
        /// </summary>
        private const int SERIAL_NUMBER_SIZE = sizeof(UInt64);
        private const int FIRMWARE_VERSION_SIZE = sizeof(UInt32);
        private const int BOOTLOADER_VERSION_SIZE = sizeof(UInt32);
        private const int HARDWARE_CODE_SIZE = sizeof(UInt16);
        private const int MACHINE_TYPE_SIZE = sizeof(UInt16);
        private const int SPARE_BYTES_SIZE = 8;

        public static int Size => HEADER_HEADER_SIZE + SERIAL_NUMBER_SIZE + FIRMWARE_VERSION_SIZE + BOOTLOADER_VERSION_SIZE + HARDWARE_CODE_SIZE + MACHINE_TYPE_SIZE + SPARE_BYTES_SIZE + HEADER_TAIL_SIZE;

        public UInt64 SerialNumber { get; set; }
        public UInt32 FirmwareVersion { get; set; }
        public UInt32 BootloaderVersion { get; set; }
        public UInt16 HardwareCode { get; set; }
        public UInt16 MachineType { get; set; }
        public byte[] SpareBytes { get; set; }

        protected override int HeaderSize => Size;

        protected override byte[] GetBytesInternal()
        {
            int offset = 0;
            byte[] readedBytes = null;
            // The buffer holds only the body, so its length is Size minus the header and tail
            // lengths, which is 28 bytes; offsets here start at 0, not after the header.
            byte[] finalBytes = new byte[HeaderSize - HEADER_HEADER_SIZE - HEADER_TAIL_SIZE];

            // serial number
            readedBytes = BitConverter.GetBytes(SerialNumber);
            // Each field is copied at the running offset and the offset then grows by the copied
            // length, giving serial at 0-7, firmware 8-11, bootloader 12-15, hardware code 16-17,
            // machine type 18-19 and spare bytes 20-27.
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // Firmware version
            readedBytes = BitConverter.GetBytes(FirmwareVersion);
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // bootloader version
            readedBytes = BitConverter.GetBytes(BootloaderVersion);
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // hardware code
            readedBytes = BitConverter.GetBytes(HardwareCode);
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // machine type
            readedBytes = BitConverter.GetBytes(MachineType);
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // spare bytes
            readedBytes = SpareBytes;
            // SpareBytes must be set and at most 8 bytes long: Buffer.BlockCopy throws on null or
            // on a copy past the end, and a shorter array leaves the trailing body bytes zero.
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            return finalBytes;
        }

        /// <summary>
        /// Reads from the given offset, not from 0, in the same order and widths as
        /// GetBytesInternal; readedBytes must hold at least offset + 28 bytes for every slice to be
        /// full.
        /// </summary>
        protected override bool LoadInternal(byte[] readedBytes, int offset, out string error)
        {
            error = null;

            // serial number
            SerialNumber = BitConverter.ToUInt64(readedBytes.Slice(offset, SERIAL_NUMBER_SIZE), 0);
            offset += SERIAL_NUMBER_SIZE;

            // Firmware version
            FirmwareVersion = BitConverter.ToUInt32(readedBytes.Slice(offset, FIRMWARE_VERSION_SIZE), 0);
            offset += FIRMWARE_VERSION_SIZE;

            // Bootloader version
            BootloaderVersion = BitConverter.ToUInt32(readedBytes.Slice(offset, BOOTLOADER_VERSION_SIZE), 0);
            offset += BOOTLOADER_VERSION_SIZE;

            // Hardware Code
            HardwareCode = BitConverter.ToUInt16(readedBytes.Slice(offset, HARDWARE_CODE_SIZE), 0);
            offset += HARDWARE_CODE_SIZE;

            // Machine type
            MachineType = BitConverter.ToUInt16(readedBytes.Slice(offset, MACHINE_TYPE_SIZE), 0);
            offset += MACHINE_TYPE_SIZE;

            // Spare Bytes
            SpareBytes = readedBytes.Slice(offset, SPARE_BYTES_SIZE);
            offset += SPARE_BYTES_SIZE;

            // No field is validated, so success is reported for any content and error stays null.
            return true;
        }
    }
}
