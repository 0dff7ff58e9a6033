using System;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Utils;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Runs actions in the background so that their failures are logged instead of thrown
    /// </summary>
    public static class TaskUtils
    {
        /// <summary>
        /// Runs the action in the background, logging an exception under the caller name
        /// </summary>
        public static Task DoAction(Action action, string caller = null)
        {
            return DoAction(action, CancellationToken.None, caller);
        }

        /// <summary>
        /// Runs the action in the background unless the token is cancelled, logging an exception under the caller name
        /// </summary>
        public static Task DoAction(Action action, CancellationToken token, string caller = null)
        {
            return DoAction<object>(() => { action(); return null; }, caller, token);
        }

        /// <summary>
        /// Runs the asynchronous action in the background, logging an exception under the caller name
        /// </summary>
        public static Task DoAction(Func<Task> action, string caller = null)
        {
            return Task.Run(async () =>
            {
                try
                {
                    await action();
                }
                catch (Exception ex)
                {
                    Log(ex, caller);
                }
            });
        }

        /// <summary>
        /// Runs the function in the background, logging an exception under the caller name
        /// </summary>
        /// <returns>The value of the function, or the default value if it failed</returns>
        public static Task<T> DoAction<T>(Func<T> action, string caller = null)
        {
            return DoAction(action, caller, CancellationToken.None);
        }

        /// <summary>
        /// Runs the function in the background unless the token is cancelled, logging an exception under the caller name
        /// </summary>
        /// <returns>The value of the function, or the default value if it failed</returns>
        public static Task<T> DoAction<T>(Func<T> action, string caller, CancellationToken token)
        {
            return Task.Run(() =>
            {
                try
                {
                    return action();
                }
                catch (Exception ex)
                {
                    Log(ex, caller);
                    return default;
                }
            }, token);
        }

        /// <summary>
        /// Runs the action in the background after the milliseconds indicated
        /// </summary>
        public static async Task DoActionDelayed(int milliseconds, Action action, string caller = null)
        {
            await Task.Delay(milliseconds);
            await DoAction(action, caller);
        }

        /// <summary>
        /// Blocks the current thread for the milliseconds indicated
        /// </summary>
        public static void Delay(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        private static void Log(Exception ex, string caller)
        {
            if (ex != null)
                DebugLogsUtils.WriteLine(string.Format("[{0}] Error in {1}: {2}", DateTime.UtcNow, caller, ex.Message));
        }
    }
}
