/*
 * Test versions of the mobile UI services that run synchronously and record what they show.
 * CallerThreadDispatcher runs every UI-thread request inline on the calling thread and sends only
 * background work to the thread pool. Screen is both the main view (through OfflinePlatform) and
 * the popup service. It records each progress popup shown, the one currently visible, whether the
 * view is locked, the confirmed change lines, and the progress that was visible when a message
 * came up. Popups the tests do not use throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// Returning true tells callers they are already on the UI thread, so they run their work
        /// in place instead of marshalling it.
        /// </summary>
        public bool CheckAccess() => true;
        public void ExecuteOnUiThread(Action action) => action();
        public void ExecuteOnUiThreadAsync(Action action) => action();
        public Task ExecuteOnUiThreadAsync(Func<Task> action) => action();
        public Task<T> ExecuteOnUiThreadAsync<T>(Func<Task<T>> action) => action();
        public T ExecuteOnUiThread<T>(Func<T> action) => action();
        /// <summary>
        /// This is the only member that leaves the calling thread, and the task from Task.Run is
        /// discarded, so the caller does not wait for the work to finish.
        /// </summary>
        public void ExecuteOnBackgroundThread(Action action) => Task.Run(action);
    }

    /// <summary>The main view and the progress popup: records what is shown.</summary>
    public class Screen : ObvaVex.Tests.Workspace.OfflinePlatform, IPopupService
    {
        /// <summary>
        /// Every ShowProgress call is appended in order, including re-shows. A nested run therefore
        /// records outer, inner, outer.
        /// </summary>
        public readonly List<LoadingOperation> Shows = new List<LoadingOperation>();
        /// <summary>
        /// This is the operation currently on screen. HideProgress sets it back to null.
        /// </summary>
        public LoadingOperation Shown;
        /// <summary>
        /// True from DisableMainView until EnableMainView.
        /// </summary>
        public bool Locked;
        /// <summary>The progress shown while the last message was shown.</summary>
        public LoadingOperation ShownUnderMessage;

        public Task ShowProgress(LoadingOperation operation)
        {
            // The lock keeps the append and the update of the current operation together.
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

        /// <summary>
        /// The unused popups throw, so any test that reaches them fails there.
        /// </summary>
        public Task EditParam(Parameter parameter) => throw new NotSupportedException();
        public Task ShowAlarm(AlarmInfoModel alarmInfo) => throw new NotSupportedException();
        /// <summary>The lines of the changes confirmed.</summary>
        public readonly List<string> Confirmed = new List<string>();

        /// <summary>
        /// Records the lines of both lists, elements1 first, and always confirms with true.
        /// </summary>
        public Task<bool?> ConfirmChanges(string title, string subtitle1, string subtitle2, IEnumerable<string> elements1, IEnumerable<string> elements2, DialogButton dialogButton)
        {
            Confirmed.AddRange(elements1.Concat(elements2));
            return Task.FromResult<bool?>(true);
        }
        public Task<(string path, ExportType exportType, (DateTime startTime, DateTime stopTime))?> ShowExport(ExportRequest request) => throw new NotSupportedException();
        public Task<string> RequestInput(DialogInputSettings settings) => throw new NotSupportedException();
        public Task<int?> RequestInteger(DialogInputIntegerSettings settings) => throw new NotSupportedException();
        public Task<string[]> SelectInput(DialogInputSettings settings) => throw new NotSupportedException();
        public Task<DialogResult> ShowMessage(DialogMessageSettings settings)
        {
            // Takes a snapshot of the visible progress before answering Yes, so a test can tell
            // whether the progress was hidden for the message.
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
