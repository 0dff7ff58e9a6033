using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObvaVex.Components.Services;
using ObvaVex.Targeting.DataLogs.Headers;
using ObvaVex.Targeting.DataLogs.Utils;
using ObvaVex.Communication;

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
            var error = ReadLogRecords(readDataFunc, logRecords, Header.SamplesCount * 4, cacheTimeStamp, timeStamp, operation, operationOffset, operationTot, token);
            foreach (var record in logRecords.Where(r => r.Payload?.Length >= 3))
            {
                DateTime time = record.Timestamp.FromDeviceTime();
                Datas.Add(new AlarmData { ID = BitConverter.ToUInt16(record.Payload, 0), Activated = (record.Payload[2] & 1) != 0, DateTimeLocal = time, DateTimeCompensated = time });
            }
            return error;
        }

        /// <summary>Alarms read from the log: each sample holds the alarm identifier (2 bytes, little endian) and whether it was activated (bit 0 of the third byte).</summary>
        public List<AlarmData> Datas { get; } = new List<AlarmData>();

        #region Nested types

        /// <summary>An activation or deactivation of an alarm.</summary>
        public class AlarmData
        {
            public int ID { get; set; }

            public bool Activated { get; set; }

            public DateTime? DateTimeLocal { get; set; }

            public DateTime? DateTimeCompensated { get; set; }
        }

        /// <summary>Type of the value of a logged variable on the device.</summary>
        public enum DataTypes
        {
            Integer,
            Float,
            /// <summary>Password: never converted nor shown.</summary>
            Pw,
        }

        /// <summary>How the value of a logged variable is shown.</summary>
        public enum PresentationTypes
        {
            Number,
            BitMask,
            String,
        }

        /// <summary>Log category of a logged variable.</summary>
        public enum DataCategory
        {
            None,
        }

        /// <summary>Name, description and help that the user gave to a variable, with its defined name and description.</summary>
        public class CustomParameter
        {
            public CustomParameter(string name, string description, string customName, string customDescription, string customHelp)
            {
                Name = name;
                Description = description;
                CustomName = customName;
                CustomDescription = customDescription;
                CustomHelp = customHelp;
            }

            public string Name { get; }

            public string Description { get; }

            public string CustomName { get; set; }

            public string CustomDescription { get; set; }

            public string CustomHelp { get; set; }

            /// <summary>Gets or sets the correction added to the value of the variable.</summary>
            public float ScalarCorrection { get; set; }
        }

        #endregion
    }
}
