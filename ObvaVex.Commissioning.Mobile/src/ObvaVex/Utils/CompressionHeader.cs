using System;
using System.IO;
using System.IO.Compression;
using ObvaVex.Targeting.Workspace;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Header of a data block of a device file (the commissioning info, the embedded languages, the logs).
    /// </summary>
    /// <remarks>
    /// 20 bytes, little endian: file type (1 byte), compression (1 byte), 2 reserved bytes, size of the data
    /// after the header (4 bytes), CRC-32 of that data (4 bytes), identifier of the file (8 bytes).
    /// </remarks>
    public class CompressionHeader
    {
        #region constants
        /// <summary>
        /// Size of the header in bytes
        /// </summary>
        public const int SIZE = 20;
        #endregion

        #region enums
        /// <summary>
        /// Kinds of file a data block holds
        /// </summary>
        public enum FileTypes
        {
            /// <summary>Commissioning info</summary>
            STC,
            /// <summary>Tar archive (the embedded languages)</summary>
            BIN,
        }
        #endregion

        #region public properties
        /// <summary>
        /// The kind of file (<see cref="FileTypes"/>)
        /// </summary>
        public byte FileType { get; private set; }

        /// <summary>
        /// How the data after the header is compressed
        /// </summary>
        public CompressionAlgorithmEnum CompressionType { get; private set; }

        /// <summary>
        /// Size in bytes of the data after the header
        /// </summary>
        public uint CompressedSize { get; private set; }

        /// <summary>
        /// CRC-32 of the data after the header
        /// </summary>
        public uint Crc { get; private set; }

        /// <summary>
        /// Identifier of the file
        /// </summary>
        public ulong Guid { get; private set; }
        #endregion

        #region public methods
        /// <summary>
        /// Reads the header at the start of the buffer
        /// </summary>
        /// <param name="buffer">The bytes read from the device</param>
        /// <returns>The header, or null when the buffer holds none</returns>
        public static CompressionHeader Parse(byte[] buffer)
        {
            if (buffer == null || buffer.Length < SIZE || !Enum.IsDefined(typeof(CompressionAlgorithmEnum), (int)buffer[1]))
            {
                return null;
            }

            return new CompressionHeader
            {
                FileType = buffer[0],
                CompressionType = (CompressionAlgorithmEnum)buffer[1],
                CompressedSize = BitConverter.ToUInt32(buffer, 4),
                Crc = BitConverter.ToUInt32(buffer, 8),
                Guid = BitConverter.ToUInt64(buffer, 12),
            };
        }

        /// <summary>
        /// Gets the data of a block (header and data)
        /// </summary>
        /// <param name="buffer">The block</param>
        /// <returns>The uncompressed data, or null when the block has no valid header or is truncated</returns>
        public static byte[] Decompress(byte[] buffer)
        {
            CompressionHeader header = Parse(buffer);
            if (header == null || buffer.Length < SIZE + header.CompressedSize)
            {
                return null;
            }

            var data = new MemoryStream(buffer, SIZE, (int)header.CompressedSize);
            if (header.CompressionType == CompressionAlgorithmEnum.None)
            {
                return data.ToArray();
            }

            using var result = new MemoryStream();
            using (var deflate = new DeflateStream(data, CompressionMode.Decompress))
            {
                deflate.CopyTo(result);
            }
            return result.ToArray();
        }
        #endregion
    }
}
