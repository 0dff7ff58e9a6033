using System;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Utils;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Runs actions so that their failures are logged instead of thrown
    /// </summary>
    public static class TaskUtils
    {
        /// <summary>
        /// Runs the action, logging an exception under the caller name
        /// </summary>
        public static void DoAction(Action action, string caller)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                DebugLogsUtils.WriteLine(string.Format("[{0}] Error in {1}: {2}", DateTime.UtcNow, caller, ex.Message));
            }
        }

        /// <summary>
        /// Blocks the current thread for the milliseconds indicated
        /// </summary>
        public static void Delay(int milliseconds)
        {
            Task.Delay(milliseconds).Wait();
        }
    }
}
