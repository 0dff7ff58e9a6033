using ObvaVex.Components.ViewModels;
using System;

namespace ObvaVex.Components.Services
{
    /// <summary>Interface that encapsulates platform specific methods.</summary>
    public interface IPlatformService
    {
        /// <summary>Occurs when the connection status is changed.</summary>
        event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

        /// <summary>Gets the path to the application data folder.</summary>
        string ApplicationDataDirectory { get; }

        /// <summary>Gets the path to the application reserved folder.</summary>
        string ApplicationReservedDirectory { get; }

        /// <summary>Gets the path to the user "Documents" directory.</summary>
        string DocumentsDirectory { get; }

        /// <summary>Gets the name of the assembly.</summary>
        string AssemblyName { get; }

        /// <summary>Gets the version of the assembly.</summary>
        string AssemblyVersion { get; }

        /// <summary>Gets the current platform operating system.</summary>
        PlatformOS CurrentPlatformOS { get; }

        /// <summary>Gets the window focus to the Main View.</summary>
        void ActivateMainWiew();

        /// <summary>Switch the UI Theme to the given one.</summary>
        /// <param name="themeName">Case sensitive name of the theme to be activated.</param>
        void ChangeTheme(string themeName);

        /// <summary>Disables all Main View elements avoiding user interactions.</summary>
        /// <param name="overrideCursor">True if cursor has to be changed to wait.</param>
        void DisableMainView(bool overrideCursor = true);

        /// <summary>Enables all Main View elements enabling user interactions.</summary>
        void EnableMainView();

        /// <summary>Checks if the computer is connected to the internet.</summary>
        /// <param name="timeout">Total time in millisecond to wait for the connection.</param>
        /// <returns>True if connected successfully. False if the connection has timeout.</returns>
        bool IsConnected(int timeout = 5000);

        /// <summary>Load the saved layout of the UI elements and apply it to the specified view model.</summary>
        /// <param name="viewModel">View model to be loaded.</param>
        void LoadViewsLayout(INavigableViewModel viewModel);

        /// <summary>Request the operating system to open the default file association associated with the file path.</summary>
        /// <param name="filePath">Path of the file to be opened.</param>
        bool OpenFilePath(string filePath);

        /// <summary>Resets the layout of the specified viewModel to the default layout.</summary>
        /// <param name="viewModel">View model to be resetted.</param>
        /// <returns>True if the operation is completed successfully.</returns>
        bool ResetViewsLayout(INavigableViewModel viewModel);

        /// <summary>Saves the UI element layout of the specific view model.</summary>
        /// <param name="viewModel">View model to be saved.</param>
        void SaveViewsLayout(INavigableViewModel viewModel);

        /// <summary>Request the operating system to start the 'fileName' application.</summary>
        /// <param name="fileName">Name/Path of the file to be loaded.</param>
        void StartApplication(string fileName = null);
    }
}
