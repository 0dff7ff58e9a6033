/*
 * Reads integers stored most significant byte first from byte arrays; each public method passes a
 * byte count to one private loop that folds those bytes into a ulong, then narrows the result.
 */
namespace ObvaVex.Utils
{
    /// <summary>
    /// Reads big endian (network order) numbers from bytes
    /// </summary>
    public static class BigEndianBytesConverter
    {
        public static ushort ToUInt16(byte[] value, int startIndex)
        {
            return (ushort)ToUInt64(value, startIndex, 2);
        }

        public static short ToInt16(byte[] value, int startIndex)
        {
            // The cast keeps the 16 bits as they are, so 0xFFFF gives -1.
            return (short)ToUInt16(value, startIndex);
        }

        public static int ToInt32(byte[] value, int startIndex)
        {
            return (int)ToUInt64(value, startIndex, 4);
        }

        public static ulong ToUInt64(byte[] value, int startIndex)
        {
            return ToUInt64(value, startIndex, 8);
        }

        private static ulong ToUInt64(byte[] value, int startIndex, int count)
        {
            ulong result = 0;
            for (int i = 0; i < count; i++)
            {
                // Shifts left one byte, then ORs in the next byte: bytes 0x12, 0x34 give 0x1234.
                result = result << 8 | value[startIndex + i];
            }
            return result;
        }
    }
}
