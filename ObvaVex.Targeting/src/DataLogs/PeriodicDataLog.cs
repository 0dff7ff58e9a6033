/*
 * Reads periodic logs, whose samples come at a fixed interval, for two header versions. In version
 * 1 the header is followed by a bitmap with one power-on bit per sample. TryGetLogRecords reads
 * that bitmap itself and gives each slot a time stamp derived from the start time and the
 * interval. Version 2 is read by the base class. ReadData passes the size of the block that
 * follows the header to ReadLogRecords: the bitmap in version 1, one uint per sample in version 2.
 * It then reads the header again and drops samples overwritten in the meantime. Any other version
 * throws NotSupportedException.
 */
using ObvaVex.Components.Services;
using ObvaVex.Targeting.DataLogs.Headers;
using ObvaVex.Targeting.DataLogs.Utils;
using System;
using System.Threading;

namespace ObvaVex.Targeting.DataLogs
{
    public class PeriodicDataLog : DataLog<PeriodicLogHeader>
    {
        public override uint DataSize => GetDataSize();

        /// <summary>
        /// Built on each access so the message shows the header version at that moment.
        /// </summary>
        private NotSupportedException VersionNotSupportedException =>
            new NotSupportedException($"{nameof(PeriodicDataLog)}: Header version {Header.Info.Version} not supported");

        public PeriodicDataLog(PeriodicLogHeader header) : base(header)
        {
        }

        public override (string, DataLogRecordsCollection) TryGetLogRecords(ReadLogData readDataFunc, long timeAdjustment, CancellationToken token)
        {
            byte version = Header.Info.Version;
            switch (version)
            {
                case 1:
                    {
                        //Read the power on log bytes and build the log data collection
                        DataLogRecordsCollection data = new DataLogRecordsCollection();
                        uint timeStamp;
                        // The power-on bitmap follows the header at MemoryOffset + HeaderSize; on
                        // a read error no records are returned.
                        uint powerOnSize = GetPowerOnHeaderSize();
                        (string error, byte[] bytes) = readDataFunc(MemoryOffset + HeaderSize, powerOnSize, null, 0, 0, token);
                        if (!string.IsNullOrEmpty(error))
                            return (error, null);

                        // The last index must lie inside the ring of SamplesCount slots; otherwise
                        // a generic error text is returned.
                        if (Header.LastSampleIndex >= Header.SamplesCount)
                        {
                            error = Resources.TargetingStrings.Error;
                            return (error, null);
                        }

                        // A full buffer whose last index is not the final slot has wrapped, so the
                        // slots above LastSampleIndex hold older samples. They are added from the
                        // top slot down, starting one interval before StartLogTime and going one
                        // interval further back each step. Example: SamplesCount 5,
                        // LastSampleIndex 1, StartLogTime 1000, SampleTime 10 give slot 4 at 990,
                        // slot 3 at 980 and slot 2 at 970.
                        if (Header.CurrentSamplesCount == Header.SamplesCount && Header.LastSampleIndex != Header.SamplesCount - 1)
                        {
                            //If the index rolled back insert the power off logs (rolling back)
                            timeStamp = Header.StartLogTime - Header.SampleTime;
                            // The adjustment is signed, so the sum is done in long and then cut
                            // back to uint.
                            timeStamp = (uint)((long)timeStamp + timeAdjustment);
                            for (int i = (int)Header.SamplesCount - 1; i > Header.LastSampleIndex; i--)
                            {
                                // Slot i is bit i % 8 of byte i / 8, least significant bit first;
                                // slot 10 is bit 2 of byte 1.
                                bool val = (bytes[i / 8] & (1 << (i % 8))) != 0;
                                data.Add((uint)i, timeStamp, val, null);
                                timeStamp -= Header.SampleTime;
                            }
                        }

                        // Slots 0 to LastSampleIndex follow: slot 0 at StartLogTime, each next
                        // slot one interval later.
                        timeStamp = Header.StartLogTime;
                        timeStamp = (uint)((long)timeStamp + timeAdjustment);
                        for (int i = 0; i <= Header.LastSampleIndex; i++)
                        {
                            bool val = (bytes[i / 8] & (1 << (i % 8))) != 0;
                            data.Add((uint)i, timeStamp, val, null);
                            timeStamp += Header.SampleTime;
                        }

                        return (null, data);
                    }
                case 2:
                    return base.TryGetLogRecords(readDataFunc, timeAdjustment, token);
                default:
                    throw VersionNotSupportedException;
            }
        }

