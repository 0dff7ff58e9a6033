using System.Threading;

namespace ObvaVex.Components.Services
{
    /// <summary>Settings of a dialog that shows a message.</summary>
    public class DialogMessageSettings
    {
        /// <summary>Initializes a new instance of the <see cref="DialogMessageSettings"/> class.</summary>
        /// <param name="message">Message to be shown.</param>
        /// <param name="title">Title of the dialog.</param>
        /// <param name="type">Type of the message (icon of the dialog).</param>
        /// <param name="buttons">Buttons of the dialog.</param>
        /// <param name="token">Token that closes the dialog when it is cancelled.</param>
        public DialogMessageSettings(string message, string title, DialogMessageType type = DialogMessageType.None, DialogButton buttons = DialogButton.OK, CancellationToken? token = null)
        {
            Message = message;
            Title = title;
            Type = type;
            Buttons = buttons;
            Token = token;
        }

        /// <summary>Initializes a new instance of the <see cref="DialogMessageSettings"/> class without title.</summary>
        /// <param name="message">Message to be shown.</param>
        /// <param name="type">Type of the message (icon of the dialog).</param>
        /// <param name="buttons">Buttons of the dialog.</param>
        public DialogMessageSettings(string message, DialogMessageType type = DialogMessageType.None, DialogButton buttons = DialogButton.OK)
            : this(message, null, type, buttons)
        {
        }

        /// <summary>Gets the message to be shown.</summary>
        public string Message { get; }

        /// <summary>Gets the title of the dialog.</summary>
        public string Title { get; }

        /// <summary>Gets the type of the message.</summary>
        public DialogMessageType Type { get; }

        /// <summary>Gets the buttons of the dialog.</summary>
        public DialogButton Buttons { get; }

        /// <summary>Gets the token that closes the dialog when it is cancelled.</summary>
        public CancellationToken? Token { get; }
    }
}
