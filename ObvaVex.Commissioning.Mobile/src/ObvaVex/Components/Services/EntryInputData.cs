using System;

namespace ObvaVex.Components.Services
{
    /// <summary>One entry of a dialog that asks for several inputs at once.</summary>
    public class EntryInputData
    {
        /// <summary>Initializes a new instance of the <see cref="EntryInputData"/> class.</summary>
        /// <param name="placeholder">Text shown in the entry while it is empty.</param>
        /// <param name="validationFunc">Function that returns an error message for a wrong value (null if the value is right).</param>
        /// <param name="defaultValue">Value initially shown in the entry.</param>
        /// <param name="dialogInputType">Kind of input of the entry.</param>
        public EntryInputData(string placeholder, Func<string, string> validationFunc, string defaultValue, DialogInputType dialogInputType = DialogInputType.Default)
        {
            Placeholder = placeholder;
            Validate = validationFunc;
            DefaultValue = defaultValue;
            DialogInputType = dialogInputType;
        }

        /// <summary>Gets or sets the value of the entry (the one entered by the user once the dialog is closed).</summary>
        public string DefaultValue { get; set; }

        /// <summary>Gets the kind of input of the entry.</summary>
        public DialogInputType DialogInputType { get; }

        /// <summary>Gets the text shown in the entry while it is empty.</summary>
        public string Placeholder { get; }

        /// <summary>Gets the function that validates the value.</summary>
        public Func<string, string> Validate { get; }
    }
}
