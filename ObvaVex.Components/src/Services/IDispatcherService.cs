using System;
using System.Threading.Tasks;

namespace ObvaVex.Components.Services
{
    /// <summary>Interface to be used to sychronize with the UI/Main thread.</summary>
    public interface IDispatcherService
    {
        /// <summary>
        /// Determines whether the current thread is the UI/Main thread.
        /// </summary>
        /// <returns>True if the current thread is the UI/Main thread.</returns>
        bool CheckAccess();

        /// <summary>Executes on the UI/Main thread synchronously.</summary>
        /// <param name="action">Action to be executed on the UI/Main thread.</param>
        void ExecuteOnUiThread(Action action);

        /// <summary>Executes asynchronously the specified action on the main thread.</summary>
        /// <param name="action">Action to be executed.</param>
        void ExecuteOnUiThreadAsync(Action action);

        /// <summary>Executes asynchronously the specified action on the main thread asynchronously.</summary>
        /// <param name="action">Action to be executed.</param>
        /// <returns>Task to track the execution of the specified action.</returns>
        Task ExecuteOnUiThreadAsync(Func<Task> action);

        /// <summary>Executes on the main thread asynchronously a function.</summary>
        /// <typeparam name="T">The result type of the function.</typeparam>
        /// <param name="action">Function to be executed.</param>
        /// <returns>Task to track the execution of the specific method.</returns>
        Task<T> ExecuteOnUiThreadAsync<T>(Func<Task<T>> action);

        /// <summary>Executes synchronously the specified action on the main thread.</summary>
        /// <param name="action">Action to be executed.</param>
        /// <typeparam name="T">The result type of the function.</typeparam>
        /// <returns>The result of the the function executed on the UI/Main thread.</returns>
        T ExecuteOnUiThread<T>(Func<T> action);

        /// <summary>Executes asynchronously the specified action on a background thread.</summary>
        /// <param name="action">Action to be executed.</param>
        void ExecuteOnBackgroundThread(Action action);
    }
}
