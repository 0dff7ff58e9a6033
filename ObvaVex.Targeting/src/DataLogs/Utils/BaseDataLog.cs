using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObvaVex.Components.Services;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;

namespace ObvaVex.Targeting.DataLogs.Utils
{
    /// <summary>Log of the device memory, whatever its header.</summary>
    public abstract class BaseDataLog
    {
        #region Fields
        private readonly List<LoggedVariable> variables = new List<LoggedVariable>();
        #endregion

        #region Properties
        /// <summary>Gets the size of the log data in bytes.</summary>
        public abstract uint DataSize { get; }

        /// <summary>Gets the UUID of the device that wrote the log.</summary>
        public abstract ulong DeviceUUID { get; }

        /// <summary>Gets the size of the log header in bytes.</summary>
        public abstract uint HeaderSize { get; }

        /// <summary>Gets the identifier of the log.</summary>
        public abstract ushort ID { get; }

        /// <summary>Gets the kind of the log.</summary>
        public abstract LogKind Kind { get; }

        /// <summary>Gets or sets the address of the log in the device memory.</summary>
        [JsonIgnore]
        public uint MemoryOffset { get; set; }

        /// <summary>Gets or sets the name of the log.</summary>
        public string Name { get; set; }

        /// <summary>Gets the registry key where the timestamp of the last record read is cached.</summary>
        public abstract string RegistryKey { get; }

        /// <summary>Gets the size of a sample in bytes.</summary>
        public abstract uint SampleSize { get; }

        /// <summary>Gets the size of the whole log (header and data) in bytes.</summary>
        public uint Size => HeaderSize + DataSize;

        /// <summary>Gets the variables of the log, ordered by their position in a sample.</summary>
        public LoggedVariable[] Variables => variables.ToArray();
        #endregion

        #region Methods
        /// <summary>Adds a variable to the log, or updates the one with the same name.</summary>
        public void AddOrUpdateVariable(string name, DataKind dataKind, uint bitOffset, float factor, int increment)
        {
            var variable = variables.FirstOrDefault(v => v.Name == name);
            if (variable == null)
                variables.Add(variable = new LoggedVariable(name));

            variable.DataKind = dataKind;
            variable.BitOffset = bitOffset;
            variable.Factor = factor;
            variable.Increment = increment;
            variables.Sort((a, b) => a.BitOffset.CompareTo(b.BitOffset));
        }

        /// <summary>Checks if the device holds records newer than the ones already read.</summary>
        public abstract bool TryCheckForUpdates(ReadLogData readDataFunc, long timeAdjustment, CancellationToken token, out string error);

        /// <summary>Reads the timestamps of the records.</summary>
        public abstract (string, DataLogRecordsCollection) TryGetLogRecords(ReadLogData readDataFunc, long timeAdjustment, CancellationToken token);

        /// <summary>Reads the samples of the records newer than the timestamp indicated.</summary>
        public abstract string UpdateData(ReadLogData readDataFunc, long timeAdjustment, bool cacheTimeStamp, uint timeStamp, DataLogRecordsCollection logRecords, LoadingOperation operation, long operationOffset, long operationTot, CancellationToken token);
        #endregion
    }
}
