/*
 * Backs a message dialog with up to two buttons, plus a ManualResetEvent for a waiting caller. The
 * constructor maps the requested DialogButton set onto positive and negative button labels. A
 * button whose label is left null stays hidden. Result is a DialogResult slot that this class does
 * not set.
 */
using System.Threading;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ShowMessageViewModel : NotificableEntity
    {
        private DialogMessageSettings DialogSettings { get; }
        public ManualResetEvent ManualResetEvent { get; set; }

        public string Title => DialogSettings?.Title ?? string.Empty;
        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message => DialogSettings?.Message ?? string.Empty;
        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        public string PositiveButtonText { get; set; }
        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public string NegativeButtonText { get; set; }
        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public DialogResult Result { get; set; }

        public ShowMessageViewModel(DialogMessageSettings settings, ManualResetEvent manualResetEvent)
        {
            DialogSettings = settings;
            ManualResetEvent = manualResetEvent;

            // settings is dereferenced here, so a null settings object throws, although Title and
            // Message guard with ?.
            SetButtonsText(settings.Buttons);
        }

        private void SetButtonsText(DialogButton buttons)
        {
            switch (buttons)
            {
                case DialogButton.OkCancel:
                    PositiveButtonText = ApplicaStrings.Ok;
                    NegativeButtonText = ApplicaStrings.Cancel;
                    break;
                // Only two labels exist, so these three sets all show Yes and No, and there is no
                // third button.
                case DialogButton.OkCancelIgnore:
                case DialogButton.YesNo:
                case DialogButton.YesNoCancel:
                    PositiveButtonText = ApplicaStrings.Yes;
                    NegativeButtonText = ApplicaStrings.No;
                    break;
                // Any other value shows a single Ok button; NegativeButtonText stays null, which
                // hides the negative button.
                default:
                    PositiveButtonText = ApplicaStrings.Ok;
                    break;
            }
        }
    }
}
