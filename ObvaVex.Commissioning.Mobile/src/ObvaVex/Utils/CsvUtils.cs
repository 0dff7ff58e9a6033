using System.Collections.Generic;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Writes the CSV reports
    /// </summary>
    public static class CsvUtils
    {
        /// <summary>
        /// Gets the configuration of the reports: ';' separated, current culture
        /// </summary>
        public static Configuration GetDefaultConfiguration()
        {
            return new Configuration { Delimiter = ";" };
        }

        /// <summary>
        /// Writes the records as CSV text
        /// </summary>
        public static string ToCsv<T>(IEnumerable<T> records, Configuration configuration)
        {
            using (var writer = new StringWriter())
            {
                using (var csv = new CsvWriter(writer, configuration))
                {
                    csv.WriteRecords(records);
                }
                return writer.ToString();
            }
        }

        /// <summary>
        /// Writes the records as a CSV file
        /// </summary>
        public static void ToCsv<T>(IEnumerable<T> records, string filePath, Configuration configuration)
        {
            File.WriteAllText(filePath, ToCsv(records, configuration));
        }
    }
}
