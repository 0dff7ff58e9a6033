namespace ObvaVex.Utils
{
    /// <summary>CRC-16 of the device data (Modbus polynomial 0xA001, initial value 0xFFFF).</summary>
    public class Crc16
    {
        private const ushort POLYNOMIAL = 0xA001;

        /// <summary>Computes the checksum of the bytes from the offset indicated to the end.</summary>
        /// <param name="bytes">Data.</param>
        /// <param name="offset">Index of the first byte.</param>
        /// <returns>The checksum.</returns>
        public ushort ComputeChecksum(byte[] bytes, int offset)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < bytes.Length; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ POLYNOMIAL) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>Computes the checksum as two bytes, low byte first.</summary>
        /// <param name="bytes">Data.</param>
        /// <param name="offset">Index of the first byte.</param>
        /// <returns>The checksum bytes.</returns>
        public byte[] ComputeChecksumBytes(byte[] bytes, int offset)
        {
            ushort crc = ComputeChecksum(bytes, offset);
            return new[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };
        }
    }
}
