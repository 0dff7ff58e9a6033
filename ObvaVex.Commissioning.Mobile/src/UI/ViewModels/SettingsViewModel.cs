using Pribero.Compiler.DataModel;
using CsvHelper;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Welsalia;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components;
using ObvaVex.Components.Commands;
using ObvaVex.Compression;
using ObvaVex.Components.Services;
using ObvaVex.Communication;
using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// User settings page
    /// </summary>
    public class SettingsViewModel : BaseMobileNavigableViewModel
    {
        #region Private attributes
        /// <summary>
        /// The registry service
        /// </summary>
        private IRegistryService registryService;

        /// <summary>
        /// The registry service
        /// </summary>
        protected IRegistryService RegistryService => registryService ?? (registryService = IoC.Instance.Resolve<IRegistryService>());

        /// <summary>
        /// The conversion manager
        /// </summary>
        private ConversionService conversionService;

        /// <summary>
        /// The conversion manager
        /// </summary>
        private ConversionService ConversionService => conversionService ?? (conversionService = IoC.Instance.Resolve<ConversionService>());

        /// <summary>
        /// Flag indicating if the device settings should be presented
        /// </summary>
        private bool areDeviceSettingsAvailable;

        /// <summary>
        /// Flag that indicates if applica settings are shown
        /// </summary>
        private bool isApplicaSettingsSelected = true;

        /// <summary>
        /// Flag that indicates if device settings are shown
        /// </summary>
        private bool isDeviceSettingsSelected;


        /// <summary>
        /// Test command
        /// </summary>
        private DelegateCommand testCommand;


        /// <summary>
        /// Applica settings command
        /// </summary>
        private ICommand cmdApplicaSettingsPage;

        /// <summary>
        /// Device settings command
        /// </summary>
        private ICommand cmdDeviceSettingsPage;
        #endregion

        #region Public properties
        /// <summary>
        /// Returns the text for device
        /// </summary>
        public string DeviceText => ApplicaStrings.Device;

        /// <summary>
        /// Show the test button
        /// </summary>
        public bool ShowTestButton => false;

        /// <summary>
        /// Indicates if there is any device connected to issue specific commands
        /// </summary>
        public bool IsConnected => ((WorkspaceManagerViewModel)MobileWorkspace).DeviceInfo != null;

        /// <summary>
        /// Setting indicating if applica device settings are available
        /// </summary>
        public bool AreDeviceSettingsAvailable
        {
            get { return areDeviceSettingsAvailable; }
            set { SetProperty(ref areDeviceSettingsAvailable, value); }
        }

        /// <summary>
        /// Setting indicating if applica settings are being shown
        /// </summary>
        public bool IsApplicaSettingsSelected
        {
            get { return isApplicaSettingsSelected; }
            set { SetProperty(ref isApplicaSettingsSelected, value); }
        }

        /// <summary>
        /// Setting indicating if device settings are being shown
        /// </summary>
        public bool IsDeviceSettingsSelected
        {
            get { return isDeviceSettingsSelected; }
            set { SetProperty(ref isDeviceSettingsSelected, value); }
        }

        /// <summary>
        /// Gets a list of appica settings
        /// </summary>
        public IList<SettingAdapter> ApplicaSettings { get; } = new ObservableCollection<SettingAdapter>();

        /// <summary>
        /// Gets a list of device settings
        /// </summary>
        public IList<SettingAdapter> DeviceSettings { get; } = new ObservableCollection<SettingAdapter>();

        /// <summary>
        /// Token to manage custom cancellations to the device
        /// </summary>
        public CancellationTokenSource CustomCancellationToken { get; private set; }


        /// <summary>
        /// Test command
        /// </summary>
        public ICommand Test { get { return testCommand ?? (testCommand = new DelegateCommand(ExecuteTest)); } }


        /// <summary>
        /// Applica settings command
        /// </summary>
        public ICommand CmdApplicaSettingsPage { get { return cmdApplicaSettingsPage ?? (cmdApplicaSettingsPage = new DelegateCommand(ShowApplicaSettingsPage)); } }

        /// <summary>
        /// Device settings command
        /// </summary>
        public ICommand CmdDeviceSettingsPage { get { return cmdDeviceSettingsPage ?? (cmdDeviceSettingsPage = new DelegateCommand(ShowDeviceSettingsPage)); } }
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public SettingsViewModel()
        {
            PageTitle = ApplicaStrings.ApplicationSettings;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Initializes the page
        /// </summary>
        public override void Initialize()
        {
            // Refresh UI
            RefreshSettings();
        }

        /// <summary>
        /// Refreshes the UI
        /// </summary>
        private void RefreshSettings()
        {
            ApplicaSettings.Clear();

            // Create content manager settings
            RegistryService.TryGetValue<string>("ContentTenant", out string tenant, null);
            RegistryService.TryGetValue<string>("ContentUser", out string user, null);
            RegistryService.TryGetValue<string>("ContentPassword", out string password, null);

            ApplicaSettings.Add(new SettingAdapter(() => ApplicaStrings.ContentManager, string.Empty, null, false, true));

            string welsaliaVal = (tenant == null || user == null) ? string.Empty : $"{tenant} ({user})";

            ApplicaSettings.Add(new SettingAdapter(() => ApplicaStrings.WelsaliaAuth, welsaliaVal, ExecuteShowWelsalia));

            // Create general settings group
            ApplicaSettings.Add(new SettingAdapter(() => ApplicaStrings.General, string.Empty, null, false, true));

            // Log management
            if (ApplicationConstants.BleSupport || ApplicationConstants.WifiSupport)
            {
                ApplicaSettings.Add(new SettingAdapter(() => ApplicaStrings.LogFeatureManagement, ApplicaStrings.LogFeatureManageSettings, ExecuteShowLogSettings));
            }

            // Language support
            string lang = LanguageService.ManagedLanguagesKeys.Contains(CultureInfo.DefaultThreadCurrentUICulture.Name) ? CultureInfo.DefaultThreadCurrentUICulture.Name : "en-US";
            RegistryService.TryGetValue("ApplicationLanguage", out string currentLang, lang);
            int idx = LanguageService.ManagedLanguagesKeys.IndexOf(currentLang);
            if (idx < 0)
            {
                idx = LanguageService.ManagedLanguagesKeys.IndexOf("en-US");
            }

            if (idx >= 0)
            {
                ApplicaSettings.Add(new SettingAdapter(() => ApplicaStrings.Language, LanguageService.ManagedLanguagesValues[idx], ExecuteSelectLanguage));
            }

            if (ApplicationConstants.BleSupport)
            {
                RegistryService.TryGetValue<string>("BLEChannelPassword", out string blePassword, string.Empty);

                ApplicaSettings.Add(new SettingAdapter(() => ApplicaStrings.BLEPassword, blePassword, ExecuteSelectBlePassword, hideValue: true));
            }

            // Create device settings
            DeviceSettings.Clear();

            // If connected 
            if (IsConnected)
            {
                if (((WorkspaceManagerViewModel)MobileWorkspace).CanSetTime(((WorkspaceManagerViewModel)MobileWorkspace).ActiveProfile))
                {
                    DeviceSettings.Add(new SettingAdapter(() => ApplicaStrings.SetTime, string.Empty, ExecuteSetTime));
                }

                if (((WorkspaceManagerViewModel)MobileWorkspace).CanChangeUoM(((WorkspaceManagerViewModel)MobileWorkspace).ActiveProfile))
                {
                    // Empic conversions
                    RegistryService.TryGetValue<string>("ContentUoM", out string savedZone, null);
                    int selIdx = Math.Max(ConversionService.AvailableZones.Select(z => z.Id).IndexOf(savedZone), 0);

                    DeviceSettings.Add(new SettingAdapter(() => ApplicaStrings.UoM, GetLocalizedStringForZone(ConversionService.AvailableZones[selIdx].Id), ExecuteSelectUoM));
                }

                IEnumerable<ISAI_UoMZoneIndexT?> availableZones = ISAIConversionService.Zones.Keys;
                if (availableZones != null && availableZones.Count() > 0)
                {
                    // ISAI conversions
                    RegistryService.TryGetValue<long>("ISAIUoM", out long savedZone, 0);
                    int selIdx = savedZone >= 0 && savedZone < ISAIConversionService.AvailableZones.Count() ? (int)savedZone : 0;

                    DeviceSettings.Add(new SettingAdapter(() => ApplicaStrings.UoM, ISAIConversionService.GetLocalizedString(ISAIConversionService.AvailableZones.ElementAt(selIdx)), ExecuteSelectISAIUoM));
                }

                // Update firmware
                if (ApplicationSettings.EnableFirmwareUpdate)
                {
                    DeviceSettings.Add(new SettingAdapter(() => ApplicaStrings.UpdateFirmware, string.Empty, ExecuteUploadFirmware));
                }

                if (DeviceSettings.Count > 0)
                {
                    AreDeviceSettingsAvailable = true;
                }
            }

            // Set the operation
            var op = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);

            // Execute
            LoadingService.ExecuteOperationAsync(op, async () =>
            {
                // Get welsalia token
                string token = await MobileWorkspace.GetToken();
                
                // If not connected, return
                if (token == null || !PlatformService.IsConnected(5000))
                {
                    return;
                }

                // Get user profile
                using (HttpResponseMessage response = await WelsaliaAPI.GetUser(token, tenant, user))
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        try
                        {
                            UserResponse userProfile = JsonConvert.DeserializeObject<UserResponse>(await response.Content.ReadAsStringAsync());

                            // Check if profile is content manager approver or developer
                            if (userProfile.Profiles.FirstOrDefault(p => p.Key.Equals("contentmanager", StringComparison.InvariantCultureIgnoreCase)).Value.Any(p => p.ToLower().Contains("approver") || p.ToLower().Contains("developer")))
                            {
                                RegistryService.TryGetValue<string>("ContentEnvironment", out string environment, "PROD");

                                DispatcherService.ExecuteOnUiThreadAsync(() => ApplicaSettings.Insert(2, new SettingAdapter(() => ApplicaStrings.WelsaliaEnvironment, environment, ExecuteSelectEnvironment)));
                            }

                            if (userProfile.Profiles.FirstOrDefault(p => p.Key.Equals("contentmanager", StringComparison.InvariantCultureIgnoreCase)).Value.Any(p => p.ToLower().Contains("developer")))
                            {
                                RegistryService.TryGetValue<bool>("VerboseDebug", out bool state, false);

                                DispatcherService.ExecuteOnUiThreadAsync(() =>
                                {
                                    ApplicaSettings.Add(new SettingAdapter(() => ApplicaStrings.Developer, string.Empty, null, false, true));
                                    ApplicaSettings.Add(new SettingAdapter(() => ApplicaStrings.DiagnosticMode, state ? ApplicaStrings.Enabled : ApplicaStrings.Disabled, ExecuteVerboseDebug));
                                    ApplicaSettings.Add(new SettingAdapter(() => ApplicaStrings.SyncPackets, string.Empty, ExecuteShowSyncPacketsSettings));
                                });
                            }
                        }
                        catch { }
                    }
                }
            });
        }


        /// <summary>
        /// Shows the applica settings
        /// </summary>
        private void ShowApplicaSettingsPage()
        {
            PageTitle = ApplicaStrings.ApplicationSettings;
            IsApplicaSettingsSelected = true;
            IsDeviceSettingsSelected = false;
        }

        /// <summary>
        /// Shows the device settings
        /// </summary>
        private void ShowDeviceSettingsPage()
        {
            PageTitle = ApplicaStrings.DeviceSettings;
            IsApplicaSettingsSelected = false;
            IsDeviceSettingsSelected = true;
        }

        /// <summary>
        /// Uploads the firmware to the device
        /// </summary>
        private void ExecuteUploadFirmware(SettingAdapter settingAdapter)
        {
            IoC.Instance.Resolve<UploadFirmwareViewModel>().Appear();
        }

        /// <summary>
        /// Executes the change of the content environment
        /// </summary>
        private void ExecuteSelectEnvironment(SettingAdapter settingAdapter)
        {
            // Request the user to select a settings option
            string[] results = DialogService.SelectInput(new DialogInputSettings(ApplicaStrings.Environment, null, new[] { "PROD", "TEST" }));

            if (results != null && results.Length > 0)
            {
                // Update UI
                settingAdapter.Value = results[0];

                // Update registry
                RegistryService.TrySetValue("ContentEnvironment", results[0]);
            }
        }

        /// <summary>
        /// Executes the change of the diagnostic mode
        /// </summary>
        private void ExecuteVerboseDebug(SettingAdapter settingAdapter)
        {
            // Request the user to select a settings option
            string[] results = DialogService.SelectInput(new DialogInputSettings(ApplicaStrings.DiagnosticMode, null, new[] { ApplicaStrings.Enabled, ApplicaStrings.Disabled }));

            if (results != null && results.Length > 0)
            {
                // Update UI
                settingAdapter.Value = results[0];

                // Update registry
                RegistryService.TrySetValue("VerboseDebug", results[0] == ApplicaStrings.Enabled);
            }
        }

        /// <summary>
        /// Exports all data for analysis
        /// </summary>
        private async Task ExecuteExportPrivateFolder(SettingAdapter settingAdapter)
        {
            string zipFilePath = null;
            string fileName = $"export_debug";

            // Set the operation
            var op = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Export);

            // Execute
            await LoadingService.ExecuteOperationAsync(op, () =>
            {
                // Format file name to remove special chars
                string dtFormat = ApplicationUtils.RemoveInvalidCharacters(DateTime.Now.ToString(DateUtils.DateTimeFormat));

                // Create temp ZIP file
                zipFilePath = PathUtils.Combine(CommissioningConstants.ApplicationDataDir, $"{fileName}.zip");

                // Compress folder
                using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(zipFilePath)))
                {
                    foreach (string directory in Directory.GetDirectories(CommissioningConstants.ApplicationDir))
                    {
                        Directory.GetFiles(directory);
                        ZipUtils.CompressFolder(directory, zipStream);
                    }
                    zipStream.Finish();
                    zipStream.Close();
                }
            });

            await Task.Delay(500);

            await Task.Run(async () =>
            {
                // Request the export options to the user
                var dateRange = await IoC.Instance.Resolve<IPopupService>().ShowExport(new ExportRequest());
                if (dateRange == null)
                {
                    return;
                }

                switch (dateRange?.exportType)
                {
                    case ExportType.SendEmail:

                        RegistryService.TryGetValue<string>("LogExportDefaultMail", out string recipient, string.Empty);

                        // Send mail
                        MobileWorkspace.SendAttachmentsViaMail($"{fileName}", new[] { zipFilePath }, recipient?.Split(','));
                        break;
                    case ExportType.ShareWith:
                        // Export file
                        await (IoC.Instance.Resolve<IDialogService>() as MobileDialogService).SaveFile(new[] { zipFilePath });
                        break;
                }
            });
        }

        /// <summary>
        /// Executes the change of the unit of measure
        /// </summary>
        private void ExecuteSelectUoM(SettingAdapter settingAdapter)
        {
            // Request the user to select a settings option
            string[] results = DialogService.SelectInput(new DialogInputSettings(ApplicaStrings.UoM, null, ConversionService.AvailableZones.Select(z => GetLocalizedStringForZone(z.Id)).ToArray()));

            if (results != null && results.Length > 0)
            {
                // Update UI
                settingAdapter.Value = results[0];

                // Update registry
                RegistryService.TrySetValue("ContentUoM", GetZoneFromLocalizedString(results[0]));

                // Update the conversion zone used by the forms
                DispatcherService.ExecuteOnUiThread(() =>
                {
                    // Apply the conversion zone
                    ConversionService.ConversionZone = ConversionService.AvailableZones[ConversionService.AvailableZones.Select(z => GetLocalizedStringForZone(z.Id)).IndexOf(results[0])];

                    // Apply unit conversion
                    ((WorkspaceManagerViewModel)MobileWorkspace).Workspace.OnConversionZoneChanged();
                });

            }
        }

        /// <summary>
        /// Mapping of unit types
        /// </summary>
        private string GetLocalizedStringForZone(string zone)
        {
            switch (zone)
            {
                case "NO": return CommissioningStrings.UOM_NO;
                case "SI": return CommissioningStrings.UOM_SI;
                case "Imperial": return CommissioningStrings.UOM_Imperial;
            }

            return zone;
        }

        /// <summary>
        /// Mapping of unit types
        /// </summary>
        private string GetZoneFromLocalizedString(string local)
        {
            if (local == CommissioningStrings.UOM_NO) return "NO";
            if (local == CommissioningStrings.UOM_SI) return "SI";
            if (local == CommissioningStrings.UOM_Imperial) return "Imperial";

            return local;
        }

        /// <summary>
        /// Executes the change of the ISAI unit of measure
        /// </summary>
        private void ExecuteSelectISAIUoM(SettingAdapter settingAdapter)
        {
            string[] profiles = ISAIConversionService.AvailableZones.Select(z => ISAIConversionService.GetLocalizedString(z)).ToArray();

            // Request the user to select a settings option
            string[] results = DialogService.SelectInput(new DialogInputSettings(ApplicaStrings.UoM, null, profiles));

            if (results?.Length == 1 && !string.IsNullOrWhiteSpace(results[0]))
            {
                // Update UI
                settingAdapter.Value = results[0];

                // Update registry
                RegistryService.TrySetValue("ISAIUoM", (long)profiles.IndexOf(results[0]));

                // Update the conversion zone used by the forms
                DispatcherService.ExecuteOnUiThread(() =>
                {
                    // Apply the conversion zone
                    ISAIConversionService.ConversionZone = ISAIConversionService.AvailableZones.ElementAt(profiles.IndexOf(results[0]));

                    // Apply unit conversion
                    ((WorkspaceManagerViewModel)MobileWorkspace).Workspace.OnConversionZoneChanged();
                });
            }
        }

        /// <summary>
        /// Executes the change language option
        /// </summary>
        private void ExecuteSelectLanguage(SettingAdapter settingAdapter)
        {
            // Get the current setting
            RegistryService.TryGetValue<string>("ApplicationLanguage", out string currLang, null);
            int idx = LanguageService.ManagedLanguagesKeys.IndexOf(currLang ?? string.Empty);
            if (idx < 0)
            {
                idx = 0;
            }

            string defOption = LanguageService.ManagedLanguagesValues[idx];

            // Request the user to select a settings option
            string[] results = DialogService.SelectInput(new DialogInputSettings(ApplicaStrings.Language, null, LanguageService.ManagedLanguagesValues, false, defOption));

            if (results != null && results.Length == 1 && !string.IsNullOrWhiteSpace(results[0]) && settingAdapter.Value != results[0])
            {
                // Update UI
                settingAdapter.Value = results[0];

                DispatcherService.ExecuteOnUiThread(() =>
                {
                    string newLang = LanguageService.ManagedLanguagesKeys[LanguageService.ManagedLanguagesValues.IndexOf(results[0])];

                    // Apply the local language
                    LanguageService.SetLanguage(newLang);

                    // Update language setting in registry
                    RegistryService.TrySetValue("ApplicationLanguage", newLang);

                    // Update language in the workspace
                    if (((WorkspaceManagerViewModel)MobileWorkspace)?.Workspace != null)
                    {
                        ((WorkspaceManagerViewModel)MobileWorkspace).ActiveLanguage = ((WorkspaceManagerViewModel)MobileWorkspace).Workspace.GetLanguage(CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant()) ?? ((WorkspaceManagerViewModel)MobileWorkspace).Workspace.Languages.FirstOrDefault();
                    }

                    // Inform the user that needs to restart the app to apply the change
                    if (ApplicationConstants.SettingsView_ShowRestartAppToChangeLanguage)
                    {
                        TaskUtils.DoAction(() => DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ChangeLanguageAppRestartMessage, DialogMessageType.HighPriorityWarning)));
                    }

                    // Refresh the UI
                    foreach (var adapter in ApplicaSettings)
                    {
                        adapter.OnPropertyChanged(nameof(SettingAdapter.Name));
                    }

                    // Refresh workspace title
                    PageTitle = ApplicaStrings.ApplicationSettings;

                    // Refresh all properties of the ui
                    RefreshAllPublicProperties();

                    // Refresh settings menu
                    RefreshSettings();
                });
            }
        }

        /// <summary>
        /// Executes the change of the BLE password
        /// </summary>
        private void ExecuteSelectBlePassword(SettingAdapter settingAdapter)
        {
            // Request the user to enter the password
            string blePassword = DialogService.RequestInput(new DialogInputSettings(ApplicaStrings.BLEPassword, null, DialogInputType.Password, ApplicaStrings.Password, null));

            if (blePassword != null)
            {
                // Update UI
                settingAdapter.Value = blePassword;

                // Update the stored password
                DispatcherService.ExecuteOnUiThread(() =>
                {
                    // Update registry
                    RegistryService.TryGetValue<string>("BLEChannelPassword", out string oldPassword, string.Empty);
                    if (oldPassword != blePassword)
                    {
                        if (string.IsNullOrWhiteSpace(blePassword))
                        {
                            RegistryService.Remove("BLEChannelPassword");
                            return;
                        }
                        RegistryService.TrySetValue("BLEChannelPassword", blePassword);
                    }
                });

            }
        }

        /// <summary>
        /// Shows the set time page
        /// </summary>
        private void ExecuteSetTime(SettingAdapter settingAdapter)
        {
            IoC.Instance.Resolve<SetTimeViewModel>().Appear();
        }

        /// <summary>
        /// Executes the test
        /// </summary>
        private async void ExecuteTest()
        {
            await TaskUtils.DoAction(() => MobileWorkspace.ExportAll(false), "ExecuteTest");
        }

        /// <summary>
        /// Shows the welsalia authentication page
        /// </summary>
        private void ExecuteShowWelsalia(SettingAdapter settingAdapter = null)
        {
            IoC.Instance.Resolve<WelsaliaViewModel>().Appear();
        }

        /// <summary>
        /// Shows the log settings page
        /// </summary>
        private void ExecuteShowLogSettings(SettingAdapter settingAdapter)
        {
            // Show log settings
            LogSettingsViewModel logSettingsViewModel = IoC.Instance.Resolve<LogSettingsViewModel>();
            logSettingsViewModel.PageTitle = ApplicaStrings.LogFeatureManagement;

            logSettingsViewModel.Appear();
        }

        /// <summary>
        /// Shows the sync packets page
        /// </summary>
        private void ExecuteShowSyncPacketsSettings(SettingAdapter settingAdapter)
        {
            // Show snc packets
            SyncPacketsViewModel syncPacketsViewModel = IoC.Instance.Resolve<SyncPacketsViewModel>();
            syncPacketsViewModel.PageTitle = ApplicaStrings.SyncPackets;

            syncPacketsViewModel.Appear();
        }
        #endregion

        /// <summary>
        /// Represents an adapted for an applica setting / device setting
        /// </summary>
        public class SettingAdapter : BaseViewModel
        {
            /// <summary>
            /// Setting name
            /// </summary>
            public string Name => nameFunc.Invoke();

            /// <summary>
            /// Setting value
            /// </summary>
            public string Value
            {
                get { return hideValue ? new string('*', value?.Length ?? 0) : value; }
                set { SetProperty(ref this.value, value); }
            }

            /// <summary>
            /// Flag that indicates is the setting acts as header for other related settings
            /// </summary>
            public bool IsHeader { get; set; }

            /// <summary>
            /// Setting action on click
            /// </summary>
            public Action<SettingAdapter> OnClick { get; private set; }

            /// <summary>
            /// Default constructor
            /// </summary>
            /// <param name="name">The name shown in the UI</param>
            /// <param name="value">The name value</param>
            /// <param name="onClick">Action to execute</param>
            public SettingAdapter(string name, string value, Action<SettingAdapter> onClick, bool hideValue = false, bool isHeader = false) : this(() => name, value, onClick, hideValue, isHeader)
            {
            }

            /// <summary>
            /// Default constructor
            /// </summary>
            /// <param name="name">The name shown in the UI</param>
            /// <param name="value">The name value</param>
            /// <param name="onClick">Action to execute</param>
            public SettingAdapter(Func<string> nameFunc, string value, Action<SettingAdapter> onClick, bool hideValue = false, bool isHeader = false) : base()
            {
                this.nameFunc = nameFunc;
                this.value = value;
                OnClick = onClick;
                this.hideValue = hideValue;
                IsHeader = isHeader;
            }

            /// <summary>
            /// The name of the setting
            /// </summary>
            private readonly Func<string> nameFunc;

            /// <summary>
            /// Value of the setting
            /// </summary>
            private string value;

            /// <summary>
            /// Flag indicating if the value of this setting shouldnt be show ex. password
            /// </summary>
            private readonly bool hideValue;
        }
    }
}
