using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Services;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>Runs the UI-thread work on the calling thread.</summary>
    public class CallerThreadDispatcher : IDispatcherService
    {
        public bool CheckAccess() => true;
        public void ExecuteOnUiThread(Action action) => action();
        public void ExecuteOnUiThreadAsync(Action action) => action();
        public Task ExecuteOnUiThreadAsync(Func<Task> action) => action();
        public Task<T> ExecuteOnUiThreadAsync<T>(Func<Task<T>> action) => action();
        public T ExecuteOnUiThread<T>(Func<T> action) => action();
        public void ExecuteOnBackgroundThread(Action action) => Task.Run(action);
    }

    /// <summary>Records the pages pushed; going back takes the last one off.</summary>
    public class RecordingNavigator : ObvaVex.Commissioning.Mobile.UI.IMobileNavigator
    {
        public readonly List<(object View, bool Modal)> Pushed = new List<(object, bool)>();
        public void NavigateTo(object view, bool showModal = false) => Pushed.Add((view, showModal));
        public void GoBack(bool hideModal = false) => Pushed.RemoveAt(Pushed.Count - 1);
        public void GoBackAsync(bool hideModal = false) => GoBack(hideModal);
    }

    /// <summary>The main view and the progress popup: records what is shown.</summary>
    public class Screen : ObvaVex.Tests.Workspace.OfflinePlatform, IPopupService
    {
        public readonly List<LoadingOperation> Shows = new List<LoadingOperation>();
        public LoadingOperation Shown;
        public bool Locked;
        /// <summary>The progress shown while the last message was shown.</summary>
        public LoadingOperation ShownUnderMessage;

        public Task ShowProgress(LoadingOperation operation)
        {
            lock (Shows)
            {
                Shows.Add(operation);
                Shown = operation;
            }
            return Task.CompletedTask;
        }

        public Task HideProgress()
        {
            Shown = null;
            return Task.CompletedTask;
        }

        public override void DisableMainView(bool overrideCursor = true) => Locked = true;
        public override void EnableMainView() => Locked = false;

        public Task EditParam(Parameter parameter) => throw new NotSupportedException();
        public Task ShowAlarm(AlarmInfoModel alarmInfo) => throw new NotSupportedException();
        public Task<bool?> ConfirmChanges(string title, string subtitle1, string subtitle2, IEnumerable<string> elements1, IEnumerable<string> elements2, DialogButton dialogButton) => throw new NotSupportedException();
        public Task<(string path, ExportType exportType, (DateTime startTime, DateTime stopTime))?> ShowExport(ExportRequest request) => throw new NotSupportedException();
        public Task<string> RequestInput(DialogInputSettings settings) => throw new NotSupportedException();
        public Task<int?> RequestInteger(DialogInputIntegerSettings settings) => throw new NotSupportedException();
        public Task<string[]> SelectInput(DialogInputSettings settings) => throw new NotSupportedException();
        public Task<DialogResult> ShowMessage(DialogMessageSettings settings)
        {
            ShownUnderMessage = Shown;
            return Task.FromResult(DialogResult.Yes);
        }
        public Task ShowMessageAsync(DialogMessageSettings settings, int timeoutMilliseconds = 2000) => throw new NotSupportedException();
        public Task AcceptMessage(string title, List<Func<string>> elements) => throw new NotSupportedException();
        public Task<Dictionary<string, bool>> RequestMultipleCheckbox(string message, string title, Dictionary<string, bool> checkboxDatas) => throw new NotSupportedException();
        public Task<List<string>> RequestMultipleInput(string message, string title, List<EntryInputData> entryInputDatas) => throw new NotSupportedException();
        public Task<List<string>> RequestMultipleInput(string message, string title, string label, string sourceIcon, List<EntryInputData> entryInputDatas) => throw new NotSupportedException();
    }
}
