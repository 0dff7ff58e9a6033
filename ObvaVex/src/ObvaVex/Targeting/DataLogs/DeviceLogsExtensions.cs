using System;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Targeting.DataLogs.Utils;
using ObvaVex.Utils;

namespace ObvaVex.Targeting.DataLogs
{
    /// <summary>
    /// Caching of device logs for the cloud
    /// </summary>
    public static class DeviceLogsExtensions
    {
        /// <summary>
        /// Writes the logs in cloud format ("{device}_{serial}_{time}.json": the <see cref="CloudLogsInfo"/> and the
        /// descriptions of the logged variables in each language) to the folder, or to the log queue folder when null
        /// </summary>
        public static void CacheCloudLogsInfo(this DeviceLogs deviceLogs, CommissioningInfo commissioningInfo, LanguageData[] languages, string folder, ulong serialNumber, string deviceName)
        {
            var variables = (deviceLogs.Logs ?? new BaseDataLog[0]).SelectMany(log => log.Variables).Select(v => v.Name).Distinct().ToList();
            var cache = new
            {
                Info = new CloudLogsInfo(deviceLogs, serialNumber),
                Application = commissioningInfo.Info,
                Descriptions = (languages ?? new LanguageData[0]).ToDictionary(l => l.Name, l => l.Values.Where(v => variables.Contains(v.Name)).ToDictionary(v => v.Name, v => v.Text))
            };

            folder ??= CommissioningConstants.LogQueueDirectory;
            Directory.CreateDirectory(folder);
            JsonUtils.ToJson(cache, PathUtils.Combine(folder, $"{deviceName}_{serialNumber}_{DateTime.UtcNow:yyyyMMddHHmmss}.json"));
        }
    }
}
