/*
 * Shows the app's dialogs on mobile by passing each request to the popup service inside
 * ExecuteForeground. ExecuteForeground suspends the loading service, waits while IsSleeping is
 * set, runs the dialog, and then resumes the loading service in a finally block. The synchronous
 * dialog overrides block their caller on the popup's task through AsyncHelper.RunSync. SaveFile
 * hands files to the platform share sheet on the UI thread. Platform subclasses supply BrowseFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using ObvaVex.Mobile.Contracts;
using ObvaVex.Utils;

using Xamarin.Essentials;

using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public abstract class MobileDialogService : DefaultDialogService, IMobileDialogService
    {        
        /// <summary>
        /// While this is true, every ExecuteForeground call waits in a 100 ms polling loop before
        /// showing anything, so a dialog stays pending until something sets it back to false.
        /// </summary>
        public bool IsSleeping { get; set; }

        public IPopupService PopupService { get; }

        public MobileDialogService(IDispatcherService dispatcherService, ILoadingService loadingService, IPopupService popupService) : base(dispatcherService, loadingService) => PopupService = popupService;

        /// <summary>
        /// One path gives a single-file share request, and any other count, zero included, gives a
        /// multiple-file request. Any exception, whether from building the ShareFile list or from
        /// the share itself, gives false. True comes back only once Share.RequestAsync has
        /// completed on the UI thread.
        /// </summary>
        public async Task<bool> SaveFile(params string[] path)
        {
            try
            {
                var files = path.Select(p => new ShareFile(p)).ToList();

                return await DispatcherService.ExecuteOnUiThreadAsync(async () =>
                {
                    try
                    {
                        if (files.Count == 1)
                        {
                            await Share.RequestAsync(new ShareFileRequest
                            {
                                Title = string.Empty,
                                File = files.First()
                            });
                        }
                        else
                        {
                            await Share.RequestAsync(new ShareMultipleFilesRequest
                            {
                                Title = string.Empty,
                                Files = files
                            });
                        }

                        return true;
                    }                    
                    catch(Exception)
                    {
                        return false;
                    }
                });
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The popup methods return tasks, so the Func&lt;Task&lt;T&gt;&gt; overload of
        /// ExecuteForeground is used, and RunSync blocks the caller until the dialog closes.
        /// </summary>
        public override string RequestInput(DialogInputSettings settings) => AsyncHelper.RunSync(() => ExecuteForeground(() => PopupService.RequestInput(settings)));

        public override int? RequestInteger(DialogInputIntegerSettings settings) => AsyncHelper.RunSync(() => ExecuteForeground(() => PopupService.RequestInteger(settings)));

        public override string[] SelectInput(DialogInputSettings settings) => AsyncHelper.RunSync(() => ExecuteForeground(() => PopupService.SelectInput(settings)));

        public override DialogResult ShowMessage(DialogMessageSettings settings) => AsyncHelper.RunSync(() => ExecuteForeground(() => PopupService.ShowMessage(settings)));

        /// <summary>
        /// The message is started and not awaited, so the method returns at once. The timeout, 2000
        /// ms by default, is passed through to the popup.
        /// </summary>
        public override void ShowMessageAsync(DialogMessageSettings settings, int timeoutMilliseconds = 2000) => ExecuteForeground(() => PopupService.ShowMessageAsync(settings, timeoutMilliseconds)).ConfigureAwait(false);

        public abstract Stream BrowseFile(string title, string defaultFileName, string defaultExtension, out string fileName);

        /// <summary>
        /// The synchronous overloads surround the loading suspension with fixed TaskUtils.Delay
        /// pauses. The finally block resumes the loading service even if the operation throws, and
        /// the exception then reaches the caller.
        /// </summary>
        protected T ExecuteForeground<T>(Func<T> operation)
        {
            var result = default(T);

            try
            {
                TaskUtils.Delay(250);
                LoadingService.Suspend();
                TaskUtils.Delay(250);

                while (IsSleeping)
                    TaskUtils.Delay(100);

                result = operation();
            }
            finally
            {
                TaskUtils.Delay(250);
                LoadingService.Resume();
            }

            return result;
        }

        protected void ExecuteForeground(Action operation)
        {
            try
            {
                TaskUtils.Delay(250);
                LoadingService.Suspend();
                TaskUtils.Delay(250);

                while (IsSleeping)
                    TaskUtils.Delay(100);

                operation();
            }
            finally
            {
                TaskUtils.Delay(250);
                LoadingService.Resume();
            }
        }

        /// <summary>
        /// This keeps the same order as the synchronous version without the fixed pauses. Resume is
        /// awaited in finally, so a throwing dialog still restores the loading service before the
        /// exception propagates.
        /// </summary>
        protected async Task<T> ExecuteForeground<T>(Func<Task<T>> operation)
        {
            var result = default(T);

            try
            {
                await LoadingService.Suspend();

                while (IsSleeping)
                    await Task.Delay(100);

                result = await operation();
            }
            finally
            {
                await LoadingService.Resume();
            }

            return result;
        }

        protected async Task ExecuteForeground(Func<Task> operation)
        {
            try
            {
                await LoadingService.Suspend();

                while (IsSleeping)
                    await Task.Delay(100);

                await operation();
            }
            finally
            {
                await LoadingService.Resume();
            }
        }
    }
}
