/*
 * Blocks the caller until an async delegate finishes, starting it on the thread-pool scheduler so
 * its awaits don't resume on the blocked caller's context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public static class AsyncHelper
    {
        private static readonly TaskFactory _myTaskFactory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        /// <summary>
        /// Unwrap yields the inner task, and GetResult rethrows its exception directly rather than
        /// wrapped in an AggregateException.
        /// </summary>
        public static TResult RunSync<TResult>(Func<Task<TResult>> func) => _myTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();

        public static void RunSync(Func<Task> func) => _myTaskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
    }
}
