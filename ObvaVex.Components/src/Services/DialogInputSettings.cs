using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ObvaVex.Components.Services
{
    /// <summary>Settings of a dialog that asks the user for a text or for a choice in a list.</summary>
    public class DialogInputSettings
    {
        /// <summary>Initializes a new instance of the <see cref="DialogInputSettings"/> class to ask for a text.</summary>
        /// <param name="message">Message shown to the user.</param>
        /// <param name="title">Title of the dialog.</param>
        public DialogInputSettings(string message, string title)
            : this(message, title, DialogInputType.Default, null, null)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="DialogInputSettings"/> class to ask for a text.</summary>
        /// <param name="enterInputMessage">Message that asks for the input.</param>
        /// <param name="validationErrorMessage">Title of the dialog, that tells which values are valid.</param>
        /// <param name="dialogInputType">Type of the input.</param>
        /// <param name="validationRegex">Hint of the expected text, shown while the field is empty.</param>
        /// <param name="validationFunc">Function that returns an error message for an invalid input, or null.</param>
        /// <param name="token">Token that closes the dialog when it is cancelled.</param>
        public DialogInputSettings(string enterInputMessage, string validationErrorMessage, DialogInputType dialogInputType, string validationRegex, Func<string, string> validationFunc = null, CancellationToken? token = null)
        {
            Message = enterInputMessage;
            Title = validationErrorMessage;
            Type = dialogInputType;
            PlaceHolder = validationRegex;
            Validate = validationFunc;
            Token = token;
        }

        /// <summary>Initializes a new instance of the <see cref="DialogInputSettings"/> class to ask for a choice in a list.</summary>
        /// <param name="message">Message shown to the user.</param>
        /// <param name="title">Title of the dialog.</param>
        /// <param name="values">Values to choose from.</param>
        /// <param name="multiSelect">True if several values can be chosen.</param>
        /// <param name="defaultValue">Value initially chosen.</param>
        /// <param name="token">Token that closes the dialog when it is cancelled.</param>
        public DialogInputSettings(string message, string title, IEnumerable<string> values, bool multiSelect = false, string defaultValue = null, CancellationToken? token = null)
        {
            Message = message;
            Title = title;
            Values = values?.ToList();
            MultiSelect = multiSelect;
            DefaultValue = defaultValue;
            Token = token;
        }

        /// <summary>Gets or sets the value initially proposed.</summary>
        public string DefaultValue { get; set; }

        /// <summary>Gets or sets if the proposed text is shown selected.</summary>
        public bool IsTextSelected { get; set; }

        /// <summary>Gets the message shown to the user.</summary>
        public string Message { get; }

        /// <summary>Gets if several values can be chosen.</summary>
        public bool MultiSelect { get; }

        /// <summary>Gets the hint shown while the field is empty.</summary>
        public string PlaceHolder { get; }

        /// <summary>Gets the title of the dialog.</summary>
        public string Title { get; }

        /// <summary>Gets the token that closes the dialog when it is cancelled.</summary>
        public CancellationToken? Token { get; }

        /// <summary>Gets the type of the input.</summary>
        public DialogInputType Type { get; }

        /// <summary>Gets the function that returns an error message for an invalid input, or null.</summary>
        public Func<string, string> Validate { get; }

        /// <summary>Gets the values to choose from.</summary>
        public List<string> Values { get; }
    }
}
