/*
 * Handles event logs, whose data area holds a table of SamplesCount 4-byte timestamps ahead of the
 * sample data. ReadData loads samples from past that table. It then rereads the header and
 * compares LastSampleIndex with the cached value. When the index has moved, it drops that many of
 * the oldest samples from each variable.
 */
using ObvaVex.Components.Services;
using ObvaVex.Targeting.DataLogs.Utils;
using ObvaVex.Targeting.DataLogs.Headers;
using ObvaVex.Targeting.Resources;
using System;
using System.Threading;

namespace ObvaVex.Targeting.DataLogs
{
    public class EventDataLog : DataLog<EventLogHeader>
    {

        /// <summary>
        /// For example 20 samples of 8 bytes give 160 bytes of samples plus 80 bytes of timestamps,
        /// 240 in all.
        /// </summary>
        public override uint DataSize => base.DataSize + (Header.SamplesCount * 4);

        #region Constructor

        public EventDataLog(EventLogHeader header) : base(header)
        {
        }

        #endregion 

        #region Methods

        protected override void UpdateHeaderData(EventLogHeader header)
        {

            base.UpdateHeaderData(header);
            Header.LastSampleIndex = header.LastSampleIndex;
        }

        public override (string, DataLogRecordsCollection) TryGetLogRecords(ReadLogData readDataFunc, long timeAdjustment, CancellationToken token)
        {
            var records = new DataLogRecordsCollection();
            var size = Header.CurrentSamplesCount * 4; // TimeStamps are 4 bytes long, records length must be read anyway since its a continuum

            var (error, data) = readDataFunc(MemoryOffset + HeaderSize, size, null, 0, 0, token);
            if (!string.IsNullOrEmpty(error))
                return (error, null);

            for (uint i = 0; i < Header.CurrentSamplesCount; i++)
            {
                var timestamp = BitConverter.ToUInt32(data, (int)(i * 4));
                timestamp = (uint)((long)timestamp + timeAdjustment);
                records.Add(index: i, timestamp: timestamp);
            }
            return (null, records);
        }

        protected override string ReadData(ReadLogData readDataFunc, long timeAdjustment, bool cacheTimeStamp, uint timeStamp, DataLogRecordsCollection logRecords, LoadingOperation operation, long operationOffset, long operationTot, CancellationToken token)
        {

            // Skips the full timestamp table, sized by capacity SamplesCount, to reach the first
            // sample.
            var additionalDataOffset = Header.SamplesCount * 4;
            var error = ReadLogRecords(readDataFunc, logRecords, additionalDataOffset, cacheTimeStamp, timeStamp, operation, operationOffset, operationTot, token);
            if (!string.IsNullOrWhiteSpace(error))
                return error;

            // Read header - Last Sample Index
            (error, byte[] data) = readDataFunc(MemoryOffset, HeaderSize, null, 0, 0, token);
            if (!string.IsNullOrWhiteSpace(error))
                return error;
            // Drops the first 12 bytes, which hold UUID, kind, version and length, before parsing
            // the event-specific fields.
            var allData = data.Slice(12, Header.Info.Length - 12);
            var newHeader = LogUtils.ParseEventLogHeader(allData);

            if (Header.LastSampleIndex != newHeader.LastSampleIndex)
            {
                // Update Samples Offset
                Variables.ForEach( v=>
                {
                    // Handles wraparound of the ring index: with 100 samples, moving from 95 to 5
                    // gives -90 + 100 = 10 samples dropped.
                    long indexOffset = newHeader.LastSampleIndex - Header.LastSampleIndex;
                    if (indexOffset < 0)
                        indexOffset += Header.SamplesCount;

                    // Samples returns the samples sorted by timestamp, so slicing removes the
                    // oldest ones.
                    v.Samples = v.Samples.Slice((int)indexOffset);
                });

            }
            return null;
        }

        #endregion 
    }
}
