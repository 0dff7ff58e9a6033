namespace ObvaVex.Components.Services
{
    /// <summary>Represents the icon to be displayed on the dialog.</summary>
    public enum DialogMessageType
    {
        /// <summary>Used only in notifications.</summary>
        None,
        /// <summary>Shows an error icon. Also used in notifications.</summary>
        Error,
        /// <summary>Shows a question icon. Also used in notifications.</summary>
        Question,
        /// <summary>Shows a exclamation icon. Also used in notifications.</summary>
        Exclamation,
        /// <summary>Shows a warning icon. Also used in notifications.</summary>
        Warning,
        /// <summary>Shows a information icon. Also used in notifications.</summary>
        Information,
        /// <summary>Shows an alert icon.</summary>
        Alert,
        /// <summary>Shows an attention icon.</summary>
        Attention,
        /// <summary>Shows a critical error icon.</summary>
        Critical,
        /// <summary>Shows a high priority warning icon.</summary>
        HighPriorityWarning,
        /// <summary>Plain message without icon.</summary>
        Message,
        /// <summary>Shows a confirmation icon.</summary>
        OK,
        /// <summary>Shows an important question icon.</summary>
        QuestionImportant,
        /// <summary>Shows a success icon.</summary>
        Success,
        /// <summary>Shows a information icon (same as <see cref="Information"/>).</summary>
        Info = Information,
        /// <summary>Shows a question icon (same as <see cref="Question"/>).</summary>
        Ask = Question
    }
}
