using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.Mobile.DataModels;
using ObvaVex.Commissioning.Mobile.Services;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    /// <summary>
    /// Samples of one log of a device, to export as a spreadsheet
    /// </summary>
    public class ExcelLogData
    {
        public List<LogItem> LogInfo { get; set; }

        public DeviceInfoData DeviceInfo { get; set; }
    }

    /// <summary>
    /// Writes the spreadsheets of the exported logs
    /// </summary>
    public static class ExcelManager
    {
        /// <summary>
        /// Writes the samples of a log, a row each (device serial number, time, variable, value with its unit)
        /// </summary>
        /// <returns>True when the file is written</returns>
        public static bool GenerateFileForLog(ExcelLogData data, string filePath)
        {
            try
            {
                var rows = new[] { new[] { "Device", "Date", "Variable", "Value" } }
                    .Concat(data.LogInfo.Select(log => new[] { data.DeviceInfo?.SerialNumber, log.TimeStampString, log.VarName, log.ConvertedTextValue }))
                    .ToArray();
                XlsxWriter.WriteEntries(filePath, rows);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
