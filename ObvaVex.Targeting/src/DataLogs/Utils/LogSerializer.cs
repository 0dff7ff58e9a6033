/*
 * Exports DeviceLogs as CSV text or a CSV file, and as JSON through CloudLogsInfo. The CSV opens
 * with name/value rows for device time, retrieving time, time adjustment and geolocation. Each log
 * then gets its UUID in 16 hex digits, its name, ID and kind, and a header row of UTC time stamps
 * taken from the first variable. One row per variable with its sample values follows. Blank rows
 * separate the blocks.
 */
using CsvHelper;
using ObvaVex.Utils;
using System.Linq;
using System.Text;

namespace ObvaVex.Targeting.DataLogs.Utils
{
    public static class LogSerializer
    {
        public static string ToCSV(this DeviceLogs deviceLogs)
        {
            var builder = new StringBuilder();
            using (var writer = new System.IO.StringWriter(builder))
            {
                // The builder is read only after both writers are disposed, so any buffered CSV
                // output is already in it.
                using (var csv = new CsvWriter(writer))
                {
                    //Project data
                    csv.WriteField("DeviceTime"); csv.WriteField(deviceLogs.DeviceTimeUTC); csv.NextRecord();
                    csv.WriteField("RetrievingTime"); csv.WriteField(deviceLogs.RetrievingTimeUTC); csv.NextRecord();
                    csv.WriteField("TimeAdjustment"); csv.WriteField(deviceLogs.TimeAdjustment); csv.NextRecord();
                    csv.WriteField("Geolocation"); csv.WriteField(deviceLogs.Geolocation); csv.NextRecord();
                    csv.NextRecord();

                    //Write logs
                    foreach (var log in deviceLogs.Logs)
                    {
                        //Device UUID
                        csv.WriteField("DeviceUUID"); csv.WriteField(log.DeviceUUID.ToString("X16")); csv.NextRecord();

                        //Write log header
                        csv.WriteField("Name");
                        csv.WriteField(log.Name);
                        csv.NextRecord();
                        csv.WriteField("ID");
                        csv.WriteField(log.ID);
                        csv.NextRecord();
                        csv.WriteField("Kind");
                        csv.WriteField(log.Kind.ToString());
                        csv.NextRecord();
                        csv.NextRecord();

                        //Write the Header/Names row
                        csv.WriteField("Name/TimeStamp");
                        // With no variables the time stamp row holds only its label cell.
                        var timeStamps = log.Variables?.FirstOrDefault()?.Samples.Select(item => item.DateTimeUTC).ToArray();
                        if (timeStamps != null)
                        {
                            foreach (var value in timeStamps)
                                csv.WriteField(value);
                        }
                        csv.NextRecord();

                        //Parse all variables data
                        foreach (var variable in log.Variables)
                        {
                            csv.WriteField(variable.Name);
                            // A null value is written as an empty field so the cells stay in line
                            // with the time stamp columns.
                            foreach (var sample in variable.Samples)
                                csv.WriteField(sample.Value ?? string.Empty);
                            csv.NextRecord();
                        }
                        // A blank row ends each log block.
                        csv.NextRecord();
                    }
                }
            }
            return builder.ToString();
        }

        public static void ToCSV(this DeviceLogs deviceLogs, string filePath)
        {
            string content = ToCSV(deviceLogs);
            // Overwrites any existing file; WriteAllText writes UTF-8 without a byte order mark.
            System.IO.File.WriteAllText(filePath, content);
        }
    
        public static string ToJson(this DeviceLogs deviceLogs, bool formatted = true)
        {
            // The logs are first flattened into CloudLogsInfo, with the default UUID of 0 used
            // when no log gives one.
            CloudLogsInfo info = new CloudLogsInfo(deviceLogs);
            return ToJson(info, formatted);
        }

        public static void ToJson(this DeviceLogs deviceLogs, string filePath, bool formatted = true)
        {
            CloudLogsInfo info = new CloudLogsInfo(deviceLogs);
            ToJson(info, filePath, formatted);
        }

        public static string ToJson(this CloudLogsInfo cloudLogsInfo, bool formatted = true)
        {
            // Formatted output goes through JsonUtils.SerializeObject, the other case through
            // JsonUtils.ToJson.
            if (formatted)
                return JsonUtils.SerializeObject(cloudLogsInfo);
            else
                return JsonUtils.ToJson(cloudLogsInfo);
        }

        public static void ToJson(this CloudLogsInfo cloudLogsInfo, string filePath, bool formatted = true)
        {
            if (formatted)
                JsonUtils.SerializeObject(cloudLogsInfo, filePath);
            else
                JsonUtils.ToJson(cloudLogsInfo, filePath);
        }
    }
}
