using System;
using System.Threading.Tasks;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Runs work on the main thread of Xamarin.Forms (<see cref="Device"/>) or in the background; the failures of the work
    /// nobody waits for are reported through <see cref="UnhandledTaskException"/>.
    /// </summary>
    public class FormsDispatcherService : IDispatcherService, ITaskService
    {
        #region Events
        /// <inheritdoc/>
        public event EventHandler<TaskExceptionEventArgs> UnhandledTaskException;
        #endregion

        #region IDispatcherService
        /// <inheritdoc/>
        public bool CheckAccess() => !Device.IsInvokeRequired;

        /// <inheritdoc/>
        public void ExecuteOnUiThread(Action action) => ExecuteOnUiThread<object>(() => { action(); return null; });

        /// <inheritdoc/>
        public void ExecuteOnUiThreadAsync(Action action) => Device.BeginInvokeOnMainThread(() => Report(action));

        /// <inheritdoc/>
        public Task ExecuteOnUiThreadAsync(Func<Task> action) => Device.InvokeOnMainThreadAsync(action);

        /// <inheritdoc/>
        public Task<T> ExecuteOnUiThreadAsync<T>(Func<Task<T>> action) => Device.InvokeOnMainThreadAsync(action);

        /// <inheritdoc/>
        public T ExecuteOnUiThread<T>(Func<T> action) => CheckAccess() ? action() : Device.InvokeOnMainThreadAsync(action).GetAwaiter().GetResult();

        /// <inheritdoc/>
        public void ExecuteOnBackgroundThread(Action action) => Task.Run(() => Report(action));
        #endregion

        private void Report(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                UnhandledTaskException?.Invoke(this, new TaskExceptionEventArgs(e));
            }
        }
    }
}
