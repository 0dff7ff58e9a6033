using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using ObvaVex.Components.ViewModels;

namespace ObvaVex.Components.Services
{
    /// <summary>Platform methods that hold on every platform; the platforms override what differs.</summary>
    public class DefaultPlatformService : IPlatformService
    {
        #region Events
        /// <summary>Occurs when the connection status is changed.</summary>
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
        #endregion

        #region Properties
        /// <summary>Gets the path to the application data folder.</summary>
        public virtual string ApplicationDataDirectory => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>Gets the path to the application reserved folder.</summary>
        public virtual string ApplicationReservedDirectory => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>Gets the path to the user "Documents" directory.</summary>
        public virtual string DocumentsDirectory => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>Gets the name of the application assembly.</summary>
        public virtual string AssemblyName => Assembly.GetEntryAssembly()?.GetName().Name;

        /// <summary>Gets the version of the application assembly.</summary>
        public virtual string AssemblyVersion => Assembly.GetEntryAssembly()?.GetName().Version?.ToString();

        /// <summary>Gets the current platform operating system.</summary>
        public virtual PlatformOS CurrentPlatformOS =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? PlatformOS.Windows : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? PlatformOS.MacOS : PlatformOS.Linux;
        #endregion

        #region Methods
        /// <summary>Checks if a network is up (the platforms check the internet itself).</summary>
        public virtual bool IsConnected(int timeout = 5000) => NetworkInterface.GetIsNetworkAvailable();

        /// <summary>Disables the main page of the application while an operation runs.</summary>
        public virtual void DisableMainView(bool overrideCursor = true) => SetMainViewEnabled(false);

        /// <summary>Enables the main page of the application.</summary>
        public virtual void EnableMainView() => SetMainViewEnabled(true);

        /// <summary>Opens the file with the application associated with it.</summary>
        public virtual bool OpenFilePath(string filePath)
        {
            try
            {
                using (Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true }))
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Not on this platform: it has a single window.</summary>
        public virtual void ActivateMainWiew() => throw new NotSupportedException();

        /// <summary>Not on this platform: it has no themes to switch.</summary>
        public virtual void ChangeTheme(string themeName) => throw new NotSupportedException();

        /// <summary>Not on this platform: its views have no saved layout.</summary>
        public virtual void LoadViewsLayout(INavigableViewModel viewModel) => throw new NotSupportedException();

        /// <summary>Not on this platform: its views have no saved layout.</summary>
        public virtual bool ResetViewsLayout(INavigableViewModel viewModel) => throw new NotSupportedException();

        /// <summary>Not on this platform: its views have no saved layout.</summary>
        public virtual void SaveViewsLayout(INavigableViewModel viewModel) => throw new NotSupportedException();

        /// <summary>Not on this platform: it starts no other programs.</summary>
        public virtual void StartApplication(string fileName = null) => throw new NotSupportedException();

        /// <summary>Raises <see cref="ConnectionStatusChanged"/>.</summary>
        protected void OnConnectionStatusChanged(bool isConnected) => ConnectionStatusChanged?.Invoke(this, new ConnectionStatusEventArgs(isConnected));

        private static void SetMainViewEnabled(bool enabled)
        {
            if (Xamarin.Forms.Application.Current?.MainPage is Xamarin.Forms.Page page)
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => page.IsEnabled = enabled);
        }
        #endregion
    }
}
