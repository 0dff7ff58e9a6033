using System;

namespace ObvaVex.Components.Services
{
    /// <summary>Settings of a dialog that asks the user for an integer.</summary>
    public class DialogInputIntegerSettings
    {
        /// <summary>Initializes a new instance of the <see cref="DialogInputIntegerSettings"/> class.</summary>
        /// <param name="message">Message shown to the user.</param>
        /// <param name="title">Title of the dialog.</param>
        /// <param name="defaultValue">Value initially proposed.</param>
        /// <param name="min">Minimum value accepted.</param>
        /// <param name="max">Maximum value accepted.</param>
        /// <param name="validate">Function that returns an error message for an invalid input, or null.</param>
        public DialogInputIntegerSettings(string message, string title, int defaultValue = 0, int min = int.MinValue, int max = int.MaxValue, Func<string, string> validate = null)
        {
            Message = message;
            Title = title;
            DefaultValue = defaultValue;
            Min = min;
            Max = max;
            Validate = validate;
        }

        /// <summary>Gets the value initially proposed.</summary>
        public int DefaultValue { get; }

        /// <summary>Gets the maximum value accepted.</summary>
        public int Max { get; }

        /// <summary>Gets the message shown to the user.</summary>
        public string Message { get; }

        /// <summary>Gets the minimum value accepted.</summary>
        public int Min { get; }

        /// <summary>Gets the title of the dialog.</summary>
        public string Title { get; }

        /// <summary>Gets the function that returns an error message for an invalid input, or null.</summary>
        public Func<string, string> Validate { get; }
    }
}
