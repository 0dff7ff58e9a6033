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

        #region Nested types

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
