using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Utils
{
    /// <summary>
    /// Diagnostic log of the application: lines are kept in memory and appended to "debug.log" in <see cref="CommissioningConstants.DebugLogsDir"/> on <see cref="Save"/>
    /// </summary>
    public static class DebugLogsUtils
    {
        private static readonly StringBuilder pending = new StringBuilder();

        /// <summary>
        /// Adds a line to the log
        /// </summary>
        public static void WriteLine(string line)
        {
            Debug.WriteLine(line);
            lock (pending)
            {
                pending.AppendLine(line);
            }
        }

        /// <summary>
        /// Appends the pending lines to the log file
        /// </summary>
        public static void Save()
        {
            lock (pending)
            {
                DirectoryUtils.CreateDirIfNeeded(CommissioningConstants.DebugLogsDir);
                File.AppendAllText(PathUtils.Combine(CommissioningConstants.DebugLogsDir, "debug.log"), pending.ToString());
                pending.Clear();
            }
        }
    }
}
