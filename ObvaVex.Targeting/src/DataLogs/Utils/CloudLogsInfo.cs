/*
 * Flattens a DeviceLogs result into read-only objects for JSON export. These carry device and
 * project data and, for each log, its identity and one list of UTC time stamps. Each variable
 * contributes its name and sample values. CloudLogsInfo builds one CloudLogData per log, and each
 * CloudLogData builds one CloudLoggedVariable per variable.
 */
using ObvaVex.Services;
using ObvaVex.Utils;
using System;
using System.Linq;

namespace ObvaVex.Targeting.DataLogs.Utils
{
    public class CloudLogsInfo
    {
        public string Geolocation { get; }
        public string TimeZone { get; }
        public string TimeZoneName { get; }
        public string DeviceTime { get; }
        public string RetrievingTime { get; }
        public long TimeAdjustment { get; }
        public ulong DeviceUUID { get; }
        public Guid ProjectGuid { get; }
        public string ProjectVersion { get; }
        public uint ModelGeometry { get; }
        public CloudLogData[] Logs { get; }

        public CloudLogsInfo(DeviceLogs deviceLogs, ulong defaultUUID = 0)
        {
            Geolocation = deviceLogs.Geolocation.ToString();
            TimeZone = deviceLogs.Timezone;
            TimeZoneName = deviceLogs.TimeZoneName;
            DeviceTime = deviceLogs.DeviceTimeUTC;
            RetrievingTime = deviceLogs.RetrievingTimeUTC;
            TimeAdjustment = deviceLogs.TimeAdjustment;
            // The UUID comes from the first log; if the log list is null or empty, or its first
            // entry is null, defaultUUID is used.
            DeviceUUID = deviceLogs.Logs?.FirstOrDefault()?.DeviceUUID ?? defaultUUID;
            ProjectGuid = deviceLogs.ProjectGuid;
            ProjectVersion = deviceLogs.ProjectVersion;
            ModelGeometry = deviceLogs.ModelGeometry;
            // Logs stays null when the source list is null.
            Logs = deviceLogs.Logs?.Select(log => new CloudLogData(log)).ToArray();
        }
    }

    public class CloudLogData
    {
        public ulong ID { get; }
        public LogKind Kind { get; }
        public string Name { get; }
        public string[] TimeStamps { get; }
        public CloudLoggedVariable[] Variables { get; }

        public CloudLogData(BaseDataLog log)
        {
            // A null log leaves every property at its default instead of throwing.
            if (log == null)
                return;

            ID = log.ID;
            Kind = log.Kind;
            Name = log.Name;

            //Take the time stamps from the first variable
            TimeStamps = log.Variables?.FirstOrDefault()?.Samples.Select(sample => sample.DateTimeUTC).ToArray();

            //Parse the variables
            Variables = log.Variables.Select(variable => new CloudLoggedVariable(variable)).ToArray();
        }
    }

    public class CloudLoggedVariable
    {
        public string Name { get; }
        public object[] Values { get; }

        public CloudLoggedVariable(LoggedVariable variable)
        {
            Name = variable.Name;
            // Values follow the sample order, so position n matches the log's n-th time stamp when
            // variables share their time stamps.
            Values = variable.Samples.Select(sample => sample.Value).ToArray();
        }
    }
}
