/*
 * Asynchronous popup dialogs for the mobile UI. They cover parameter editing, alarm display,
 * change confirmation, export choice, progress display and text, integer, checkbox and multi-field
 * input. Results come back as the awaited value, and nullable types such as bool?, int? and the
 * export tuple can carry no answer.
 */
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.BusinessModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IPopupService
    {
        Task EditParam(Parameter parameter);

        Task ShowAlarm(AlarmInfoModel alarmInfo);

        Task<bool?> ConfirmChanges(string title, string subtitle1, string subtitle2, IEnumerable<string> elements1,
            IEnumerable<string> elements2,
            DialogButton dialogButton = DialogButton.OK);

        /// <summary>
        /// When a result is present, the tuple gives the target path, the chosen ExportType and the
        /// start and stop of the time range.
        /// </summary>
        Task<(string path, ExportType exportType, (DateTime startTime, DateTime stopTime))?> ShowExport(ExportRequest request);

        Task ShowProgress(LoadingOperation operation);

        Task HideProgress();

        Task<string> RequestInput(DialogInputSettings settings);

        Task<int?> RequestInteger(DialogInputIntegerSettings settings);

        Task<string[]> SelectInput(DialogInputSettings settings);

        Task<DialogResult> ShowMessage(DialogMessageSettings settings);

        /// <summary>
        /// Unlike ShowMessage, this returns no DialogResult and takes a timeout, which is 2000
        /// milliseconds unless one is given.
        /// </summary>
        Task ShowMessageAsync(DialogMessageSettings settings, int timeoutMilliseconds = 2000);

        Task AcceptMessage(string title, List<Func<string>> elements);

        Task<Dictionary<string, bool>> RequestMultipleCheckbox(string message,
            string title,
            Dictionary<string, bool> checkboxDatas);

        Task<List<string>> RequestMultipleInput(string message,
            string title,
            List<EntryInputData> entryInputDatas);

        /// <summary>
        /// Same as the overload above, with an added label and icon source.
        /// </summary>
        Task<List<string>> RequestMultipleInput(string message,
            string title,
            string label,
            string sourceIcon,
            List<EntryInputData> entryInputDatas);
    }
}
