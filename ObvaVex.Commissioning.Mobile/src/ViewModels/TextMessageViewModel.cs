using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.ViewModels
{
    /// <summary>A text message shown to the user.</summary>
    public class TextMessageViewModel : NotificableEntity
    {
        private string text;

        /// <summary>Gets or sets the text of the message.</summary>
        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }
    }
}
