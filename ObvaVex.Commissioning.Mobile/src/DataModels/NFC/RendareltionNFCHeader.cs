/*
 * Serializes and parses a 92-byte application body: an OEM write-disable byte, a WrittenFromRF
 * byte, 6 spare bytes and an 84-byte opaque payload. GetBytesInternal and LoadInternal use the
 * same order and widths, and both leave out the base header and tail.
 */
using System;

namespace ObvaVex.Commissioning.Mobile.DataModels.NFC
{
    public class ApplicationNFCHeader : BaseNFCHeader
    {
        private const int OEM_WRITE_DISABLE_SIZE = 1;
        private const int WRITTEN_FROM_RF_SIZE = 1;
        private const int SPARE_BYTES_SIZE = 6;
        /// <summary>
        /// Body size is 1 + 1 + 6 + 84 = 92 bytes.
        /// </summary>
        private const int PAYLOAD_SIZE = 84;

        public static int Size => HEADER_HEADER_SIZE + OEM_WRITE_DISABLE_SIZE + WRITTEN_FROM_RF_SIZE + SPARE_BYTES_SIZE + PAYLOAD_SIZE + HEADER_TAIL_SIZE;

        public byte OemWriteDisabled { get; set; }
        public byte WrittenFromRF { get; set; }
        public byte[] SpareBytes { get; set; }
        public byte[] Payload { get; set; }

        protected override int HeaderSize => Size;

        protected override byte[] GetBytesInternal()
        {
            int offset = 0;
            byte[] readedBytes = null;
            // Body offsets: OemWriteDisabled 0, WrittenFromRF 1, spare bytes 2-7, payload 8-91.
            byte[] finalBytes = new byte[HeaderSize - HEADER_HEADER_SIZE - HEADER_TAIL_SIZE];

            // OEM Write Disable
            readedBytes = new[]{ OemWriteDisabled };
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // WrittenFromRF
            readedBytes = new[]{ WrittenFromRF };
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // spare bytes
            readedBytes = SpareBytes;
            // SpareBytes and Payload must be non-null and at most 6 and 84 bytes or BlockCopy
            // throws; shorter arrays leave zero bytes behind them, and a short SpareBytes does not
            // shift the payload's position because offset grows only by the copied length.
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // paylaod
            readedBytes = Payload;
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            return finalBytes;
        }

        /// <summary>
        /// Reads from the given offset, so readedBytes needs at least offset + 92 bytes; the two
        /// flag bytes are kept raw, not turned into booleans.
        /// </summary>
        protected override bool LoadInternal(byte[] readedBytes, int offset, out string error)
        {
            error = null;

            // OEM write disabled
            OemWriteDisabled = readedBytes.Slice(offset, OEM_WRITE_DISABLE_SIZE)[0];
            offset += OEM_WRITE_DISABLE_SIZE;

            // Written from rf
            WrittenFromRF = readedBytes.Slice(offset, WRITTEN_FROM_RF_SIZE)[0];
            offset += WRITTEN_FROM_RF_SIZE;

            // Spare Bytes
            SpareBytes = readedBytes.Slice(offset, SPARE_BYTES_SIZE);
            offset += SPARE_BYTES_SIZE;

            // Payload
            Payload = readedBytes.Slice(offset, PAYLOAD_SIZE);
            offset += PAYLOAD_SIZE;

            // No byte is validated, so success is reported for any content and error stays null.
            return true;
        }
    }
}
