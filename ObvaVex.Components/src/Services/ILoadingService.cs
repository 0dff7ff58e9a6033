using System;
using System.Threading.Tasks;

namespace ObvaVex.Components.Services
{
    /// <summary>Interface that abstracts the operations to manage the TaskbarProgress.</summary>
    public interface ILoadingService
    {
        /// <summary>Ends a progress operation.</summary>
        /// <param name="operation">The operation to be terminate.</param>
        Task EndOperation(LoadingOperation operation);

        /// <summary>Executes asynchronously an operation of unknown size, calling BeginOperation and EndOperation.</summary>
        /// <param name="operation">The type of operation.</param>
        /// <param name="action">The action to be executed.</param>
        Task ExecuteOperationAsync(LoadingOperation operation, Action action);

        /// <summary>Executes asynchronously an operation of unknown size that returns a value, calling BeginProgress and EndProgress.</summary>
        /// <typeparam name="T">The type of the return value.</typeparam>
        /// <param name="operation">The operation itself.</param>
        /// <param name="action">The function to be executed.</param>
        /// <returns>The value returned by the function execution.</returns>
        Task<T> ExecuteOperationAsync<T>(LoadingOperation operation, Func<T> action);

        /// <summary>Executes asynchronously an operation of unknown size, calling BeginOperation and EndOperation.</summary>
        /// <param name="operation">The type of operation.</param>
        /// <param name="awaitableAction">The asynchronous action to be executed.</param>
        Task ExecuteOperationAsync(LoadingOperation operation, Func<Task> awaitableAction);

        /// <summary>Executes asynchronously an operation of unknown size that returns a value, calling BeginOperation and EndOperation.</summary>
        /// <typeparam name="T">The type of the return value.</typeparam>
        /// <param name="operation">The operation itself.</param>
        /// <param name="awaitableAction">The asynchronous function to be executed.</param>
        /// <returns>The value returned by the function execution.</returns>
        Task<T> ExecuteOperationAsync<T>(LoadingOperation operation, Func<Task<T>> awaitableAction);

        /// <summary>Reactivates the paused operation.</summary>
        Task Resume();

        /// <summary>Shows a loading progress.</summary>
        /// <param name="state">The state of the progress.</param>
        /// <param name="progress">The progress value.</param>
        /// <param name="message">The message to be show on the progress.</param>
        Task ShowProgress(LoadingState state, double progress = 0, string message = null);

        /// <summary>Saves the current state of the progress and pauses it for some operation.</summary>
        Task Suspend();
    }
}
