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
        Information   
    }
}
