using System.Threading;
using ObvaVex.Components.Services;
using ObvaVex.Targeting.DataLogs.Headers;
using ObvaVex.Targeting.DataLogs.Utils;

namespace ObvaVex.Targeting.DataLogs
{
    /// <summary>Alarm log: its records are read with the timestamps that follow the header, like an event log.</summary>
    public class AlarmDataLog : DataLog<AlarmLogHeader>
    {
        public override uint DataSize => base.DataSize + (Header.SamplesCount * 4);

        public AlarmDataLog(AlarmLogHeader header) : base(header)
        {
        }

        protected override string ReadData(ReadLogData readDataFunc, long timeAdjustment, bool cacheTimeStamp, uint timeStamp, DataLogRecordsCollection logRecords, LoadingOperation operation, long operationOffset, long operationTot, CancellationToken token)
        {
            return ReadLogRecords(readDataFunc, logRecords, Header.SamplesCount * 4, cacheTimeStamp, timeStamp, operation, operationOffset, operationTot, token);
        }
    }
}
