/*
 * Provides the shared reading logic for one log described by its header. The header supplies
 * sizes, ID, kind and device UUID. TryGetLogRecords reads the block of 4-byte timestamps stored
 * right after the header. ReadLogRecords then fetches the sample bytes for records newer than a
 * cut-off and passes each sample to AddRecord, which splits it among the variables by bit offset.
 * A cut-off timestamp kept in the registry under RegistryKey lets repeated reads skip records
 * already loaded, and TryCheckForUpdates compares freshly read timestamps against it. UpdateData
 * is the entry point: it returns at once for a log with no current samples and otherwise defers to
 * the subclass's ReadData.
 */
using ObvaVex.Targeting.DataLogs.Headers;
using ObvaVex.Targeting.DataLogs.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;
using ObvaVex.Components.Services;

namespace ObvaVex.Targeting.DataLogs
{
    public abstract class DataLog<T> : BaseDataLog where T : BaseLogHeader
    {
        /// <summary>
        /// Backing field for RegistryService; it is resolved from IoC on first access and reused
        /// afterwards.
        /// </summary>
        private Components.Services.IRegistryService registryService;

        #region Public Properties 

        /// <summary>
        /// Bytes of sample storage, for example 100 samples of 12 bytes give 1200; EventDataLog
        /// adds its timestamp table on top of this.
        /// </summary>
        public override uint DataSize => Header.SamplesCount * Header.SampleLength;

        [JsonIgnore]
        public T Header { get; }

        public override uint HeaderSize => Header.Info.Length;

        public override ushort ID => Header.LogID;

        public override LogKind Kind => Header.Info.LogKind;

        public override ulong DeviceUUID => Header.Info.DeviceUUID;

        public override uint SampleSize => Header.SampleLength;

        /// <summary>
        /// nameof on a generic type yields the bare name, so the key has the same prefix for every
        /// header type, e.g. UUID 42 and ID 3 give "DataLog-42-3-v2".
        /// </summary>
        public override string RegistryKey => $"{nameof(DataLog<T>)}-{DeviceUUID}-{ID}-v2";

        public Components.Services.IRegistryService RegistryService => registryService ?? (registryService = IoC.Instance.Resolve<Components.Services.IRegistryService>());

        #endregion 

        #region Constructor

        public DataLog(T header)
        {
            Header = header;
        }

        #endregion 

        #region Virtual Methods

        /// <summary>
        /// A PowerOn value of false replaces the data with null, so every variable gets a
        /// null-valued sample at that timestamp; a null PowerOn is treated like powered on. Each
        /// variable's width is the gap to the next variable's BitOffset, so widths only make sense
        /// when Variables is in ascending BitOffset order.
        /// </summary>
        protected void AddRecord(DataLogRecord record, byte[] data)
        {
            if (record.PowerOn is bool powerOn)
                if (!powerOn)
                    data = null;

            for (int i = 0; i < Variables.Length; i++)
            {
                // The last variable takes the bits left in the data: offsets 0, 16 and 48 with 8
                // bytes give widths 16, 32 and 16. With null data this width is negative, but
                // AddSample does not read the width when data is null.
                int bitCount = (int)((i == Variables.Length-1) ? ((data?.Length ?? 0) * 8 - Variables[i].BitOffset) : (Variables[i + 1].BitOffset - Variables[i].BitOffset));
                Variables[i].AddSample(record.Timestamp, data, bitCount);
            }
        }

