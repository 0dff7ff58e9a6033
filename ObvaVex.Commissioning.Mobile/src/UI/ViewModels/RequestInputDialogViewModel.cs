/*
 * Holds the state of a single text-input dialog built from DialogInputSettings, plus the
 * ManualResetEvent that a waiting caller can block on. Title and message are derived so that a
 * dialog with only a message shows it as the title. The typed value falls back to the settings'
 * default. Validation and the input type are read straight from the settings.
 */
using System;
using System.Threading;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class RequestInputDialogViewModel : NotificableEntity
    {
        private string value;
        private string errorText;

        private DialogInputSettings DialogSettings { get; }
        public ManualResetEvent ManualResetEvent { get; set; }

        /// <summary>
        /// When Title is blank, the message moves into the title and Message returns empty. For
        /// example, a null Title and a Message of "Name?" give Title "Name?" and an empty Message.
        /// </summary>
        public string Title => !string.IsNullOrWhiteSpace(DialogSettings?.Title) ? DialogSettings.Title : DialogSettings?.Message ?? string.Empty;
        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message => !string.IsNullOrWhiteSpace(DialogSettings?.Title) ? DialogSettings?.Message ?? string.Empty : string.Empty;
        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        public string Placeholder => !string.IsNullOrWhiteSpace(DialogSettings?.PlaceHolder) ? DialogSettings?.PlaceHolder : string.Empty;

        /// <summary>
        /// Until a value is set, reads return DefaultValue, and setting null restores that
        /// fallback; DialogSettings is dereferenced here without ?., so null settings throw.
        /// </summary>
        public string Value { get => value ?? DialogSettings.DefaultValue ?? string.Empty; set => SetProperty(ref this.value, value); }
        /// <summary>
        /// IsErrorVisible is notified only when the stored text actually changes; null and empty
        /// both read as empty.
        /// </summary>
        public string ErrorText { get => errorText ?? string.Empty; set { if (SetProperty(ref errorText, value)) OnPropertyChanged(nameof(IsErrorVisible)); } }
        public Func<string, string> Validate => DialogSettings.Validate;
        public bool IsErrorVisible => !string.IsNullOrWhiteSpace(ErrorText);

        public string Result { get; set; }

        // New to change keyboard or add password masks
        public bool IsPassword => DialogSettings.Type == DialogInputType.Password;
        /// <summary>
        /// The view can use the raw input type to choose a keyboard; IsPassword is the same check
        /// narrowed to Password.
        /// </summary>
        public DialogInputType KeyboardType => DialogSettings.Type;

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);
        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public string PositiveButtonText { get; set; } = ApplicaStrings.Ok;
        public string NegativeButtonText { get; set; } = ApplicaStrings.Cancel;

        public RequestInputDialogViewModel(DialogInputSettings settings, ManualResetEvent manualResetEvent)
        {
            DialogSettings = settings;
            ManualResetEvent = manualResetEvent;
        }
    }
}