        /// <summary>
        /// The size passed to ReadLogRecords is the block after the header: the bitmap for version
        /// 1, or one uint per sample for version 2 (100 samples give 400 bytes).
        /// </summary>
        protected override string ReadData(ReadLogData readDataFunc, long timeAdjustment, bool cacheTimeStamp, uint timeStamp,
            DataLogRecordsCollection logRecords, LoadingOperation operation, long operationOffset, long operationTot, CancellationToken token)
        {
            string error = null;
            switch (Header.Info.Version)
            {
                case 1:
                    error = ReadLogRecords(readDataFunc, logRecords, GetPowerOnHeaderSize(), cacheTimeStamp, timeStamp,
                        operation, operationOffset, operationTot, token);
                    break;
                case 2:
                    error = ReadLogRecords(readDataFunc, logRecords, Header.SamplesCount * sizeof(uint),
                        cacheTimeStamp, timeStamp, operation, operationOffset, operationTot, token);
                    break;
                default:
                    throw VersionNotSupportedException;
            }

            if (!string.IsNullOrWhiteSpace(error))
                return error;

            //Read the updated header to check if some samples are overwritten
            (error, byte[] bytes) = readDataFunc(MemoryOffset, HeaderSize, null, 0, 0, token);

            if (!string.IsNullOrWhiteSpace(error))
                return error;

            // Skips the 12-byte info block (8 + 1 + 1 + 2) and keeps the rest, CRC included; the
            // parser reads only fixed offsets.
            byte[] headerBytes = bytes.Slice(12, Header.Info.Length - 12);
            var newHeader = ObvaVex.Targeting.DataLogs.Utils.LogUtils.ParsePeriodicLogHeader(headerBytes);
            // If the device moved its last index during the read, the step count modulo the ring
            // size is taken and each variable's samples are sliced from that count on. Example:
            // SamplesCount 10, old index 8, new index 2 give diff -6, which becomes 4.
            if (Header.LastSampleIndex != newHeader.LastSampleIndex)
            {
                //If the last sample index is changed remove the overwritten samples
                Variables.ForEach(v =>
                {
                    long diff = (long)newHeader.LastSampleIndex - Header.LastSampleIndex;
                    if (diff < 0)
                        diff += Header.SamplesCount;

                    v.Samples = v.Samples.Slice((int)diff);
                });
            }

            return error;
        }

        /// <summary>
        /// Adds the last index and the start and last log times to the fields the base class
        /// updates.
        /// </summary>
        protected override void UpdateHeaderData(PeriodicLogHeader header)
        {
            base.UpdateHeaderData(header);
            Header.LastSampleIndex = header.LastSampleIndex;
            Header.StartLogTime = header.StartLogTime;
            Header.LastLogTime = header.LastLogTime;
        }

        /// <summary>
        /// One bit per sample, rounded up to whole bytes: 20 samples give 2 bytes plus 1 for the 4
        /// leftover bits, so 3.
        /// </summary>
        private uint GetPowerOnHeaderSize()
        {
            uint powerOnBitsCount = Header.SamplesCount;
            uint powerOnTotalSize = powerOnBitsCount / 8;
            if (powerOnBitsCount % 8 != 0)
                powerOnTotalSize++;

            return powerOnTotalSize;
        }

        /// <summary>
        /// The base size plus the version-specific block after the header; unknown versions throw.
        /// </summary>
        private uint GetDataSize()
        {
            switch (Header.Info.Version)
            {
                case 1:
                    return base.DataSize + GetPowerOnHeaderSize();
                case 2:
                    return base.DataSize + Header.SamplesCount * sizeof(uint);
                default:
                    throw VersionNotSupportedException;
            }
        }
    }
}
