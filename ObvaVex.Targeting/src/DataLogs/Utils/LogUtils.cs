/*
 * Checks and parses the binary headers of device logs. TryParseLogHeader checks the length of the
 * raw bytes against the info block and verifies the trailing CRC-16. It then passes the bytes
 * after the 12-byte info block to the parser for the log kind. The parsers read fields at fixed
 * offsets with BitConverter, so in host byte order. Errors come back as text and success as null.
 */
using ObvaVex.Targeting.DataLogs.Headers;
using ObvaVex.Targeting.Resources;
using ObvaVex.Utils;
using System;
using System.Linq;
using static System.BitConverter;

namespace ObvaVex.Targeting.DataLogs.Utils
{
    public static class LogUtils
    {
        /// <summary>
        /// Returns null on success or a formatted error text; logHeader stays null on every error
        /// path.
        /// </summary>
        public static string TryParseLogHeader(byte[] data, LogHeaderInfo headerInfo, out BaseLogHeader logHeader)
        {
            logHeader = null;

            if (data.Length != headerInfo.Length)
                return string.Format(TargetingStrings.ReceivedNBytesInsteadOf, data.Length, headerInfo.Length);

            // The last two bytes hold the CRC-16 of all bytes before them; with 30 bytes, bytes 0
            // to 27 are checked against bytes 28 and 29.
            ushort recCrc16 = ToUInt16(data.Skip(data.Length - 2).ToArray(), 0);
            Crc16 crc16 = new Crc16();
            ushort crc = crc16.ComputeChecksum(data.Take(data.Length - 2).ToArray(), 0);
            if (recCrc16 != crc)
                return string.Format(TargetingStrings.CRCErrorParsingLogHeader, headerInfo.LogKind);

            //Parse the specific part
            byte[] logHeaderBytes = data.Slice((int)LogHeaderInfo.SIZE, headerInfo.Length - (int)LogHeaderInfo.SIZE);
            // The kind-specific bytes start after the 12-byte info block and still include the
            // CRC.
            switch (headerInfo.LogKind)
            {
                case LogKind.Periodic:
                    logHeader = ParsePeriodicLogHeader(logHeaderBytes);
                    break;
                case LogKind.Event:
                    logHeader = ParseEventLogHeader(logHeaderBytes);
                    break;
                case LogKind.Alarm:
                    logHeader = ParseAlarmLogHeader(logHeaderBytes);
                    break;
                default:
                    return string.Format(TargetingStrings.LogKindNotValid, headerInfo.LogKind);
            }

            // Info and CRC are set here because the parsers see only the kind-specific bytes.
            logHeader.Info = headerInfo;
            logHeader.CRC = recCrc16;
            return null;
        }

        public static PeriodicLogHeader ParsePeriodicLogHeader(byte[] data)
        {
            // The event fields are read first, then the periodic fields from offset 18, right
            // after LastSampleIndex at 14 to 17.
            PeriodicLogHeader logHeader = new PeriodicLogHeader(ParseEventLogHeader(data));
            int index = 18;
            logHeader.SampleTime = ToUInt32(data, index);
            index += sizeof(uint);
            logHeader.StartLogTime = ToUInt32(data, index);
            index += sizeof(uint);
            logHeader.LastLogTime = ToUInt32(data, index);

            return logHeader;
        }

        public static EventLogHeader ParseEventLogHeader(byte[] data)
        {
            EventLogHeader logHeader = new EventLogHeader();
            int index = 0;
            logHeader.LogID = ToUInt16(data, index);
            index += sizeof(ushort);
            logHeader.SamplesCount = ToUInt32(data, index);
            index += sizeof(uint);
            logHeader.SampleLength = ToUInt32(data, index);
            index += sizeof(uint);
            logHeader.CurrentSamplesCount = ToUInt32(data, index);
            index += sizeof(uint);

            // Offset 14: two bytes of ID plus three uints.
            logHeader.LastSampleIndex = ToUInt32(data, index);
            // Spare bytes are not read from the data; a zeroed array of four is set.
            logHeader.SpareBytes = new byte[BaseLogHeader.SPARE_BYTES_COUNT];

            return logHeader;
        }

        /// <summary>
        /// Same layout as the event header up to offset 14, without the last sample index.
        /// </summary>
        public static AlarmLogHeader ParseAlarmLogHeader(byte[] data)
        {
            AlarmLogHeader logHeader = new AlarmLogHeader();
            int index = 0;
            logHeader.LogID = ToUInt16(data, index);
            index += sizeof(ushort);
            logHeader.SamplesCount = ToUInt32(data, index);
            index += sizeof(uint);
            logHeader.SampleLength = ToUInt32(data, index);
            index += sizeof(uint);
            logHeader.CurrentSamplesCount = ToUInt32(data, index);
            index += sizeof(uint);

            logHeader.SpareBytes = new byte[BaseLogHeader.SPARE_BYTES_COUNT];

            return logHeader;
        }
    }
}
