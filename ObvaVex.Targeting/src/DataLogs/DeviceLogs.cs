/*
 * Reads a device's log area and turns it into BaseDataLog objects holding decoded samples.
 * RetrieveLogs has to run first. It parses the generic header, walks the per-log headers laid out
 * after it, binds each log's variables from the commissioning layouts, marks the instance
 * initialized and then calls UpdateLogs. UpdateLogs reads every log's timestamps, computes a byte
 * total for progress, loads the data log by log and, when asked, stores each log's newest
 * timestamp in the registry. CheckForNewLogs rereads the headers and asks each log whether newer
 * records exist. Device timestamps are shifted by TimeAdjustment plus TimeStampOffset, both fixed
 * in the constructor.
 */
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Services;
using ObvaVex.Targeting.DataLogs.Utils;
using ObvaVex.Targeting.DataLogs.Headers;
using ObvaVex.Targeting.Resources;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;

namespace ObvaVex.Targeting.DataLogs
{
    public class DeviceLogs
    {

        #region private Fields

        /// <summary>
        /// Maximum Header lenght in Bytes
        /// </summary>
        private const ushort MAX_HEADER_LENGTH = 128;
        /// <summary>
        /// Source of the layouts and parameters used by LoadLayouts, and of the project identity
        /// copied in the constructor.
        /// </summary>
        private readonly CommissioningInfo commissioningInfo;

        /// <summary>
        /// Set only by RetrieveLogs after headers and layouts load without error; UpdateLogs
        /// refuses to run while it is false.
        /// </summary>
        private bool initialized;

        #endregion


        #region Public Properties 

        public DateTime DeviceTime { get; }

        public string DeviceTimeUTC { get; }

        public GeolocationPosition Geolocation { get; set; }

        public GenericLogsHeader Header { get; private set; }

        public BaseDataLog[] Logs { get; private set; }

        public uint ModelGeometry { get; }

        public Guid ProjectGuid { get; }

        public string ProjectVersion { get; }

        public DateTime RetrievingTime { get; }

        public string RetrievingTimeUTC { get; }

        public long TimeAdjustment { get; }

        public long TimeStampOffset { get; }

        public string Timezone { get; }

        public string TimeZoneName { get; }

        #endregion

        #region Constructor

        public DeviceLogs(CommissioningInfo commissioningInfo, DateTime deviceDateTime)
        {
            var now = DateTime.UtcNow;

            this.commissioningInfo = commissioningInfo;

            DeviceTime = deviceDateTime;
            DeviceTimeUTC = XmlConvert.ToString(DeviceTime, XmlDateTimeSerializationMode.Utc);
            // Rebuilt from its parts so the retrieval time keeps whole seconds only, in UTC.
            RetrievingTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, DateTimeKind.Utc);
            RetrievingTimeUTC = XmlConvert.ToString(RetrievingTime, XmlDateTimeSerializationMode.Utc);

            var deviceTimestamp = deviceDateTime.ToDeviceTime();
            var retrivieTimestamp = RetrievingTime.ToDeviceTime();
            // A device clock below the threshold is treated as unset, and its timestamps are
            // shifted by the gap to retrieval time; e.g. a device at 1000 read at retrieval value
            // 1000000000 gets an adjustment of 999999000.
            if (deviceTimestamp < 1262304000) // 01/01/2010
                TimeAdjustment = retrivieTimestamp - deviceTimestamp;
            if (commissioningInfo.DeviceInfo.LocalTimeOnly)
            {
                // now is UTC, and subtracting DateTime values ignores their Kind, so at UTC+2 the
                // result is -2 hours and TimeStampOffset is -7200.
                var offset = (now - now.ToLocalTime());
                TimeStampOffset = (long)offset.TotalSeconds;
            }

            Geolocation = GeolocationPosition.Unknown;
            // Timezone stays null when the resolved service is null.
            Timezone = IoC.Instance.Resolve<IPosixZoneService>()?.GetPosixString(TimeZoneInfo.Local);
            TimeZoneName = TimeZoneInfo.Local.DisplayName;
            ProjectGuid = commissioningInfo.Info.Guid;
            ProjectVersion = commissioningInfo.Info.Version;
            ModelGeometry = commissioningInfo.Info.Crc;
            // Stays empty until ReadHeaders sizes it from the generic header.
            Logs = new BaseDataLog[0];


        }

