using System;
using ObvaVex.Commissioning.Utils;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    /// <summary>
    /// Records the exceptions the app handles without showing them
    /// </summary>
    public static class ExceptionManager
    {
        /// <summary>
        /// Adds a line on a handled exception to the diagnostic log
        /// </summary>
        /// <param name="source">Class that handled the exception</param>
        /// <param name="message">What was handled</param>
        public static void Trace(string source, string message)
        {
            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {source}: {message}");
        }
    }
}
