/*
 * Serializes and parses the body of a project block: a project GUID, four raw project version
 * bytes, a geometry number and spare bytes. All properties have private setters, so only
 * LoadInternal fills them, and GetBytesInternal can only re-emit what was loaded before. The
 * readable ProjectVersion text is worked out on each access from the raw bytes through
 * ProjectVersionHelper.
 */
using ObvaVex.Commissioning.Mobile.Utils;
using System;

namespace ObvaVex.Commissioning.Mobile.DataModels.NFC
{
    public class StoneNFCHeader : BaseNFCHeader
    {
        private const int PROJECT_ID_SIZE = 16;
        private const int PROJECT_VERSION_SIZE = sizeof(UInt32);
        private const int GEOMETRY_ID_SIZE = sizeof(UInt32);
        private const int SPARE_BYTES_SIZE = 4;

        /// <summary>
        /// Body size is 16 + 4 + 4 + 4 = 28 bytes.
        /// </summary>
        public static int Size => HEADER_HEADER_SIZE + PROJECT_ID_SIZE + PROJECT_VERSION_SIZE + GEOMETRY_ID_SIZE + SPARE_BYTES_SIZE + HEADER_TAIL_SIZE;

        public Guid ProjectGuid { get; private set; }
        /// <summary>
        /// Works from ProjectVersionBytes each time it is read, so it reflects the last load and
        /// depends on that load having happened.
        /// </summary>
        public string ProjectVersion => ProjectVersionHelper.ToString(ProjectVersionBytes);
        public byte[] ProjectVersionBytes { get; private set; }
        public uint VariablesGeometry { get; private set; }
        public byte[] SpareBytes { get; private set; }

        protected override int HeaderSize => Size;

        protected override byte[] GetBytesInternal()
        {
            int offset = 0;
            byte[] readedBytes = null;
            // Body offsets: project GUID 0-15, version bytes 16-19, geometry 20-23, spare bytes
            // 24-27.
            byte[] finalBytes = new byte[HeaderSize - HEADER_HEADER_SIZE - HEADER_TAIL_SIZE];

            // Get project id
            readedBytes = ProjectGuid.ToByteArray();            
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // Get project version
            readedBytes = ProjectVersionBytes;            
            // The version bytes are copied as loaded, not rebuilt from the string; on an instance
            // that was never loaded they are null and BlockCopy throws.
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // Get geometry
            readedBytes = BitConverter.GetBytes(VariablesGeometry);
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // Get spare Bytes
            readedBytes = SpareBytes;
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            return finalBytes;
        }

        /// <summary>
        /// Reads from the given offset in the same order as GetBytesInternal, so readedBytes needs
        /// at least offset + 28 bytes; the GUID slice must be exactly 16 bytes for the Guid
        /// constructor.
        /// </summary>
        protected override bool LoadInternal(byte[] readedBytes, int offset, out string error)
        {
            error = null;

            // Get project guid
            ProjectGuid = new Guid(readedBytes.Slice(offset, PROJECT_ID_SIZE));
            offset += PROJECT_ID_SIZE;

            // Get project version bytes
            ProjectVersionBytes = readedBytes.Slice(offset, PROJECT_VERSION_SIZE);
            offset += PROJECT_VERSION_SIZE;

            // Get project geometry
            VariablesGeometry = BitConverter.ToUInt32(readedBytes.Slice(offset, GEOMETRY_ID_SIZE), 0);
            offset += GEOMETRY_ID_SIZE;

            // Spare bytes
            SpareBytes = readedBytes.Slice(offset, SPARE_BYTES_SIZE);
            offset += SPARE_BYTES_SIZE;

            // No field is validated, so success is reported for any content and error stays null.
            return true;
        }
    }
}