        #endregion

        #region Methods

        /// <summary>
        /// Steps run in order: generic header, log headers, layouts, then data; the first error
        /// string is returned and later steps are skipped.
        /// </summary>
        public string RetrieveLogs(ReadLogData readDataFunc, uint offset, bool cacheTimeStamp, uint timeStamp, LoadingOperation operation)
        {

            var error = ReadGenericHeader(readDataFunc, offset);
            if (!string.IsNullOrEmpty(error))
                return error;

            error = ReadHeaders(readDataFunc, offset);
            if (!string.IsNullOrEmpty(error))
                return error;

            error = LoadLayouts();
            if (!string.IsNullOrEmpty(error))
                return error;

            initialized = true;
            // This token source is handed to the progress operation through PushState, which makes
            // the operation the way to cancel the load.
            var cancellationTokenSource = new CancellationTokenSource();

            try
            {
                operation?.PushState(progressTotal: null, progressValue: null, incremental: true, message: string.Empty, cancellationToken: cancellationTokenSource);
                error = UpdateLogs(readDataFunc, cacheTimeStamp, timeStamp, operation, cancellationTokenSource.Token);
            }
            finally
            {
                // The pushed progress state is popped only when no cancellation was requested.
                if (!cancellationTokenSource.IsCancellationRequested)
                    operation?.PopState();
            }

            return error;
        }

