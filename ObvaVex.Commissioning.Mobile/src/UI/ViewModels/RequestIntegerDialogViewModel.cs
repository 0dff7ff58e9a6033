/*
 * Holds the state of a dialog that asks for an integer, built from DialogInputIntegerSettings. It
 * also keeps a ManualResetEvent for a waiting caller. It mirrors the text-input dialog: title and
 * message are derived the same way, and the entry is kept as text that falls back to the default.
 * This class exposes the Min and Max bounds and an int? Result slot, but it does no parsing or
 * range check itself.
 */
using System;
using System.Threading;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class RequestIntegerDialogViewModel : NotificableEntity
    {
        private string value;
        private string errorText;

        private DialogInputIntegerSettings DialogSettings { get; }
        public ManualResetEvent ManualResetEvent { get; set; }

        public string Title => !string.IsNullOrWhiteSpace(DialogSettings?.Title) ? DialogSettings.Title : DialogSettings?.Message ?? string.Empty;
        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message => !string.IsNullOrWhiteSpace(DialogSettings?.Title) ? DialogSettings?.Message ?? string.Empty : string.Empty;
        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        /// <summary>
        /// Until the user types, reads show the settings' default converted with ToString, so the
        /// entry holds text, not a number.
        /// </summary>
        public string Value { get => value ?? DialogSettings.DefaultValue.ToString() ?? string.Empty; set => SetProperty(ref this.value, value); }
        public string ErrorText { get => errorText ?? string.Empty; set { if (SetProperty(ref errorText, value)) OnPropertyChanged(nameof(IsErrorVisible)); } }
        public Func<string, string> Validate => DialogSettings.Validate;
        public bool IsErrorVisible => !string.IsNullOrWhiteSpace(ErrorText);

        public int? Result { get; set; }

        /// <summary>
        /// The bounds are read live from the settings on each access and are not enforced against
        /// Value here.
        /// </summary>
        public int MinValue => DialogSettings.Min;
        public int MaxValue => DialogSettings.Max;

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);
        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public string PositiveButtonText { get; set; } = ApplicaStrings.Ok;
        public string NegativeButtonText { get; set; } = ApplicaStrings.Cancel;

        public RequestIntegerDialogViewModel(DialogInputIntegerSettings settings, ManualResetEvent manualResetEvent)
        {
            DialogSettings = settings;
            ManualResetEvent = manualResetEvent;
        }
    }
}
