using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace ObvaVex.Compression
{
    /// <summary>
    /// LZMA-alone streams (.lzma): 5 bytes of properties, the 8 byte little endian size (-1 when unknown), then the data
    /// </summary>
    public static class LZMAUtils
    {
        /// <summary>
        /// Decompresses <paramref name="input"/> into <paramref name="output"/>
        /// </summary>
        public static void Decompress(Stream input, Stream output)
        {
            var properties = new byte[5];
            var size = new byte[8];
            if (input.ReadAtLeast(properties, 5, false) != 5 || input.ReadAtLeast(size, 8, false) != 8)
            {
                throw new InvalidDataException("Truncated LZMA header");
            }

            using var lzma = LzmaStream.Create(properties, input, input.Length - input.Position, BitConverter.ToInt64(size, 0), true);
            lzma.CopyTo(output);
        }
    }
}