        public string UpdateLogs(ReadLogData readDataFunc, bool cacheTimeStamp, uint timeStamp, LoadingOperation operation, CancellationToken token)
        {
            if (!initialized)
                return string.Format(TargetingStrings.DataLogNotInitialized, nameof(RetrieveLogs));

            // The first pass reads the timestamps of every log so the total byte count is known
            // before any sample data is loaded.
            var logRecords = new DataLogRecordsCollection[Logs.Length];
            long totalSize = 0;
            long completedSize = 0;


            for (int i = 0; i < Logs.Length; i++)
            {
                string error;
                (error, logRecords[i]) = Logs[i].TryGetLogRecords(readDataFunc, TimeAdjustment + TimeStampOffset, token);
                if (!string.IsNullOrEmpty(error))
                    return error;

                // Counts records newer than the combined adjustment times the sample size, e.g. 50
                // records of 12 bytes add 600.
                totalSize += logRecords[i].Count(r => r.Timestamp > TimeAdjustment + TimeStampOffset) * Logs[i].SampleSize;
            }

            for (int i = 0; i < Logs.Length; i++)
            {
                // completedSize is the progress offset at which this log's reads begin.
                var error = Logs[i].UpdateData(readDataFunc, TimeAdjustment + TimeStampOffset, cacheTimeStamp, timeStamp, logRecords[i], operation, completedSize, totalSize, token);
                if (!string.IsNullOrEmpty(error))
                    return error;
                completedSize += logRecords[i].Count(r => r.Timestamp > TimeAdjustment + TimeStampOffset) * Logs[i].SampleSize;

            }


            // Each non-empty log stores its newest timestamp under its RegistryKey, which becomes
            // the cut-off for later cached reads; empty logs leave their stored value unchanged.
            if (cacheTimeStamp)
            {
                for (int i = 0; i < Logs.Length; i++)
                {
                    if (logRecords[i].Count() > 0)
                        IoC.Instance.Resolve<IRegistryService>().TrySetValue(Logs[i].RegistryKey, logRecords[i].Select(l => l.Timestamp).Max());
                    
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds Logs from the headers but neither loads layouts nor sets initialized. It stops
        /// at the first log that reports newer records. A log whose read fails counts as having no
        /// updates, and its error is discarded.
        /// </summary>
        public bool CheckForNewLogs(ReadLogData readDataFunc, uint offset, out string error)
        {
            error = ReadGenericHeader(readDataFunc, offset);
            if (!string.IsNullOrEmpty(error))
                return false;

            error = ReadHeaders(readDataFunc, offset);
            if (!string.IsNullOrEmpty(error))
                return false;

            return Logs.Any(log => log.TryCheckForUpdates(readDataFunc, TimeAdjustment + TimeStampOffset, default, out string _));
        }

        /// <summary>
        /// Casts the header to the concrete type matching its LogKind; an unrecognized kind returns
        /// null. MemoryOffset is the address of this log's header.
        /// </summary>
        private BaseDataLog CreateLog(BaseLogHeader header, uint memoryOffset)
        {
            BaseDataLog log;
            switch (header.Info.LogKind)
            {
                case LogKind.Periodic:
                    log = new PeriodicDataLog((PeriodicLogHeader)header);
                    break;
                case LogKind.Event:
                    log = new EventDataLog((EventLogHeader)header);
                    break;
                case LogKind.Alarm:
                    log = new AlarmDataLog((AlarmLogHeader)header);
                    break;
                default:
                    return null;
            }
            log.MemoryOffset = memoryOffset;

            return log;
        }

        private string LoadLayouts()
        {

            foreach (var log in Logs)
            {
                // Alarm logs get no name or variables.
                if (log.Kind == LogKind.Alarm) continue; // alarms are not supported at the moment

                // A layout matches a log when its type is Log and its Id equals the log ID; a
                // missing match ends the load with an error, leaving earlier logs already filled
                // in.
                var layout = commissioningInfo.Layouts.FirstOrDefault(item => item.Type == CommissioningLayoutType.Log && item.Id == log.ID);
                if (layout == null)
                    return string.Format(TargetingStrings.LayoutInfoNotFoundForLog, log.ID);

                log.Name = layout.Name;

                foreach (var parameterLayout in layout.Parameters)
                {
                    var parameter = commissioningInfo.GetParameter(parameterLayout.Name);
                    // A layout offset is a byte position plus a bit within that byte, e.g. Offset
                    // 3, Bit 5 gives bit 29.
                    var bitOffset = parameterLayout.Offset * 8 + parameterLayout.Bit;

                    log.AddOrUpdateVariable(name: parameter.Name,
                                            dataKind: parameter.DataKind,
                                            bitOffset: bitOffset,
                                            factor: parameterLayout.Factor,
                                            increment: parameterLayout.Increment);

                }

            }

            return null;
        }

        private string ReadGenericHeader(ReadLogData readDataFunc, uint offset)
        {
            var error = TryGetGenericLogsHeader(readDataFunc, offset, out var header);
            if (!string.IsNullOrEmpty(error))
                return error;
            Header = header;
            return null;
        }

        /// <summary>
        /// Requires ReadGenericHeader to have succeeded. Logs is replaced by a new array of
        /// LogsCount entries before any log header is read.
        /// </summary>
        private string ReadHeaders(ReadLogData readDataFunc, uint offset)
        {
            if (Header == null)
                return string.Format(TargetingStrings.ItemNotInitialized, nameof(Header));


            Logs = new BaseDataLog[Header.LogsCount];

            // The first log header sits right after the generic header.
            offset += Header.HeaderLength; // Skip pass the last header

            for (var i = 0; i < Header.LogsCount; i++)
            {
                string error;
                BaseLogHeader logHeader;

                error = TryGetLogHeader(readDataFunc, offset, out logHeader);
                if (!string.IsNullOrEmpty(error))
                    return error;

                Logs[i] = CreateLog(logHeader, offset);
                // Advances by the log's Size so the next header is read where this log ends.
                offset += Logs[i].Size;
            }

            return null;
        }

        /// <summary>
        /// The length is read first from the 2 bytes after the version byte and must be from 1 to
        /// MAX_HEADER_LENGTH; only then is the whole header read and parsed.
        /// </summary>
        private string TryGetGenericLogsHeader(ReadLogData readDataFunc, uint offset, out GenericLogsHeader logsHeader)
        {

            logsHeader = null;

            // Header - Length
            var (error, data) = readDataFunc(offset + 1, 2, null);
            if (!string.IsNullOrEmpty(error))
                return error;
            ushort HeaderLength = BitConverter.ToUInt16(data, 0);

            if (HeaderLength == 0 || HeaderLength > MAX_HEADER_LENGTH)
                return TargetingStrings.InvalidHeaderLength;

            // Header
            (error, data) = readDataFunc(offset, (uint)HeaderLength, null);
            if (!string.IsNullOrEmpty(error))
                return error;

            // Generic Header
            error = TryParseGenericLogsHeader(data, out logsHeader);
            if (!string.IsNullOrEmpty(error))
                return error;

            return null;
        }

        /// <summary>
        /// Reads the fixed info block, validates the length it declares, reads the remaining header
        /// bytes and joins both parts before parsing. For example, a declared Length of 40 leads to
        /// a second read of 40 minus LogHeaderInfo.SIZE bytes.
        /// </summary>
        private string TryGetLogHeader(ReadLogData readDataFunc, uint offset, out BaseLogHeader header)
        {
            header = null;

            // Information
            var (error, infoData) = readDataFunc(address: offset, size: LogHeaderInfo.SIZE, null);
            if (!string.IsNullOrEmpty(error))
                return error;
            error = TryParseLogHeaderInfo(infoData, out LogHeaderInfo headerInfo);
            if (!string.IsNullOrEmpty(error))
                return error;

            offset += LogHeaderInfo.SIZE;

            // Full header
            (error, byte[] data) = readDataFunc(address: offset, size: (uint)headerInfo.Length - LogHeaderInfo.SIZE, null);
            if (!string.IsNullOrEmpty(error))
                return error;

            var fullHeader = new byte[infoData.Length + data.Length];
            infoData.CopyTo(fullHeader, 0);
            data.CopyTo(fullHeader, infoData.Length);

            // Header
            return LogUtils.TryParseLogHeader(fullHeader, headerInfo, out header);
        }

        /// <summary>
        /// The final two bytes hold a CRC16 over all preceding bytes; a mismatch rejects the header
        /// before any field is parsed.
        /// </summary>
        private string TryParseGenericLogsHeader(byte[] data, out GenericLogsHeader logsHeader)
        {
            logsHeader = null;

            // Parse CRC
            var crc= new Crc16();
            var headerCRC = BitConverter.ToUInt16(data, data.Length - 2);
            var computedCRC = crc.ComputeChecksum(data.Take(data.Length - 2).ToArray(), 0);
            if (computedCRC != headerCRC)
                return TargetingStrings.WrongGenericLogsHeaderCRC;

            // Parse Header
            var genericHeader = new GenericLogsHeader();
            // Layout: version 1 byte, header length 2, log count 2, logs CRC 4, spare bytes, CRC
            // 2.
            int index = 0;

            // Version
            genericHeader.Version = data[index];
            index++;

            // Header Length
            genericHeader.HeaderLength = BitConverter.ToUInt16(data, index);
            index += 2;

            // Number of Logs
            genericHeader.LogsCount = BitConverter.ToUInt16(data, index);
            index += 2;

            // Logs CRC
            genericHeader.LogsCRC = BitConverter.ToUInt32(data, index);
            index += 4;

            // Spare Bytes
            int spareBytesLength = genericHeader.HeaderLength - index - 2;
            genericHeader.SpareBytes = new byte[spareBytesLength];
            index += genericHeader.SpareBytes.Length;


            // CRC
            genericHeader.CRC = BitConverter.ToUInt16(data, index);

            logsHeader = genericHeader;

            return null;
        }

        /// <summary>
        /// Layout: device UUID 8 bytes, log kind 1, version 1, header length 2. Input shorter than
        /// LogHeaderInfo.SIZE is rejected before any field is read.
        /// </summary>
        private string TryParseLogHeaderInfo(byte[] data, out LogHeaderInfo headerInfo)
        {
            headerInfo = null;

            if (data.Length < LogHeaderInfo.SIZE)
                return string.Format(TargetingStrings.ReceivedNBytesInsteadOf, data.Length, LogHeaderInfo.SIZE);

            headerInfo = new LogHeaderInfo();
            int index = 0;

            // Device UUID
            headerInfo.DeviceUUID = BitConverter.ToUInt64(data, index);
            index += 8;

            // Log kind
            headerInfo.LogKind = (LogKind)data[index];
            index += 1;

            // Version
            headerInfo.Version = data[index];
            index += 1;

            // Lenght
            headerInfo.Length = BitConverter.ToUInt16(data, index);

            // The declared length must leave room beyond the info block and stay within
            // MAX_HEADER_LENGTH; otherwise headerInfo is reset to null.
            if (headerInfo.Length <= LogHeaderInfo.SIZE || headerInfo.Length > MAX_HEADER_LENGTH)
            {
                headerInfo = null;
                return TargetingStrings.InvalidHeaderLength;
            }

            return null;
        }




        #endregion 

    }
}
