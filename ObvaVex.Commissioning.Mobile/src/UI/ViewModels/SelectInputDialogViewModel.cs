/*
 * Holds a dialog that picks one or more strings from DialogInputSettings.Values, plus a
 * ManualResetEvent for a waiting caller. Title and message are derived so that a dialog with only
 * a message shows it as the title. MultiSelect is copied from the settings once, and Result is a
 * string array slot.
 */
using System.Collections.Generic;
using System.Threading;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class SelectInputDialogViewModel : NotificableEntity
    {
        private DialogInputSettings DialogSettings { get; }
        public ManualResetEvent ManualResetEvent { get; set; }

        public string Title => !string.IsNullOrWhiteSpace(DialogSettings?.Title) ? DialogSettings.Title : DialogSettings?.Message ?? string.Empty;
        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message => !string.IsNullOrWhiteSpace(DialogSettings?.Title) ? DialogSettings?.Message ?? string.Empty : string.Empty;
        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        public string Ok => ApplicaStrings.Ok;
        public string Cancel => ApplicaStrings.Cancel;

        public bool MultiSelect { get; set; }

        /// <summary>
        /// Read live from the settings; when they have no values, each read returns a new empty
        /// list.
        /// </summary>
        public IList<string> Values => DialogSettings.Values ?? new List<string>();

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public string[] Result { get; set; }

        public string NegativeButtonText { get; set; } = ApplicaStrings.Cancel;

        public SelectInputDialogViewModel(DialogInputSettings settings, ManualResetEvent manualResetEvent)
        {
            DialogSettings = settings;
            ManualResetEvent = manualResetEvent;

            // settings is dereferenced here, so it must not be null, even though the getters above
            // guard with ?.
            this.MultiSelect = settings.MultiSelect;
        }
    }
}
