/*
 * Lets a WaitHandle be awaited without blocking a thread. The result is true when the handle is
 * signaled and false on timeout. Cancellation cancels the returned task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    public static class WaitHandleExtension
    {
        public static async Task<Boolean> WaitOneAsync(this WaitHandle handle, Int32 millisecondsTimeout, CancellationToken cancellationToken)
        {
            RegisteredWaitHandle registeredHandle = null;
            CancellationTokenRegistration tokenRegistration = default(CancellationTokenRegistration);
            try
            {
                var tcs = new TaskCompletionSource<Boolean>();
                // A one-shot thread-pool wait completes the task source with the inverse of the
                // timed-out flag.
                registeredHandle = ThreadPool.RegisterWaitForSingleObject(
                    handle, (state, timedOut) => ((TaskCompletionSource<Boolean>)state).TrySetResult(!timedOut), tcs, millisecondsTimeout, true);
                tokenRegistration = cancellationToken.Register(state => ((TaskCompletionSource<Boolean>)state).TrySetCanceled(), tcs);
                return await tcs.Task;
            }
            finally
            {
                // Both the wait registration and the token registration are released however the
                // wait ends.
                registeredHandle?.Unregister(null);

                tokenRegistration.Dispose();
            }
        }

        public static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout, CancellationToken cancellationToken)
        {
            // The timeout in milliseconds is cast to an int.
            return WaitOneAsync(handle, (Int32)timeout.TotalMilliseconds, cancellationToken);
        }

        public static Task<Boolean> WaitOneAsync(this WaitHandle handle, CancellationToken cancellationToken)
        {
            // -1 waits with no timeout.
            return WaitOneAsync(handle, -1, cancellationToken);
        }

        public static Task<Boolean> WaitOneAsync(this WaitHandle handle)
        {
            return WaitOneAsync(handle, -1, CancellationToken.None);
        }
    }
}
