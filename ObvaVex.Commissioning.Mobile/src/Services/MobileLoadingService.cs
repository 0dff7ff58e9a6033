using ObvaVex.Components.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Provides logic for start/stop operations methods.
    /// </summary>
    public class MobileLoadingService : ObvaVex.DisposableEntity, ILoadingService
    {
        /// <summary>
        /// Dispatcher service to manage UI changes thread-safe.
        /// </summary>
        public IDispatcherService DispatcherService { get; private set; }
        /// <summary>
        /// Checks if there are operation executing transactions.
        /// </summary>
        public bool HasOperations => operations.Count > 0;
        /// <summary>
        /// Platform specific service for set main view enabled/disabled for interaction during loading.
        /// </summary>
        public IPlatformService PlatformService { get; private set; }
        /// <summary>
        /// Gets or sets the popup service used to control popups management as loadings.
        /// </summary>
        public Contracts.IPopupService PopupService { get; private set; }
        /// <summary>
        /// Gets the counter of requests suspended.
        /// </summary>
        public int SuspendedRequests { get; private set; }
        /// <summary>
        /// Collection of currently operations executed.
        /// </summary>
        private readonly IList<LoadingOperation> operations;
        /// <summary>
        /// Semaphore that synchronize the suspend treatment for loading and indeterminated states.
        /// </summary>
        private readonly SemaphoreSlim semaphoreSlim;

        /// <summary>
        /// Instantiates a new instance of MobileLoadingService.
        /// </summary>
        /// <param name="dispatcherService">Dispatcher service to manage UI changes thread-safe.</param>
        /// <param name="platformService">Platform specific service for set main view enabled/disabled for interaction during loading.</param>
        /// <param name="popupService">Defines a popup service to shows/hides progress when needed.</param>
        public MobileLoadingService(IDispatcherService dispatcherService, IPlatformService platformService, Contracts.IPopupService popupService)
        {
            if (dispatcherService == null)
                throw new ArgumentNullException(nameof(dispatcherService));

            if (platformService == null)
                throw new ArgumentNullException(nameof(platformService));

            if (popupService == null)
                throw new ArgumentNullException(nameof(popupService));

            DispatcherService = dispatcherService;
            PlatformService = platformService;
            PopupService = popupService;

            operations = new List<LoadingOperation>();
            semaphoreSlim = new SemaphoreSlim(1, 1);
        }

        #region ILoadingService methods

        /// <summary>
        /// Ends a transaction executed previously.
        /// </summary>
        /// <param name="operation">Loading operation.</param>    
        /// <returns>Task.</returns>
        public virtual async Task EndOperation(LoadingOperation operation)
        {
            await RemoveOperation(operation);
        }

        /// <summary>
        /// Executes an action that can be represented as a loading transaction.
        /// For long-running operations records a loading transaction until complete it
        /// by calling to EndOperation.
        /// </summary>
        /// <param name="operation">Loading operation.</param>
        /// <param name="action">Action to execute.</param>
        /// <returns>An awaitable task.</returns>
        /// <exception cref="ArgumentNullException">arguments cannot be null.</exception>
        public virtual async Task ExecuteOperationAsync(LoadingOperation operation, Action action)
        {
            await AddOperation(operation);

            await Task.Run(async () =>
            {
                await ExecuteSafeAction(operation, action);
            });
        }

        /// <summary>
        /// Executes a function that can be represented as a loading transaction.
        /// For long-running operations records a loading transaction until complete it
        /// by calling to EndOperation.
        /// </summary>
        /// <typeparam name="T">Generic type for function to execute.</typeparam>
        /// <param name="operation">Loading operation.</param>
        /// <param name="action">Function to execute.</param>
        /// <returns>An awaitable task that retrieve the specific value.</returns>
        /// <exception cref="ArgumentNullException">arguments cannot be null.</exception>
        public virtual async Task<T> ExecuteOperationAsync<T>(LoadingOperation operation, Func<T> action)
        {
            await AddOperation(operation);

            return await Task.Run(async () =>
            {
                return await ExecuteSafeAction(operation, action);
            });
        }

        /// <summary>
        /// Executes an asyncronous action that can be represented as a loading transaction.
        /// For long-running operations records a loading transaction until complete it
        /// by calling to EndOperation.
        /// </summary>
        /// <param name="operation">Loading operation.</param>
        /// <param name="action">Asyncronous action to execute.</param>
        /// <returns>An awaitable task that retrieve the specific value.</returns>
        /// <exception cref="ArgumentNullException">arguments cannot be null.</exception>
        public virtual async Task ExecuteOperationAsync(LoadingOperation operation, Func<Task> action)
        {
            await AddOperation(operation);

            await Task.Run(async () =>
            {
                await ExecuteSafeActionAsync(operation, action);
            });
        }

        /// <summary>
        /// Executes an asyncronous method that can be represented as a loading transaction.
        /// For long-running operations records a loading transaction until complete it
        /// by calling to EndOperation.
        /// </summary>
        /// <typeparam name="T">Generic type for asyncronous method to execute.</typeparam>
        /// <param name="operation">Loading operation.</param>
        /// <param name="action">Asyncronous method to execute.</param>
        /// <returns>An awaitable task that retrieve the specific value.</returns>
        /// <exception cref="ArgumentNullException">arguments cannot be null.</exception>
        public virtual async Task<T> ExecuteOperationAsync<T>(LoadingOperation operation, Func<Task<T>> action)
        {
            await AddOperation(operation);

            return await Task.Run(async () =>
            {
                return await ExecuteSafeActionAsync(operation, action);
            });
        }

        /// <summary>
        /// Resumes loading progress dialog when the app is restored from background
        /// because it can be hidden during background time.
        /// </summary>
        /// <returns>Task.</returns>
        public virtual async Task Resume()
        {
            if (SuspendedRequests > 0)
                SuspendedRequests--;

            if (SuspendedRequests > 0)
                return;

            for (int i = 0; i < operations.Count; i++)
            {
                var operation = operations[i];

                if (!operation.IsCompleted)
                    await AppearIfNotCompletedDelayed(operation);
            }
        }

        /// <summary>
        /// Display the current progress of an operation.
        /// </summary>
        /// <param name="state">Display the specific progress state of current operation.</param>
        /// <param name="progress">The current progress of the current operation.</param>
        /// <param name="message">Message to show during operation.</param>
        /// <returns>Task.</returns>
        public virtual async Task ShowProgress(LoadingState state, double progress = 0, string message = null)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Suspends processing of requests when the application is moved to the background.
        /// </summary>
        /// <returns>Task.</returns>
        public virtual async Task Suspend()
        {
            ++SuspendedRequests;

            if (SuspendedRequests > 1)
                return;

            PlatformService.EnableMainView();
            await PopupService.HideProgress();
        }
        #endregion

        #region Add & remove methods

        private async Task AddOperation(LoadingOperation operation)
        {
            await DispatcherService.ExecuteOnUiThreadAsync(async () =>
            {
                await semaphoreSlim.WaitAsync();

                try
                {
                    if (operation == null)
                        return;

                    if (operations.Contains(operation))
                        return;

                    //Checks if there are another operation that is running
                    //in order to deactivate its last item changed event
                    if (operations.LastOrDefault() != null)
                        operations.Last().PropertyChanged -= Operation_PropertyChanged;

                    //Adds the new operation
                    operations.Add(operation);

                    //Subscribes its last item changed event
                    operation.PropertyChanged += Operation_PropertyChanged;

                    if (SuspendedRequests > 0)
                        return;

                    if (operations.Count == 1)
                        PlatformService.DisableMainView(true);

                    if (operation.Delay > 0)
                        _ = AppearIfNotCompletedDelayed(operation);
                    else
                        await AppearIfNotCompleted(operation);
                }
                finally
                {
                    semaphoreSlim.Release();
                }
            });
        }

        private async Task AppearIfNotCompletedDelayed(LoadingOperation operation)
        {
            int delay = operation.Delay;

            if (operation.StartTime.HasValue)
            {
                var now = DateTime.Now;
                var timeSpan = now.Subtract(operation.StartTime.Value);

                delay -= (int)timeSpan.TotalMilliseconds;
            }

            if (delay < 0)
                delay = 0;

            try
            {
                await Task.Delay(delay);

                await Task.Run(async () =>
                {
                    await DispatcherService.ExecuteOnUiThreadAsync(async () =>
                    {
                        await AppearIfNotCompleted(operation);
                    });
                }, operation.CancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async Task AppearIfNotCompleted(LoadingOperation operation)
        {
            if (SuspendedRequests == 0 && !operation.IsCompleted)
            {
                PlatformService.DisableMainView(true);
                await PopupService.ShowProgress(operation);
            }
        }

        private void ExecuteSafeActionBegin(LoadingOperation operation)
        {
            operation.StartTime = DateTime.Now;
        }

        private async Task ExecuteSafeActionFinalize(LoadingOperation operation)
        {
            operation.IsCompleted = true;
            await RemoveOperation(operation);
        }

        private async Task ExecuteSafeActionAsync(LoadingOperation operation, Func<Task> action)
        {
            try
            {
                ExecuteSafeActionBegin(operation);
                await action();
            }
            catch (Exception)
            {
                operation.IsCanceled = true;
                throw;
            }
            finally
            {
                await ExecuteSafeActionFinalize(operation);
            }
        }

        private async Task<T> ExecuteSafeActionAsync<T>(LoadingOperation operation,
            Func<Task<T>> action)
        {
            var result = default(T);

            try
            {
                ExecuteSafeActionBegin(operation);
                result = await action();
            }
            catch
            {
                operation.IsCanceled = true;
                throw;
            }
            finally
            {
                await ExecuteSafeActionFinalize(operation);
            }

            return result;
        }

        private async Task ExecuteSafeAction(LoadingOperation operation, Action action)
        {
            try
            {
                ExecuteSafeActionBegin(operation);
                action();
            }
            catch (Exception)
            {
                operation.IsCanceled = true;
                throw;
            }
            finally
            {
                await ExecuteSafeActionFinalize(operation);
            }
        }

        private async Task<T> ExecuteSafeAction<T>(LoadingOperation operation,
            Func<T> action)
        {
            var result = default(T);

            try
            {
                ExecuteSafeActionBegin(operation);
                result = action();
            }
            catch (Exception)
            {
                operation.IsCanceled = true;
                throw;
            }
            finally
            {
                await ExecuteSafeActionFinalize(operation);
            }

            return result;
        }

        private async Task RemoveOperation(LoadingOperation operation)
        {
            await DispatcherService.ExecuteOnUiThreadAsync(async () =>
            {
                await semaphoreSlim.WaitAsync();

                try
                {
                    if (operations.FirstOrDefault(item => !item.IsCompleted) == null &&
                        SuspendedRequests == 0)
                    {
                        PlatformService.EnableMainView();
                        await PopupService.HideProgress();
                    }

                    if (operation == null)
                        return;

                    if (!operations.Contains(operation))
                        return;

                    operation.PropertyChanged -= Operation_PropertyChanged;

                    operations.Remove(operation);

                    if (operations.Count == 0)
                    {
                        PlatformService.EnableMainView();
                        await PopupService.HideProgress();
                        return;
                    }

                    operations.Last().PropertyChanged += Operation_PropertyChanged;
                    if (operations.Last().Delay > 0)
                        _ = AppearIfNotCompletedDelayed(operations.Last());
                    else
                        await AppearIfNotCompleted(operations.Last());
                }
                finally
                {
                    semaphoreSlim.Release();
                }
            });
        }

        private void Operation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is LoadingOperation operation)
            {
                if (operation != null)
                {
                    switch (e.PropertyName)
                    {
                        case "Cancelable":
                        case "Indeterminate":
                        case "Message":
                        case "Progress":
                        case "ProgressFormat":
                        case "Title":
                        case "Total":
                            PopupService.ShowProgress(operation);
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
