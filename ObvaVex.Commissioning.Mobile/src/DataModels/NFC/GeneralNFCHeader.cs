/*
 * Encodes and decodes an 8-byte general header that has no base class. TryLoad first checks the
 * trailing CRC through BaseNFCHeader.HasValidTailCrc, then reads a version nibble, an identifier,
 * a payload length and three flag bits. GetBytes writes the same layout and appends a CRC from
 * BaseNFCHeader.CalculateCrc over the first six bytes. All properties have private setters, so
 * GetBytes writes whatever the last successful TryLoad set, or defaults on a new instance.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using System;
using System.Collections;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.DataModels.NFC
{
    public class GeneralNFCHeader
    {
        /// <summary>
        /// The version lives in the upper four bits of byte 0, so it is shifted by this amount on
        /// both read and write, and the lower four bits are dropped.
        /// </summary>
        private const int VERSION_BIT_SIZE = 4;
        private const int VERSION_SIZE = 1;
        private const int IDENTIFIER_SIZE = 2;
        private const int PAYLOAD_LENGHT_SIZE = 2;
        private const int INTERACTION_SECTION_SIZE = 1;

        /// <summary>
        /// 1 + 2 + 2 + 1 + 2 = 8 bytes, where the final sizeof(ushort) is the two-byte CRC that
        /// closes the header.
        /// </summary>
        public static int Size => VERSION_SIZE + IDENTIFIER_SIZE + PAYLOAD_LENGHT_SIZE + INTERACTION_SECTION_SIZE + sizeof(ushort);

        public byte Version { get; private set; }
        public ushort Identifier { get; private set; }
        public ushort PayloadLenght { get; private set; }
        public bool WrittenFromRF { get; private set; }
        public bool ProcessedByDevice { get; private set; }
        public bool ProcessedError { get; private set; }

        /// <summary>
        /// Returns false with a message only when the CRC check fails; any content that passes the
        /// check is accepted and true is returned.
        /// </summary>
        public bool TryLoad(byte[] readedBytes, out string error)
        {
            error = null;

            //Checking CRC
            if (!BaseNFCHeader.HasValidTailCrc(readedBytes))
            {
                // Returning before any parsing leaves every property at its earlier value when the
                // CRC does not match.
                error = $"{nameof(GeneralNFCHeader)}: {ApplicaStrings.WrongDataCRC}";
                return false;
            }

            // Layout read below: byte 0 version nibble, bytes 1-2 identifier, bytes 3-4 payload
            // length, byte 5 flags, bytes 6-7 CRC.
            int offset = 0;

            // declaring self vars from readedBytes
            
            // version
            Version = (byte)(readedBytes[0] >> VERSION_BIT_SIZE);
            offset += VERSION_SIZE;
            // identifier
            Identifier = BitConverter.ToUInt16(readedBytes.Slice(offset, IDENTIFIER_SIZE), 0);
            offset += IDENTIFIER_SIZE;
            // payload lenght
            PayloadLenght = BitConverter.ToUInt16(readedBytes.Slice(offset, PAYLOAD_LENGHT_SIZE), 0);
            offset += PAYLOAD_LENGHT_SIZE;
            // interaction section
                // create a bit array
            var bits = new BitArray(readedBytes.Slice(offset, INTERACTION_SECTION_SIZE));
            offset += INTERACTION_SECTION_SIZE;
            // set bits positions: the flags are the high bits, as GetBytes writes them
            int bitPositions = 7;
            
            // Tell TAG by RF that OEM info was modified by Magnetic Stone
            WrittenFromRF = bits[bitPositions];
            bitPositions--;

            // Magnetic Stone Read the info
            ProcessedByDevice = bits[bitPositions];
            bitPositions--;

            // General error for this header reading
            ProcessedError = bits[bitPositions];

            return true;
        }

        /// <summary>
        /// Builds the bytes in the same order TryLoad reads them, so bytes produced here pass
        /// HasValidTailCrc as long as CalculateCrc matches that check.
        /// </summary>
        public byte[] GetBytes()
        {
            byte[] readedBytes = null;

            int offset = 0;

            byte[] finalBytes = new byte[Size];

            // get buffer version
            byte headerVersion = (byte)(Version << VERSION_BIT_SIZE);
            // For example Version 3 becomes 0x30; a value above 15 loses its upper bits when cast
            // back to a byte.
            readedBytes = new byte[]{ headerVersion };
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // get identifier
            readedBytes = BitConverter.GetBytes(Identifier);
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // get paylaod lenght
            readedBytes = BitConverter.GetBytes(PayloadLenght);
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            offset += readedBytes.Length;

            // get interaction section value
            byte interactionSection = (byte)(((WrittenFromRF ? 1 : 0) << 7) +  ((ProcessedByDevice ? 1 : 0) << 6) + ((ProcessedError ? 1 : 0) << 5));
            readedBytes = new byte[]{ interactionSection };
            Buffer.BlockCopy(readedBytes, 0, finalBytes, offset, readedBytes.Length);
            // Offset is now 6, so the CRC over bytes 0-5 is written into the last two bytes of the
            // 8-byte buffer.
            offset += readedBytes.Length;

            // calculaye CRC
            var crcBytes = BaseNFCHeader.CalculateCrc(finalBytes.Slice(0, Size - 2).ToArray());

            // write crc
            Buffer.BlockCopy(crcBytes, 0, finalBytes, offset, crcBytes.Length);
            offset += crcBytes.Length;

            return finalBytes;
        }
    }
}
