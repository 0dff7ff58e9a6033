/*
 * Builds and parses one fixed-size NFC header block: a two-byte version, a payload supplied by a
 * subclass, then a two-byte CRC of everything before it. TryLoad checks the trailing CRC first,
 * then reads the version and passes the rest to LoadInternal at offset 2. GetBytes writes the
 * version, appends the GetBytesInternal payload and stamps the CRC.
 */
using System;
using System.Linq;
using System.Text;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.DataModels.NFC
{
    public abstract class BaseNFCHeader
    {
        /// <summary>
        /// The Header Version Size
        /// </summary>
        public const int HEADER_VERSION_SIZE = sizeof(ushort);

        /// <summary>
        /// The Crc Size
        /// </summary>
        public const int CRC_SIZE = sizeof(ushort);

        /// <summary>
        /// The size of the part before the header data (the header version)
        /// </summary>
        public const int HEADER_HEADER_SIZE = HEADER_VERSION_SIZE;

        /// <summary>
        /// The size of the part after the header data (the Crc)
        /// </summary>
        public const int HEADER_TAIL_SIZE = CRC_SIZE;

        /// <summary>
        /// The Header Size
        /// </summary>
        protected abstract int HeaderSize { get; }

        /// <summary>
        /// The Common Header Version.
        /// </summary>
        public ushort HeaderVersion { get; set; }

        public bool TryLoad(byte[] readedBytes, out string error)
        {
            // The CRC is checked over the whole input before any field is set, so a failed check
            // leaves HeaderVersion unchanged.
            if (!HasValidTailCrc(readedBytes))
            {
                error = GetType().Name + ": " + ApplicaStrings.WrongDataCRC;
                return false;
            }

            // BitConverter uses the platform byte order, as GetBytes does, so both directions
            // agree on one device.
            HeaderVersion = BitConverter.ToUInt16(readedBytes.Take(HEADER_VERSION_SIZE).ToArray(), 0);


            // The subclass receives the full array, including the trailing CRC, and starts reading
            // just past the version.
            if (!LoadInternal(readedBytes, HEADER_VERSION_SIZE, out error))
            {
                return false;
            }

            return true;
        }

        protected abstract bool LoadInternal(byte[] readedBytes, int offset, out string error);

        public byte[] GetBytes()
        {
            int position = 0;
            byte[] tmpByteArray = null;
            // Example with HeaderSize 32: version at 0–1, payload at 2–29, CRC at 30–31.
            // GetBytesInternal must return exactly HeaderSize - 4 bytes for the CRC to land at the
            // end, and a longer payload makes BlockCopy throw.
            byte[] data = new byte[HeaderSize];
            tmpByteArray = BitConverter.GetBytes(HeaderVersion);
            Buffer.BlockCopy(tmpByteArray, 0, data, position, tmpByteArray.Length);
            position += tmpByteArray.Length;

            tmpByteArray = GetBytesInternal();
            Buffer.BlockCopy(tmpByteArray, 0, data, position, tmpByteArray.Length);
            position += tmpByteArray.Length;

            // The CRC covers only the version and payload, the first HeaderSize - 2 bytes.
            // HasValidTailCrc checks the same range on load.
            tmpByteArray = CalculateCrc(data.Slice(0, HeaderSize - CRC_SIZE).ToArray());
            Buffer.BlockCopy(tmpByteArray, 0, data, position, tmpByteArray.Length);
            position += tmpByteArray.Length;

            return data;
        }

        protected abstract byte[] GetBytesInternal();

        protected string ReadStringValue(byte[] readedBytes, int offset, int lenght)
        {
            // Fixed-width fields are NUL-padded, so trailing NULs are trimmed before whitespace.
            return Encoding.UTF8.GetString(readedBytes.Slice(offset, lenght)).Trim('\0').Trim();
        }

        protected byte[] GetStringBytes(string value, int size)
        {
            byte[] tmp = Encoding.UTF8.GetBytes(value);
            byte[] result = new byte[size];
            // Encodes into a zero-filled buffer of exactly size bytes. For example, "AB" with size
            // 4 gives 41 42 00 00, and longer text is cut by byte count, not by character.
            Buffer.BlockCopy(tmp, 0, result, 0, Math.Min(tmp.Length, result.Length));
            return result;
        }

        public static bool HasValidTailCrc(byte[] readedBytes)
        {
            // The last two bytes are the stored CRC, and everything before them is the data it
            // must match.
            var startCalcCrc = readedBytes.Length - 2;

            var calculatedCrc = readedBytes.Skip(startCalcCrc).ToArray();
            var bytesData = readedBytes.Take(startCalcCrc).ToArray();

            return IsValidCrc(calculatedCrc, bytesData);
        }

        public static bool IsValidCrc(byte[] expectedCrc, byte[] data)
        {
            var crc = CalculateCrc(data);
            return expectedCrc.SequenceEqual(crc);
        }

        public static byte[] CalculateCrc(byte[] data)
        {
            return new Crc16().ComputeChecksumBytes(data, 0);
        }
    }
}
