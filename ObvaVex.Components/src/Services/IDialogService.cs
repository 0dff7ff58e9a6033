namespace ObvaVex.Components.Services
{
    /// <summary>Interface to be used to ask for user input using native window dialogs.</summary>
    public interface IDialogService
    {
        /// <summary>Ask the user to choose one or multiple files.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <returns>An array of file paths selected by the user.</returns>
        string[] BrowseFile(DialogFileSettings settings);

        /// <summary>Ask the user to choose a folder from the file system.</summary>
        /// <param name="defaultFolderName">Default folder initially opened.</param>
        /// <returns>The directory selected by the user.</returns>
        string BrowseFolder(string defaultFolderName = null);

        /// <summary>Hides the notification.</summary>
        void HideNotification();

        /// <summary>Show a file selection dialog to save a file.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <returns>The file path selected by the user.</returns>
        string SaveFile(DialogFileSettings settings);

        /// <summary>Shows a window with a non-modal message. </summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <returns>Dialog window created.</returns>
        IDialog NonModalShowMessage(DialogMessageSettings settings);

        /// <summary>Shows a non invasive notification message normally on the corner of the application window.</summary>
        /// <param name="settings">Settings of the notification.</param>
        void ShowNotification(DialogMessageSettings settings);
         
        /// <summary>Displays a window to ask for user input of text.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <returns>The text entered by the user.</returns>
        string RequestInput(DialogInputSettings settings);

        /// <summary>Displays a window to ask for user input in an integer type. The window will check if the given data in order to verify if it is truly an integer.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <returns>The value entered by the user (null if user input could not be converted to integer).</returns>
        int? RequestInteger(DialogInputIntegerSettings settings);

        /// <summary>Asks user to select an item of the given list.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <returns>An array of the text selected by the user.</returns>
        string[] SelectInput(DialogInputSettings settings);

        /// <summary>Displays a message in a modal window.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        DialogResult ShowMessage(DialogMessageSettings settings);

        /// <summary>Show a message that will be disappear after some time in the application corner.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <param name="timeoutMilliseconds">Total time in milliseconds until the message disappear.</param>
        void ShowMessageAsync(DialogMessageSettings settings, int timeoutMilliseconds = 2000);
    }
}
