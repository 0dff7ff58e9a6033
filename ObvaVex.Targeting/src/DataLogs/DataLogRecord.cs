/*
 * Holds one log entry: its position in the log, adjusted timestamp, optional power state and
 * optional sample bytes that DataLog.AddRecord consumes when present.
 */
using System;

namespace ObvaVex.Targeting.DataLogs
{
    public class DataLogRecord
    {

        public uint Index { get; }

        public bool? PowerOn { get; }

        public uint Timestamp { get; }

        public byte[] Payload { get; set; }

        public DataLogRecord(uint index, uint timestamp, bool? powerOn = null, byte[] payload = null)
        {
            Index = index;
            PowerOn = powerOn;
            Timestamp = timestamp;
            Payload = payload;
        }

    }
}
