/*
 * Exports logged variable values as a spreadsheet. WriteTwoWayTable arranges the groups into a
 * grid. Each row holds one timestamp and each column holds one variable. XlsxWriter turns the
 * first row of the grid into column headers and the remaining rows into data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GDS.XLSX;
using ObvaVex.Commissioning.Mobile.Services;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    public class ExcelUtils
    {
        /// <summary>
        /// Throws ArgumentException for a blank path or no groups. The first group defines the
        /// columns, so later groups must have no more logs than it does. For example, 2 groups of 3
        /// logs give a grid of 3 rows by 4 columns.
        /// </summary>
        public static void WriteTwoWayTable(string filePath, List<LogsForTimestamp> timestampGroupings, Dictionary<string, string> descriptions)
        {
            if (string.IsNullOrWhiteSpace(filePath) || timestampGroupings == null || timestampGroupings.Count == 0)
            {
                throw new ArgumentException();
            }

            var associatedLogs = timestampGroupings.First().AssociatedLogs;

            var rows = timestampGroupings.Count + 1;
            var cols = associatedLogs.Count + 1;
            string[][] values = new string[rows][];
            for (var i = 0; i < values.Length; i++)
            {
                values[i] = new string[cols];
            }

            var col = 1;
            // First row
            associatedLogs.ForEach(
                log =>
                {
                    values[0][0] = " ";
                    // The header is the variable name, followed by " - description" when a
                    // non-blank description exists. A null suffix adds nothing.
                    values[0][col] = log.VarName
                      + ((descriptions.ContainsKey(log.VarName) && !string.IsNullOrWhiteSpace(descriptions[log.VarName])) ? " - " + descriptions[log.VarName] : null);

                    // Row 1 is filled from the first group's logs. Its timestamp cell is taken
                    // from those logs themselves.
                    values[1][0] = log.TimeStampString;
                    values[1][col++] = log.ConvertedTextValue;
                });

            // Timestamp | Values
            var row = 2;
            // Later groups start at row 2, with the group timestamp in column 0 and the values
            // after it.
            timestampGroupings.Skip(1).ForEach(
                group =>
                {
                    col = 0;
                    values[row][col++] = group.TimestampString;
                    group.AssociatedLogs.ForEach(
                        log =>
                        {
                            values[row][col++] = log.ConvertedTextValue;
                        });

                    row++;
                });

            XlsxWriter.WriteEntries(filePath, values);
        }
    }

    public static class XlsxWriter
    {
        public static void WriteEntries(string filePath, string[][] values)
        {
            DataTable dt = new DataTable("Sheet1");

            // Header texts become DataTable column names, so they must be unique. A duplicate name
            // throws.
            values[0].ForEach(c => dt.Columns.Add(c, typeof(string)));

            for (int i = 1; i < values.Length; i++)
            {
                dt.Rows.Add(values[i]);
            }

            new XLSXGenerator().SaveXLSX(dt, filePath);
        }
    }
}
