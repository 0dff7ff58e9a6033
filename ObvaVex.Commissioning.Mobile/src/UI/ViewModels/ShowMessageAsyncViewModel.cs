/*
 * Exposes the title and message of DialogMessageSettings to a message view, with empty text and
 * hidden parts when the settings or their fields are null.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ShowMessageAsyncViewModel : NotificableEntity
    {
        private DialogMessageSettings DialogSettings { get; }

        public string Title => DialogSettings?.Title ?? string.Empty;
        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message => DialogSettings?.Message ?? string.Empty;
        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        public ShowMessageAsyncViewModel(DialogMessageSettings settings)
        {
            DialogSettings = settings;
        }
    }
}
