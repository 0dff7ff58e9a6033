using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Services;
using Nito.AsyncEx;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public class PopupService : IPopupService
    {
        /// <summary>
        /// Mutual exclusion lock for the message settings
        /// </summary>
        private static AsyncLock MessageSettings_mutex { get; } = new AsyncLock();

        private static List<DialogMessageSettings> MessageSettings { get; } = new List<DialogMessageSettings>();

        
        private static ProgressDialogViewModel ProgressViewModel { get; set; }

        private static ProgressDialogView ProgressView { get; set; }

        /// <summary>
        /// Used to prevent opening the same dialog twice
        /// </summary>
        private static bool isEditParamVisible;
        private static bool isShowAlarmVisible;
        private static bool isConfirmChangesVisible;
        private static bool isShowExportVisible;
        private static bool isRequestInputVisible;
        private static bool isRequestIntegerVisible;
        private static bool isSelectInputVisible;
        private static bool isRequestMultipleCheckboxVisible;
        private static bool isRequestMultipleInputVisible;

        /// <summary>
        /// Checks if the devite should be kept on. Prevents the device go in sleep mode when a dialog is open
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> KeepScreenOn()
        {
            if (isEditParamVisible ||
                isShowAlarmVisible ||
                isConfirmChangesVisible ||
                isShowExportVisible ||
                isRequestInputVisible ||
                isRequestIntegerVisible ||
                isSelectInputVisible ||
                isRequestMultipleCheckboxVisible ||
                isRequestMultipleInputVisible)
            {
                return true;
            }

            if (ProgressViewModel != null)
            {
                return true;
            }

            using (await MessageSettings_mutex.LockAsync())
            {
                if (MessageSettings.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Edit a parameter.
        /// A <see cref="Task"/> that will complete when the user has closed the configuration page
        /// </summary>
        /// <param name="parameter">parameter to be edited</param>
        /// <returns></returns>
        public async Task EditParam(Parameter parameter)
        {
            if (isEditParamVisible)
            {
                return;
            }
            isEditParamVisible = true;

            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });


            ManualResetEvent closeDialogRequest = new ManualResetEvent(false);

            await PopupNavigation.Instance.PushAsync(new CustomParameterDialogView
            {
                BindingContext = new CustomParameterDialogViewModel(parameter, closeDialogRequest),
                CloseWhenBackgroundIsClicked = false
            }, true);

            await closeDialogRequest.WaitOneAsync();

            isEditParamVisible = false;

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });

        }

        /// <summary>
        /// Opens a dialog with the information of the alarm
        /// </summary>
        /// <param name="alarmInfo"></param>
        /// <returns></returns>
        public async Task ShowAlarm(AlarmInfoModel alarmInfo)
        {
            if (isShowAlarmVisible)
            {
                return;
            }
            isShowAlarmVisible = true;

            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });


            ManualResetEvent closeDialogRequest = new ManualResetEvent(false);

            await PopupNavigation.Instance.PushAsync(new AlarmInfoDialogView
            {
                BindingContext = new AlarmInfoDialogViewModel(alarmInfo, closeDialogRequest),
                CloseWhenBackgroundIsClicked = false
            }, true);

            await closeDialogRequest.WaitOneAsync();

            isShowAlarmVisible = false;

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });

        }

        #region Progress

        /// <summary>
        /// Shows the progress dialog a progress report
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        public async Task ShowProgress(LoadingOperation operation)
        {
            if (ProgressViewModel == null)
            {
                ProgressViewModel = new ProgressDialogViewModel(operation);
                ProgressView = new ProgressDialogView
                {
                    BindingContext = ProgressViewModel,
                    CloseWhenBackgroundIsClicked = false
                };

                await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
                {
                    DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                    await Task.CompletedTask;
                });

                await PopupNavigation.Instance.PushAsync(ProgressView, true);
            }
            else
            {
                ProgressViewModel.Update(operation);
            }
        }

        /// <summary>
        /// Hides the progress dialog
        /// </summary>
        /// <returns></returns>
        public async Task HideProgress()
        {
            if (ProgressViewModel != null)
            {
                var result = PopupNavigation.Instance.RemovePageAsync(ProgressView, true); // Does not call OnDisappearingAsync()
                ProgressView = null;
                ProgressViewModel = null;
                await result;

                await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
                {
                    DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                    await Task.CompletedTask;
                });
            }
        }

        #endregion

        /// <summary>
        /// Opens the ConfirmChanges dialog showing two subtitles with their respective subdata.
        /// The dialog awaits until the user presses the 'OK' button, returning 'true'
        /// if the user pressed ok; 'false' if the user cancelled the dialog; and 'null' if
        /// the dialog was closed with the back button
        /// </summary>
        /// <param name="title"></param>
        /// <param name="subtitle1"></param>
        /// <param name="subtitle2"></param>
        /// <param name="elements1"></param>
        /// <param name="elements2"></param>
        /// <param name="dialogButton"></param>
        /// <returns></returns>
        public async Task<bool?> ConfirmChanges(string title, string subtitle1, string subtitle2, IEnumerable<string> elements1, IEnumerable<string> elements2, DialogButton dialogButton)
        {
            if (isConfirmChangesVisible)
            {
                return null;
            }
            isConfirmChangesVisible = true;

            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });


            ManualResetEvent closeDialogRequest = new ManualResetEvent(false);

            var viewModel = new ConfirmChangesDialogViewModel(title, subtitle1, subtitle2, elements1, elements2, dialogButton, closeDialogRequest);

            await PopupNavigation.Instance.PushAsync(new ConfirmChangesDialogView
            {
                BindingContext = viewModel,
                CloseWhenBackgroundIsClicked = false
            }, true);

            await closeDialogRequest.WaitOneAsync();

            isConfirmChangesVisible = false;

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });

            return viewModel.Result;
        }

        /// <summary>
        /// Opens the ShowExportUpload dialog to export data.
        /// The dialog awaits until the user closes it, returning the chosen export settings;
        /// 'null' if the dialog is already open
        /// </summary>
        public async Task<(string, ExportType, (DateTime, DateTime))?> ShowExport(ExportRequest request)
        {
            if (isShowExportVisible)
            {
                return null;
            }
            isShowExportVisible = true;

            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });


            ManualResetEvent closeDialogRequest = new ManualResetEvent(false);

            var viewModel = new ExportDialogViewModel(request, closeDialogRequest);
            await PopupNavigation.Instance.PushAsync(new ExportDialogView
            {
                BindingContext = viewModel,
                CloseWhenBackgroundIsClicked = false
            }, true);

            await closeDialogRequest.WaitOneAsync();

            isShowExportVisible = false;

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });

            return viewModel.Result;
        }

        

        /// <summary>
        /// Opens a input dialog in which the user have to insert a string value.
        /// The dialog awaits until the user presses the 'OK' button, returning the input string if the user pressed ok; null in case the user cancelled the dialog
        /// </summary>
        /// <param name="settings">Settings of the dialog</param>
        /// <returns>The input string it the user pressed 'OK'; 'null' if the user cancelled the dialog</returns>
        public async Task<string> RequestInput(DialogInputSettings settings)
        {
            if (isRequestInputVisible)
            {
                return null;
            }
            isRequestInputVisible = true;

            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });


            ManualResetEvent closeDialogRequest = new ManualResetEvent(false);

            var viewModel = new RequestInputDialogViewModel(settings, closeDialogRequest);

            CancellationTokenRegistration? registration = null;
            if (settings.Token != null)
            {
                registration = settings.Token?.Register(() => closeDialogRequest.Set());
            }

            await PopupNavigation.Instance.PushAsync(new RequestInputDialogView
            {
                BindingContext = viewModel,
                CloseWhenBackgroundIsClicked = false
            }, true);

            await closeDialogRequest.WaitOneAsync();
            registration?.Dispose();

            isRequestInputVisible = false;

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });

            return viewModel.Result;
        }

        /// <summary>
        /// Opens a input dialog in which the user have to insert a int value.
        /// The dialog awaits until the user presses the 'OK' button, returning the input string if the user pressed ok; null in case the user cancelled the dialog
        /// </summary>
        /// <param name="settings">Settings of the dialog</param>
        /// <returns>The input int it the user pressed 'OK'; 'null' if the user cancelled the dialog</returns>
        public async Task<int?> RequestInteger(DialogInputIntegerSettings settings)
        {
            if (isRequestIntegerVisible)
            {
                return null;
            }
            isRequestIntegerVisible = true;

            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });


            ManualResetEvent closeDialogRequest = new ManualResetEvent(false);

            var viewModel = new RequestIntegerDialogViewModel(settings, closeDialogRequest);

            await PopupNavigation.Instance.PushAsync(new RequestIntegerDialogView
            {
                BindingContext = viewModel,
                CloseWhenBackgroundIsClicked = false
            }, true);

            await closeDialogRequest.WaitOneAsync();

            isRequestIntegerVisible = false;

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });

            return viewModel.Result;
        }


        /// <summary>
        /// Opens a dialog in which the user has to select values.
        /// The dialog awaits until the user presses the 'OK' button, returning the selected values if the user pressed ok; null in case the user cancelled the dialog
        /// </summary>
        /// <param name="settings">Settings of the dialog</param>
        /// <returns>The selected values if the user pressed 'OK'; 'null' if the user cancelled the dialog</returns>
        public async Task<string[]> SelectInput(DialogInputSettings settings)
        {
            if (isSelectInputVisible)
            {
                return null;
            }
            isSelectInputVisible = true;

            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });


            ManualResetEvent closeDialogRequest = new ManualResetEvent(false);

            var viewModel = new SelectInputDialogViewModel(settings, closeDialogRequest);

            CancellationTokenRegistration? registration = null;
            if (settings.Token != null)
            {
                registration = settings.Token?.Register(() => closeDialogRequest.Set());
            }

            await PopupNavigation.Instance.PushAsync(new SelectInputDialogView
            {
                BindingContext = viewModel,
                CloseWhenBackgroundIsClicked = false
            }, true);

            await closeDialogRequest.WaitOneAsync();
            registration?.Dispose();

            isSelectInputVisible = false;

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });

            return viewModel.Result;
        }

        /// <summary>
        /// Opens a message dialog.
        /// The dialog awaits until the user presses the 'OK' button, returning the result that the button represents with which the dialog was shut
        /// </summary>
        /// <param name="settings">Settings of the dialog</param>
        /// <returns>Result that the button which shuts down the dialog represents</returns>
        public async Task<DialogResult> ShowMessage(DialogMessageSettings settings)
        {
            using (await MessageSettings_mutex.LockAsync())
            {
                if (MessageSettings.Any(s => s.Title == settings.Title && s.Message == settings.Message))
                {
                    return DialogResult.Ok;
                }
                MessageSettings.Add(settings);
            }

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });


            ManualResetEvent closeDialogRequest = new ManualResetEvent(false);

            var viewModel = new ShowMessageViewModel(settings, closeDialogRequest);

            CancellationTokenRegistration? registration = null;
            if (settings.Token != null)
            {
                registration = settings.Token?.Register(() => closeDialogRequest.Set());
            }

            await PopupNavigation.Instance.PushAsync(new ShowMessageView
            {
                BindingContext = viewModel,
                CloseWhenBackgroundIsClicked = false
            }, true);

            await closeDialogRequest.WaitOneAsync();

            registration?.Dispose();

            using (await MessageSettings_mutex.LockAsync())
            {
                MessageSettings.Remove(settings);
            }

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });

            return viewModel.Result;
        }


        /// <summary>
        /// Opens a no cancellable message dialog and closes it after a certain amount of time
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="timeoutMilliseconds"></param>
        /// <returns></returns>
        public async Task ShowMessageAsync(DialogMessageSettings settings, int timeoutMilliseconds = 2000)
        {
            using (await MessageSettings_mutex.LockAsync())
            {
                if (MessageSettings.Any(s => s.Title == settings.Title && s.Message == settings.Message))
                {
                    return;
                }
                MessageSettings.Add(settings);
            }

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });


            // Do not use closeDialogRequest because do not wann block the thread and
            // do not want to call clode dialog.

            CancellationTokenSource cts = new CancellationTokenSource(timeoutMilliseconds);

            var viewModel = new ShowMessageAsyncViewModel(settings); // Do not send closeDialogRequest

            ShowMessageAsyncView view = new ShowMessageAsyncView
            {
                BindingContext = viewModel,
                CloseWhenBackgroundIsClicked = false
            };

            await PopupNavigation.Instance.PushAsync(view, true);

            await cts.Token.WaitHandle.WaitOneAsync();
            cts.Dispose();

            using (await MessageSettings_mutex.LockAsync())
            {
                MessageSettings.Remove(settings);
            }

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });

            await PopupNavigation.Instance.RemovePageAsync(view, true); // Does not call OnDisappearingAsync()
        }

        /// <summary>
        /// Opens a simple message dialog with an 'OK' button.
        /// The dialog awaits until the user presses the 'OK' button
        /// </summary>
        /// <param name="title">Title of the dialog</param>
        /// <param name="elements">Texts of the dialog</param>
        /// <returns></returns>
        public async Task AcceptMessage(string title, List<Func<string>> elements)
        {
            DialogMessageSettings settings = new DialogMessageSettings(null, title, DialogMessageType.Message, DialogButton.Ok);
            using (await MessageSettings_mutex.LockAsync())
            {
                if (MessageSettings.Any(s => s.Title == title))
                {
                    return;
                }
                MessageSettings.Add(settings);
            }

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });


            ManualResetEvent closeDialogRequest = new ManualResetEvent(false);

            var viewModel = new AcceptMessageViewModel(title, elements, closeDialogRequest);

            await PopupNavigation.Instance.PushAsync(new AcceptMessageView
            {
                BindingContext = viewModel,
                CloseWhenBackgroundIsClicked = false
            }, true);

            await closeDialogRequest.WaitOneAsync();

            using (await MessageSettings_mutex.LockAsync())
            {
                MessageSettings.Remove(settings);
            }

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });
        }

        /// <summary>
        /// Opens a message dialog with multiple checkboxs.
        /// The dialog awaits until the user presses the 'OK' button.
        /// Result: 'null' on cancel; checkbox on the positions true.
        /// </summary>
        /// <param name="message">Message to show</param>
        /// <param name="title">Title of the dialog</param>
        /// <param name="checkboxDatas"> Key: Name of the checkbox; Value: Is the Checkbox checked or not </param>
        /// <returns></returns>
        public async Task<Dictionary<string,bool>> RequestMultipleCheckbox(string message, string title, Dictionary<string, bool> checkboxDatas)
        {
            if (isRequestMultipleCheckboxVisible)
            {
                return null;
            }
            isRequestMultipleCheckboxVisible = true;

            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });
            
            ManualResetEvent closeDialogRequest = new ManualResetEvent(false);

            var viewModel = new RequestMultipleCheckboxViewModel(message, title, checkboxDatas, closeDialogRequest);

            if (viewModel.Token != null)
            {
                viewModel.Token?.Register(() => closeDialogRequest.Set());
            }

            await PopupNavigation.Instance.PushAsync(new RequestMultipleCheckboxView
            {
                BindingContext = viewModel,
                CloseWhenBackgroundIsClicked = false
            }, true);

            await closeDialogRequest.WaitOneAsync();

            isRequestMultipleCheckboxVisible = false;

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });

            return viewModel.Result;
        }


        /// <summary>
        /// Opens a Data entry message dialog.
        /// The dialog awaits until the user presses the 'OK' button.
        /// </summary>
        /// <param name="message">Message to show</param>
        /// <param name="title">Title of the dialog</param>
        /// <param name="entryInputDatas"> Key: Description of the Entry; Value: value of the Entry </param>
        /// <returns></returns>
        public async Task<List<string>> RequestMultipleInput(string message, string title, List<EntryInputData> entryInputDatas)
        {
            if (isRequestMultipleInputVisible)
            {
                return null;
            }
            isRequestMultipleInputVisible = true;

            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });


            ManualResetEvent closeDialogRequest = new ManualResetEvent(false);

            var viewModel = new RequestMultipleInputViewModel(message, title, entryInputDatas, closeDialogRequest);

            if (viewModel.Token != null)
            {
                viewModel.Token?.Register(() => closeDialogRequest.Set());
            }

            await PopupNavigation.Instance.PushAsync(new RequestMultipleInputView
            {
                BindingContext = viewModel,
                CloseWhenBackgroundIsClicked = false
            }, true);

            await closeDialogRequest.WaitOneAsync();

            isRequestMultipleInputVisible = false;

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });
        

            return viewModel.Result;
        }



        /// <summary>
        /// Opens a Data entry message dialog for IIoT.
        /// The dialog awaits until the user presses the 'OK' button.
        /// </summary>
        /// <param name="message">Message to show</param>
        /// <param name="title">Title of the dialog</param>
        /// <param name="entryInputDatas"> Key: Description of the Entry; Value: value of the Entry </param>
        /// <returns></returns>
        public async Task<List<string>> RequestMultipleInput(string message, string title, string label, string sourceIcon, List<EntryInputData> entryInputDatas)
        {
            if (isRequestMultipleInputVisible)
            {
                return null;
            }
            isRequestMultipleInputVisible = true;


            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });

            ManualResetEvent closeDialogRequest = new ManualResetEvent(false);

            var viewModel = new RequestMultipleInputIoTViewModel(message, title, label, sourceIcon, entryInputDatas, closeDialogRequest);

            if (viewModel.Token != null)
            {
                viewModel.Token?.Register(() => closeDialogRequest.Set());
            }

            await PopupNavigation.Instance.PushAsync(new RequestMultipleInputIoTView
            {
                BindingContext = viewModel,
                CloseWhenBackgroundIsClicked = false
            }, true);

            await closeDialogRequest.WaitOneAsync();

            isRequestMultipleInputVisible = false;

            // Turn on/off Screen Wake Lock
            await IoC.Instance.Resolve<Components.Services.IDispatcherService>().ExecuteOnUiThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = await KeepScreenOn();
                await Task.CompletedTask;
            });

            return viewModel.Result;
        }
    }
}
