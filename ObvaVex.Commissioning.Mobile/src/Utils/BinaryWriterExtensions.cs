/*
 * Writes each ushort in order as two bytes in BinaryWriter's little-endian format, with no length
 * prefix.
 */
using System.IO;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    public static class BinaryWriterExtensions
    {
        public static void WriteUshortArray(this BinaryWriter w, ushort[] value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                w.Write(value[i]);
            }
        }
    }
}
