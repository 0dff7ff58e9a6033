namespace ObvaVex.Components.Services
{
    /// <summary>Base of the dialog services: keeps the services the dialogs need and gives the defaults of the dialogs a platform does not have.</summary>
    public abstract class DefaultDialogService : IDialogService
    {
        #region Constructors
        /// <summary>Initializes a new instance of the <see cref="DefaultDialogService"/> class.</summary>
        /// <param name="dispatcherService">Service that runs the dialogs on the UI thread.</param>
        /// <param name="loadingService">Service of the loading operations, suspended while a dialog is shown.</param>
        protected DefaultDialogService(IDispatcherService dispatcherService, ILoadingService loadingService)
        {
            DispatcherService = dispatcherService;
            LoadingService = loadingService;
        }
        #endregion

        #region Properties
        /// <summary>Gets the service that runs the dialogs on the UI thread.</summary>
        public IDispatcherService DispatcherService { get; }

        /// <summary>Gets the service of the loading operations.</summary>
        public ILoadingService LoadingService { get; }
        #endregion

        #region Methods
        /// <summary>Ask the user to choose one or multiple files.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <returns>An array of file paths selected by the user.</returns>
        public abstract string[] BrowseFile(DialogFileSettings settings);

        /// <summary>Ask the user to choose a folder from the file system.</summary>
        /// <param name="defaultFolderName">Default folder initially opened.</param>
        /// <returns>The directory selected by the user.</returns>
        public abstract string BrowseFolder(string defaultFolderName = null);

        /// <summary>Hides the notification. Notifications close by themselves here, so there is nothing to hide.</summary>
        public virtual void HideNotification()
        {
        }

        /// <summary>Show a file selection dialog to save a file. There is none here: no file is chosen.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <returns>Null (no file path).</returns>
        public virtual string SaveFile(DialogFileSettings settings) => null;

        /// <summary>Shows the message as a message that disappears after some time, since there are no non-modal windows here.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <returns>Null (no dialog window is kept).</returns>
        public virtual IDialog NonModalShowMessage(DialogMessageSettings settings)
        {
            ShowMessageAsync(settings);
            return null;
        }

        /// <summary>Shows a non invasive notification message, as a message that disappears after some time.</summary>
        /// <param name="settings">Settings of the notification.</param>
        public virtual void ShowNotification(DialogMessageSettings settings) => ShowMessageAsync(settings);

        /// <summary>Displays a window to ask for user input of text.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <returns>The text entered by the user.</returns>
        public abstract string RequestInput(DialogInputSettings settings);

        /// <summary>Displays a window to ask for user input in an integer type.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <returns>The value entered by the user (null if user input could not be converted to integer).</returns>
        public abstract int? RequestInteger(DialogInputIntegerSettings settings);

        /// <summary>Asks user to select an item of the given list.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <returns>An array of the text selected by the user.</returns>
        public abstract string[] SelectInput(DialogInputSettings settings);

        /// <summary>Displays a message in a modal window.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        public abstract DialogResult ShowMessage(DialogMessageSettings settings);

        /// <summary>Show a message that will be disappear after some time in the application corner.</summary>
        /// <param name="settings">Settings of the dialog.</param>
        /// <param name="timeoutMilliseconds">Total time in milliseconds until the message disappear.</param>
        public abstract void ShowMessageAsync(DialogMessageSettings settings, int timeoutMilliseconds = 2000);
        #endregion
    }
}
