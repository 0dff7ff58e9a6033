/*
 * Serializes and parses the body of an OEM information block: two GUIDs, two machine codes, a
 * production date number, three text fields and spare bytes. GetBytesInternal and LoadInternal
 * walk the same field order with the same widths, so any layout change must be made in both.
 * Strings go through the base helpers GetStringBytes and ReadStringValue with a fixed width per
 * field, and GUIDs use Guid.ToByteArray and the Guid byte-array constructor. The header and tail
 * around the body are left out of both methods.
 */
using System;
using System.Text;

namespace ObvaVex.Commissioning.Mobile.DataModels.NFC
{
    public class OEMInfoNFCHeader : BaseNFCHeader
    {
        /// <summary>
        /// These widths are public, so other code can size or check text input against them.
        /// </summary>
        public const int OEM_ID_SIZE = 16;
        public const int MACHINE_CODE_SIZE = 16;
        public const int OEM_PRODUCTION_DATE_SIZE = 4;
        public const int OEM_FIELD_SIZE = 16;
        public const int SPARE_BYTES_SIZE = 8;

        /// <summary>
        /// The two OV fields reuse the OEM id and machine code widths, so the body is 16 + 16 + 16
        /// + 16 + 4 + 3 × 16 + 8 = 124 bytes.
        /// </summary>
        public static int Size => HEADER_HEADER_SIZE + OEM_ID_SIZE + MACHINE_CODE_SIZE + OEM_PRODUCTION_DATE_SIZE + OEM_FIELD_SIZE + OEM_FIELD_SIZE + OEM_FIELD_SIZE + (MACHINE_CODE_SIZE + OEM_ID_SIZE) + SPARE_BYTES_SIZE + HEADER_TAIL_SIZE;

        /// <summary>
        /// Stored as 16 bytes in Guid.ToByteArray order, where the first three GUID groups are
        /// little-endian, not in the order of the printed text.
        /// </summary>
        public Guid OEMId {get;set;}
        public string MachineCode {get;set;}
        public Guid OvOEMId {get;set;}
        public string OvMachineCode {get;set;}
        public uint OEMProductionDate {get;set;}
        public string OEMField1 {get;set;}
        public string OEMField2 {get;set;}
        public string OEMField3 {get;set;}
        public byte[] SpareBytes {get;set;}

        protected override int HeaderSize => Size;

        protected override byte[] GetBytesInternal()
        {
            int offset = 0;
            byte[] readedBytes = null;
            // Body offsets: OEMId 0-15, MachineCode 16-31, OvOEMId 32-47, OvMachineCode 48-63,
            // production date 64-67, fields 1-3 at 68-115, spare bytes 116-123.
            byte[] finalBytes = new byte[HeaderSize - HEADER_HEADER_SIZE - HEADER_TAIL_SIZE];

            // Get OEM Id
            readedBytes = OEMId.ToByteArray();            
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // Get Machine Code
            readedBytes = GetStringBytes(MachineCode, MACHINE_CODE_SIZE);
            // Offsets grow by the returned length, so the layout only holds if GetStringBytes
            // gives exactly the requested width for every string.
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // Get OV OEM Id
            readedBytes = OvOEMId.ToByteArray();
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // Get OV Machine Code
            readedBytes = GetStringBytes(OvMachineCode, MACHINE_CODE_SIZE);
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // Get OEM Production Date
            readedBytes = BitConverter.GetBytes(OEMProductionDate);
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // Get OEM field 1
            readedBytes = GetStringBytes(OEMField1, OEM_FIELD_SIZE);
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // Get OEM field 2
            readedBytes = GetStringBytes(OEMField2, OEM_FIELD_SIZE);
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // Get OEM field 3
            readedBytes = GetStringBytes(OEMField3, OEM_FIELD_SIZE);
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // Get Spare Bytes
            readedBytes = SpareBytes;
            // SpareBytes must be non-null and no longer than 8 bytes or Buffer.BlockCopy throws; a
            // shorter array leaves the remaining bytes zero.
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            return finalBytes;
        }

        /// <summary>
        /// Reads the body starting at the given offset, in the same order as GetBytesInternal;
        /// readedBytes must hold at least offset + 124 bytes.
        /// </summary>
        protected override bool LoadInternal(byte[] readedBytes, int offset, out string error)
        {
            error = null;

            // Get OEM ID
            OEMId = new Guid(readedBytes.Slice(offset, OEM_ID_SIZE));
            offset += OEM_ID_SIZE;

            // Get Machine Code
            MachineCode = ReadStringValue(readedBytes, offset, MACHINE_CODE_SIZE);
            offset += MACHINE_CODE_SIZE;

            // Get OV OEM id
            OvOEMId = new Guid(readedBytes.Slice(offset, OEM_ID_SIZE));
            offset += OEM_ID_SIZE;

            // Get OV Machine code
            OvMachineCode = ReadStringValue(readedBytes, offset, MACHINE_CODE_SIZE);
            offset += MACHINE_CODE_SIZE;

            // Get OEM Production date
            OEMProductionDate = BitConverter.ToUInt32(readedBytes.Slice(offset, OEM_PRODUCTION_DATE_SIZE), 0);
            offset += OEM_PRODUCTION_DATE_SIZE;

            // Get OEM field 1
            OEMField1 = ReadStringValue(readedBytes, offset, OEM_FIELD_SIZE);
            offset += OEM_FIELD_SIZE;

            // Get OEM field 2
            OEMField2 = ReadStringValue(readedBytes, offset, OEM_FIELD_SIZE);
            offset += OEM_FIELD_SIZE;

            // Get OEM field 3
            OEMField3 = ReadStringValue(readedBytes, offset, OEM_FIELD_SIZE);
            offset += OEM_FIELD_SIZE;

            // Get Spare Bytes
            SpareBytes = readedBytes.Slice(offset, SPARE_BYTES_SIZE);
            offset += SPARE_BYTES_SIZE;

            // Fields are not validated, so success is reported for any content and error stays
            // null.
            return true;
        }
    }
}
