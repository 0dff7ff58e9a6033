/*
 * Holds the content of a confirmation dialog: a title, two subtitles each with a list of entries,
 * and button labels derived from a DialogButton choice. The constructor replaces null inputs with
 * empty strings and lists so bindings never get null, then maps the button choice to labels. The
 * visibility flags follow from whether each label is non-blank.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ConfirmChangesDialogViewModel : NotificableEntity
    {

        public string Title { get; set; }

        public string Subtitle1 { get; set; }

        public string Subtitle2 { get; set; }

        public IEnumerable<string> Elements1 { get; set; }

        public IEnumerable<string> Elements2 { get; set; }

        public ManualResetEvent ManualResetEvent { get; set; }

        /// <summary>
        /// Nullable so it can stay unset; nothing in this class assigns it.
        /// </summary>
        public bool? Result { get; set; }

        public string PositiveButtonText { get; set; }

        public bool IsPositiveButtonVisible => !String.IsNullOrWhiteSpace(PositiveButtonText);

        public string NegativeButtonText { get; set; }

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public ConfirmChangesDialogViewModel(string title,
            string subtitle1, string subtitle2,
            IEnumerable<string> elements1, IEnumerable<string> elements2,
            DialogButton dialogButton, ManualResetEvent manualResetEvent)
        {
            Title = title ?? string.Empty;
            Subtitle1 = subtitle1 ?? string.Empty;
            Subtitle2 = subtitle2 ?? string.Empty;
            Elements1 = elements1 ?? new List<string>();
            Elements2 = elements2 ?? new List<string>();
            ManualResetEvent = manualResetEvent;

            SetButtonsText(dialogButton);
        }

        /// <summary>
        /// AbortRetryIgnore and RetryCancel share the Yes/No labels. For any value not listed, the
        /// default branch leaves NegativeButtonText null, so IsNegativeButtonVisible is false and
        /// only the positive button shows.
        /// </summary>
        private void SetButtonsText(DialogButton buttons)
        {
            switch (buttons)
            {
                case DialogButton.OKCancel:
                    PositiveButtonText = ApplicaStrings.Ok;
                    NegativeButtonText = ApplicaStrings.Cancel;
                    break;
                case DialogButton.YesNo:
                case DialogButton.AbortRetryIgnore:
                case DialogButton.RetryCancel:
                    PositiveButtonText = ApplicaStrings.Yes;
                    NegativeButtonText = ApplicaStrings.No;
                    break;
                default:
                    PositiveButtonText = ApplicaStrings.Ok;
                    break;
            }
        }
    }
}