        /// <summary>
        /// Samples begin after the header plus additionalDataOffset. Only records strictly newer
        /// than the cut-off are decoded. Returns null on success or the first read error; samples
        /// decoded before an error stay in the variables.
        /// </summary>
        protected string ReadLogRecords(ReadLogData readDataFunc, DataLogRecordsCollection logRecords, uint additionalDataOffset, bool cacheTimeStamp, uint timeStamp, LoadingOperation operation, long operationOffset, long operationTot, CancellationToken token)
        {

            var memorySections = new LogMemoryManager(MemoryOffset + HeaderSize + additionalDataOffset, Header.SampleLength);
            List<DataLogRecord> recordList;
            if (cacheTimeStamp)
            {
                RegistryService.TryGetValue(RegistryKey, out uint lastCachedTimestamp);
                // With caching on, the cut-off is the larger of the stored registry value and the
                // caller's timestamp.
                timeStamp = lastCachedTimestamp > timeStamp ? lastCachedTimestamp : timeStamp;
            }


            recordList = logRecords.Where(item => item.Timestamp > timeStamp).ToList();
            // The code below treats each section as a run of consecutive records starting at
            // StartRecordIndex, read with a single call.
            foreach (var record in recordList)
                memorySections.AddRecord(record.Index);

            // Device reads are skipped only when every selected record already carries its
            // payload; an empty selection also takes this branch and adds nothing.
            if (!recordList.Any(r => r.Payload == null))
            {
                recordList.ForEach(r => AddRecord(r, r.Payload));
            }
            else
            {
                long opOffset = 0;
                foreach (var section in memorySections.Sections)
                {
                    // operationOffset plus opOffset places this read within the overall progress
                    // range of operationTot bytes.
                    var (error, data) = readDataFunc(section.Offset, section.Size, operation, operationOffset + opOffset, operationTot, token);
                    if (!string.IsNullOrEmpty(error))
                        return error;
                    for (uint i = 0; i < section.RecordsCount; i++)
                    {
                        var recordIndex = section.StartRecordIndex + i;
                        var offset = i * Header.SampleLength;
                        // The i-th sample of the section starts i sample lengths into the block,
                        // for example i = 3 with 12-byte samples starts at byte 36.
                        var sampleData = data.Slice((int)offset, (int)Header.SampleLength);
                        var record = logRecords[recordIndex];
                        AddRecord(record, sampleData);
                    }
                    // Advances the progress position by the bytes just read, so the next section
                    // continues from there.
                    opOffset += section.Size;
                }
            }

            return null;
        }

        protected abstract string ReadData(ReadLogData readDataFunc, long timeAdjustment, bool cacheTimeStamp, uint timeStamp, DataLogRecordsCollection logRecords, LoadingOperation operation, long operationOffset, long operationTot, CancellationToken token );

        /// <summary>
        /// Header has no setter, so the fresh values are copied into the existing header object.
        /// </summary>
        protected virtual void UpdateHeaderData(T header)
        {
            Header.CurrentSamplesCount = header.CurrentSamplesCount;
            Header.CRC = header.CRC;
        }

        /// <summary>
        /// Returns true when any record on the device is newer than the cached timestamp; a read
        /// error returns false and is passed out through error.
        /// </summary>
        public override bool TryCheckForUpdates(ReadLogData readDataFunc, long timeAdjustment, CancellationToken token, out string error)
        {
            RegistryService.TryGetValue(RegistryKey, out uint lastCacheTimeStamp);
            (error, DataLogRecordsCollection logRecords) = TryGetLogRecords(readDataFunc, timeAdjustment, token);

            if (!string.IsNullOrWhiteSpace(error))
                return false;

            return logRecords.Where(item => item.Timestamp > lastCacheTimeStamp).ToArray().Length > 0;

        }

        public override (string, DataLogRecordsCollection) TryGetLogRecords(ReadLogData readDataFunc, long timeAdjustment, CancellationToken token)
        {
            var records = new DataLogRecordsCollection();
            var size = Header.CurrentSamplesCount * 4; // TimeStamps are 4 bytes long, records length must be read anyway since its a continuum

            // Reads one 4-byte timestamp per current sample from the start of the data area.
            var (error, data) = readDataFunc(MemoryOffset + HeaderSize, size, null, 0, 0, token);
            if (!string.IsNullOrEmpty(error))
                return (error, null);

            for (uint i = 0; i < Header.CurrentSamplesCount; i++)
            {
                var timestamp = BitConverter.ToUInt32(data, (int)(i * 4));
                // The adjustment is added in 64-bit arithmetic and cast back to uint, e.g. 1000
                // with an adjustment of -200 gives 800.
                timestamp = (uint)((long)timestamp + timeAdjustment);
                // The index is the record's position in the timestamp table; ReadLogRecords later
                // uses it to locate the record's sample bytes.
                records.Add(index: i, timestamp: timestamp);
            }
            return (null, records);
        }

        public override string UpdateData(ReadLogData readDataFunc, long timeAdjustment, bool cacheTimeStamp, uint timeStamp, DataLogRecordsCollection logRecords, LoadingOperation operation, long operationOffset, long operationTot, CancellationToken token)
        {
            // An empty log counts as success and triggers no device read.
            if (this.Header.CurrentSamplesCount == 0)
                return null;

            return ReadData(readDataFunc, timeAdjustment, cacheTimeStamp, timeStamp, logRecords, operation, operationOffset, operationTot, token);
        }

        #endregion

    }
}
