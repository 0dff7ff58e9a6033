using System;
using ObvaVex.Commissioning.Utils;

namespace ObvaVex.Commissioning.Services
{
    /// <summary>
    /// Logs the errors of the workspace to the diagnostic log
    /// </summary>
    public class LoggerService
    {
        public void Error(string message, Exception exception)
        {
            DebugLogsUtils.WriteLine(string.Format("[{0}] {1}: {2}{3}{4}", DateTime.UtcNow, message, exception.Message, Environment.NewLine, exception.StackTrace));
        }
    }
}
