/*
 * Drives the screen where a user picks a remote plant and one of its devices, then loads the
 * commissioning workspace for that device. Init reads the stored token and credentials, fetches
 * the plant list through WelsaliaAPI and fills Options with plant and device entries. When not
 * changing and there is a single plant with a single device, it selects both and connects at once.
 * The option callbacks open selection dialogs and fetch devices, then the device's main model and
 * metrics, into the Devices cache and the Selected* properties. The Connect command either logs
 * out or calls DoConnect, which turns the metrics into workspace parameters; each Welsalia request
 * method returns null on success or an error message.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using ObvaVex.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Net;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.Mobile.Welsalia;
using ObvaVex.Commissioning.DataModels;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Defines a view model for <see cref="RemotePlantsView"/>
    /// </summary>
    public class RemotePlantsViewModel : NotificableEntity
    {
        //-----------------------------------------------------------------------------------------------------
        #region Attributes

        private const string TENANT_KEY = "tenant";
        /// <summary>
        /// USER_KEY and PASSWORD_KEY (like TENANT_KEY) are suffixes passed to
        /// RegistryKeys.GetProductKey in GetLoginInfo, while PLANT_KEY and DEVICE_KEY are the keys
        /// of the two OptionAdapter entries in Options, looked up again by the selection callbacks.
        /// </summary>
        private const string USER_KEY = "user";
        private const string PASSWORD_KEY = "password";
        private const string PLANT_KEY = "plant";
        private const string DEVICE_KEY = "device";

        /// <summary>
        /// Filled by GetLoginInfo at the start of Init; token and tenant go with every WelsaliaAPI
        /// request, and all four are handed to LoadWorkspaceWelsalia in DoConnect.
        /// </summary>
        private string token;
        private string tenant;
        private string username;
        private string password;

        /// <summary>
        /// Backing fields for the lazily resolved services below; each is resolved from IoC on
        /// first access and then reused.
        /// </summary>
        private MobileWorkspace mobileWorkspace;
        private IDialogService dialogService;
        private IDispatcherService dispatcherService;
        private ILoadingService loadingService;

        /// <summary>
        /// Set false at the start of Init and true once the options are built, so a bound view can
        /// tell when loading has finished.
        /// </summary>
        private bool isListLoaded;
        private string buttonText = string.Empty;

        /// <summary>
        /// Created lazily by the Options property; only modified through
        /// DispatcherService.ExecuteOnUiThread.
        /// </summary>
        private IList<OptionAdapter> options;

        private bool isContentAvailable;

        private DelegateCommand connectCommand;

        /// <summary>
        /// Re-entrancy guard for ExecuteConnect: a second tap while a connect or logout is still
        /// running returns at once.
        /// </summary>
        private bool executingConnect;
        /// <summary>
        /// Shared by the plant and device selection callbacks, so only one selection dialog and its
        /// follow-up requests run at a time; each callback clears it in a finally block.
        /// </summary>
        private bool executingOption;

        /// <summary>
        /// Unlike the other services, this one is resolved when the view model is constructed, not
        /// on first use.
        /// </summary>
        private readonly IRegistryService RegistryService = IoC.Instance.Resolve<IRegistryService>();

        #endregion

        //-----------------------------------------------------------------------------------------------------
        #region Properties

        public MobileWorkspace MobileWorkspace
        {
            // The resolved WorkspaceDesignerViewModel is cast to MobileWorkspace, so the cast
            // throws InvalidCastException if the registered instance is of another type.
            get { return mobileWorkspace ?? (mobileWorkspace = (MobileWorkspace)IoC.Instance.Resolve<WorkspaceDesignerViewModel>()); }
        }

        public IDialogService DialogService
        {
            get { return dialogService ?? (dialogService = IoC.Instance.Resolve<IDialogService>()); }
        }

        public IDispatcherService DispatcherService
        {
            get { return dispatcherService ?? (dispatcherService = IoC.Instance.Resolve<IDispatcherService>()); }
        }

        public ILoadingService LoadingService
        {
            get { return loadingService ?? (loadingService = IoC.Instance.Resolve<ILoadingService>()); }
        }

        /// <summary>
        /// Gets or sets the name of the plant (static)
        /// </summary>
        public static string PlantName { get; set; }
        /// <summary>
        /// Gets or sets the name of the device to 
        /// which to connect (static)
        /// </summary>
        public static string RemoteDeviceName { get; set; }
        /// <summary>
        /// Gets or sets if the disconnect operation has to be executed
        /// </summary>
        private bool isLogout { get; set; }
        /// <summary>
        /// Gets or sets if navigation to this page was by the wizard
        /// </summary>
        private bool isChanging { get; set; }

        /// <summary>
        /// Maps each plant from the last plant listing to its devices; a null list means the
        /// plant's devices have not been fetched yet, while an empty list means they were fetched
        /// and there are none.
        /// </summary>
        private Dictionary<Plant, List<Device>> Devices { get; } = new Dictionary<Plant, List<Device>>();

        /// <summary>
        /// Gets or sets if the endpoint list has been loaded
        /// </summary>
        public bool IsListLoaded
        {
            get { return isListLoaded; }
            set { SetProperty(ref isListLoaded, value, nameof(IsListLoaded)); }
        }

        /// <summary>
        /// Gets or sets the text of the connect button
        /// </summary>
        public string ButtonText
        {
            get { return buttonText; }
            set { SetProperty(ref buttonText, value, nameof(ButtonText)); }
        }

        /// <summary>
        /// Current selection used by DoConnect; SelectedModel and SelectedMetrics are filled as
        /// side effects of UpdateModels and UpdateMetrics and are cleared whenever the plant
        /// changes, so DoConnect refetches them.
        /// </summary>
        private Plant SelectedPlant { get; set; } = null;
        private Device SelectedRemoteDevice { get; set; } = null;
        private Model SelectedModel { get; set; } = null;
        private List<Metric> SelectedMetrics { get; set; } = null;

        /// <summary>
        /// Gets the list of available options
        /// </summary>
        public IList<OptionAdapter> Options
        {
            get
            {
                // Lazily created as an ObservableCollection so the bound view sees the Clear and
                // Add calls made in UpdateOptions.
                return options ?? (options = new ObservableCollection<OptionAdapter>());
            }
        }

        /// <summary>
        /// Gets or sets if the current list is avaliable to show
        /// </summary>
        public bool IsContentAvailable
        {
            get { return isContentAvailable; }
            set { SetProperty(ref isContentAvailable, value, nameof(IsContentAvailable)); }
        }

        #endregion

        //-----------------------------------------------------------------------------------------------------
        #region Methods

        /// <summary>
        /// Initializes this view model
        /// </summary>
        /// <param name="isChanging">if navigation to this page was by the wizard</param>
        /// <returns></returns>
        public async Task Init(bool isChanging)
        {
            // Stored before loading because UpdateOptions, ChangeButtonState and both selection
            // callbacks branch on it.
            this.isChanging = isChanging;
            IsListLoaded = false;

            var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1);
            // The whole sequence runs inside one loading operation so the busy indicator stays up
            // until the options and the button text are ready; credentials must be read first
            // since every request uses them.
            await LoadingService.ExecuteOperationAsync(operation, async () =>
              {
                  GetLoginInfo();

                  await UpdateOptions();

                  // Called after UpdateOptions because the Connect or Logout decision depends on
                  // the plant and device it may have preselected.
                  ChangeButtonState();

                  IsListLoaded = true;
              }).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the connect command
        /// </summary>
        public ICommand Connect
        {
            get
            {
                // Created once and cached, so bindings always get the same command instance.
                return connectCommand ?? (connectCommand = new DelegateCommand(ExecuteConnect));
            }
        }

        /// <summary>
        /// Reads the token under the plain key "Token" and the tenant, user and password under
        /// product keys; nameof(Tenant) evaluates to "Tenant", so all three product keys share the
        /// same "Tenant" prefix.
        /// </summary>
        private void GetLoginInfo()
        {
            RegistryService.TryGetValue<string>("Token", out string Token);
            token = Token;

            RegistryService.TryGetValue<string>(RegistryKeys.GetProductKey("Tenant", TENANT_KEY), out string Tenant);
            tenant = Tenant;

            RegistryService.TryGetValue<string>(RegistryKeys.GetProductKey(nameof(Tenant), USER_KEY), out string Username);
            username = Username;

            RegistryService.TryGetValue<string>(RegistryKeys.GetProductKey(nameof(Tenant), PASSWORD_KEY), out string Password);
            password = Password;
        }

        /// <summary>
        /// Handles the Connect button, which acts as a logout button when ChangeButtonState has set
        /// isLogout.
        /// </summary>
        private void ExecuteConnect()
        {
            if (executingConnect)
                return;
            executingConnect = true;

            // The guard flag is cleared in the action's own finally block, so it stays set for as
            // long as the logout or connect body is running.
            TaskUtils.DoAction(() =>
            {
                try
                {
                    // Logout path: the LogoutViewModel asks the user; isChanging is cleared either
                    // way, and the stored plant and device names are forgotten only on a Yes
                    // answer, so ChangeButtonState will no longer see a match.
                    if (isLogout)
                    {
                        DialogResult result = IoC.Instance.Resolve<LogoutViewModel>().Logout();
                        isChanging = false;
                        if (result == DialogResult.Yes)
                        {
                            PlantName = null;
                            RemoteDeviceName = null;
                        }
                        return;
                    }

                    // Not in logout mode, so the current selection is connected.
                    DoConnect();
                }
                finally
                {
                    executingConnect = false;
                }
            }, "ExecuteConnect");
        }

        /// <summary>
        /// Callback of the plant option: lets the user pick one of the plant IDs held in Devices
        /// and resets the device choice when the plant changes.
        /// </summary>
        private async Task ExecuteSelectPlantOption(OptionAdapter adapter)
        {
            if (executingOption)
                return;
            executingOption = true;

            var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1);
            await LoadingService.ExecuteOperationAsync(operation, () =>
             {
                 try
                 {
                     // The dialog lists the plant IDs as keys of Devices, so the later First
                     // lookup by ID finds a plant for any value returned here.
                     string[] result = DialogService.SelectInput(new DialogInputSettings(null, adapter.Name, Devices.Keys.Select(plant => plant.ID).ToList(), false, null, null));
                     // A null result or a result with other than one entry counts as a cancelled
                     // selection and leaves everything unchanged.
                     if (result != null && result.Length == 1)
                     {
                         OptionAdapter deviceAdapter = Options.FirstOrDefault(option => option.Key == DEVICE_KEY);

                         // Picking the same plant again keeps the current device, model and
                         // metrics.
                         if (adapter.Value != result[0])
                         {
                             adapter.Value = result[0];
                             SelectedPlant = Devices.Keys.First(plant => plant.ID == result[0]);
                             // If the new plant's devices are already cached, its first device is
                             // preselected; if they have not been fetched yet (null list), no
                             // device is selected.
                             SelectedRemoteDevice = Devices[SelectedPlant]?.FirstOrDefault();
                             // Model and metrics belong to the previous device, so they are
                             // cleared; DoConnect fetches them again when they are null.
                             SelectedModel = null;
                             SelectedMetrics = null;
                             // A single space is the placeholder value used throughout for an
                             // option with nothing selected.
                             deviceAdapter.Value = SelectedRemoteDevice?.ID ?? " ";
                         }

                         // In changing mode the button must switch between Connect and Logout as
                         // the selection moves away from or back to the connected plant and
                         // device.
                         if (isChanging)
                             ChangeButtonState();
                     }
                 }
                 finally
                 {
                     executingOption = false;
                 }
             });
        }

        /// <summary>
        /// Callback of the device option: fetches the chosen plant's devices if needed, lets the
        /// user pick one, then loads that device's main model and its metrics.
        /// </summary>
        private async Task ExecuteSelectDeviceOption(OptionAdapter adapter)
        {
            if (executingOption)
                return;
            executingOption = true;

            var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1);
            await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                try
                {
                    try
                    {
                        // The plant is taken from the plant option's current value, so with no
                        // plant chosen (value " ") no key matches and the method returns without a
                        // dialog.
                        OptionAdapter plantAdapter = Options.FirstOrDefault(option => option.Key == PLANT_KEY);

                        Plant plant = Devices.Keys.FirstOrDefault(p => p.ID == plantAdapter?.Value);
                        if (plant == null)
                            return;

                        // Devices are fetched only on first use per plant; after a failed fetch
                        // the list stays null and the next tap retries.
                        if (Devices[plant] == null)
                        {
                            string result = await UpdateDevices(plant);
                            if (!string.IsNullOrWhiteSpace(result))
                            {
                                DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, ApplicaStrings.Error, result));
                                // With verbose diagnostics the message keeps the API details built
                                // by UpdateDevices and shows under a diagnostic title; otherwise
                                // it is shown as a plain error.
                                if (MobileWorkspace.IsVerboseEnabled)
                                {
                                    DialogService.ShowMessage(new DialogMessageSettings(result, "Diagnosis: Login API response", DialogMessageType.Error));
                                    return;
                                }
                                DialogService.ShowMessage(new DialogMessageSettings(result, ApplicaStrings.Error, DialogMessageType.Error));
                                return;
                            }
                        }

                        // Covers both a list that is still null and a plant that was fetched but
                        // has no devices.
                        if (Devices[plant] == null || Devices[plant].Count == 0)
                        {
                            DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, ApplicaStrings.Error, ApplicaStrings.NoDeviceForPlant));
                            DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.NoDeviceForPlant, ApplicaStrings.Error, DialogMessageType.Error));
                            return;
                        }

                        // Same single-choice dialog as for plants, listing the device IDs of the
                        // chosen plant.
                        string[] userSelection = DialogService.SelectInput(new DialogInputSettings(null, adapter.Name, Devices[plant].Select(device => device.ID).ToList(), false, null, null));

                        if (userSelection != null && userSelection.Length == 1)
                        {
                            // Unlike the plant callback, a device is always taken as new, so model
                            // and metrics are fetched again even when the same device is picked.
                            adapter.Value = userSelection[0];
                            SelectedRemoteDevice = Devices[plant].First(device => device.ID == userSelection[0]);
                            // UpdateModels sets SelectedModel and UpdateMetrics sets
                            // SelectedMetrics; metrics are requested only after the models
                            // succeed.
                            string result = await UpdateModels(plant, SelectedRemoteDevice);
                            if (!string.IsNullOrWhiteSpace(result))
                            {
                                DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, ApplicaStrings.Error, result));
                                if (MobileWorkspace.IsVerboseEnabled)
                                {
                                    DialogService.ShowMessage(new DialogMessageSettings(result, "Diagnosis: Login API response", DialogMessageType.Error));
                                    return;
                                }
                                DialogService.ShowMessage(new DialogMessageSettings(result, ApplicaStrings.Error, DialogMessageType.Error));
                                return;
                            }

                            result = await UpdateMetrics(plant, SelectedRemoteDevice);
                            if (!string.IsNullOrWhiteSpace(result))
                            {
                                DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, ApplicaStrings.Error, result));
                                if (MobileWorkspace.IsVerboseEnabled)
                                {
                                    DialogService.ShowMessage(new DialogMessageSettings(result, "Diagnosis: Login API response", DialogMessageType.Error));
                                    return;
                                }
                                DialogService.ShowMessage(new DialogMessageSettings(result, ApplicaStrings.Error, DialogMessageType.Error));
                                return;
                            }


                            // Refreshes Connect or Logout once the new device, model and metrics
                            // are in place.
                            if (isChanging)
                                ChangeButtonState();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are always written to the debug log but only shown to the
                        // user when verbose diagnostics are enabled.
                        DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, ex.Message, ex.StackTrace));
                        if (MobileWorkspace.IsVerboseEnabled)
                            DialogService.ShowMessage(new DialogMessageSettings(ex.Message + ":" + Environment.NewLine + ex.StackTrace, CommissioningStrings.DiagnosisInfo, DialogMessageType.Error));
                    }
                }
                finally
                {
                    // Runs after every return path inside the try, including the early returns on
                    // errors, so the selection can be retried.
                    executingOption = false;
                }
            });
        }

        /// <summary>
        /// Builds the workspace for SelectedPlant and SelectedRemoteDevice; requests are awaited
        /// synchronously here because the method is called from synchronous paths.
        /// </summary>
        private void DoConnect()
        {
            try
            {
                // Both a plant and a device with non-blank IDs are required; otherwise the user is
                // asked to fill all fields.
                if (string.IsNullOrWhiteSpace(SelectedPlant?.ID) || string.IsNullOrWhiteSpace(SelectedRemoteDevice?.ID))
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.FillAllFields, DialogMessageType.Warning));
                    return;
                }

                // Model and metrics may be missing when the plant was changed or when the device
                // came from a stored name rather than the device dialog.
                if (SelectedModel == null || SelectedMetrics == null)
                {
                    // The ?? chains the two requests: UpdateMetrics runs only if UpdateModels
                    // returned null (success), so a model error stops the metrics request and is
                    // shown directly.
                    string result = UpdateModels(SelectedPlant, SelectedRemoteDevice).GetAwaiter().GetResult() ?? UpdateMetrics(SelectedPlant, SelectedRemoteDevice).GetAwaiter().GetResult();
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, ApplicaStrings.Error, result));
                        DialogService.ShowMessage(new DialogMessageSettings(result, ApplicaStrings.Error, DialogMessageType.Error));
                        return;
                    }
                }

                // The current workspace is closed before the stored names and the new workspace
                // are set up.
                MobileWorkspace.Close().GetAwaiter().GetResult();

                // These static names remember the connected plant and device for later instances;
                // ChangeButtonState compares the selection with them to offer Logout.
                PlantName = SelectedPlant.ID;
                RemoteDeviceName = SelectedRemoteDevice.ID;

                // Only metrics whose ID starts with "@" become user parameters, with the "@"
                // removed; for example "@Speed" becomes parameter "Speed". BOOL, INT and REAL keep
                // their kind, any other type maps to STRING, and alarm metrics get the AlarmParam
                // attribute.
                ParameterInfo[] userParameters = SelectedMetrics
                    .Where(metric => metric.ID.StartsWith("@"))
                    .Select(metric => new ParameterInfo()
                    {
                        Name = metric.ID.Substring(1),
                        DataKind = metric.Type == DType.BOOL ? DataKind.BOOL : metric.Type == DType.INT ? DataKind.INT : metric.Type == DType.REAL ? DataKind.REAL : DataKind.STRING,
                        ReadOnly = metric.ReadOnly,
                        Max = metric.Max.ToString(),
                        Min = metric.Min.ToString(),
                        Attributes = (uint)(metric.IsAlarm ? ParameterAttributes.AlarmParam : ParameterAttributes.None),
                    })
                    .ToArray();

                // The language list is the distinct union of description language keys over all
                // metrics, including those without "@".
                LanguageData[] languageList = SelectedMetrics.SelectMany(m => m.Descriptions.Keys).Distinct().Select(langName => new LanguageData() { Name = langName })?.ToArray() ?? new LanguageData[] { };
                // Each language gets one value per "@" metric, using an empty string where that
                // metric has no description in that language; for example with "@A" described in
                // en and it and "@B" only in en, the it list is A with its text and B with "".
                languageList.ForEach(lang => lang.Values = SelectedMetrics.Where(metric => metric.ID.StartsWith("@")).Select(metric => new LanguageValue(metric.ID.Substring(1), metric.Descriptions.ContainsKey(lang.Name) ? metric.Descriptions[lang.Name] : string.Empty)).ToArray());

                // The Ov pair is used as a whole: when OvOemId is non-blank both the OEM id and
                // the machine code come from the Ov fields, otherwise both come from the plain
                // fields.
                string oemId = string.IsNullOrWhiteSpace(SelectedRemoteDevice.OvOemId) ? SelectedRemoteDevice.OemId : SelectedRemoteDevice.OvOemId;
                string machineCode = string.IsNullOrWhiteSpace(SelectedRemoteDevice.OvOemId) ? SelectedRemoteDevice.MachineCode : SelectedRemoteDevice.OvMachineCode;

                // The device type is reset before loading; it is set to UNKNOWN here rather than
                // derived from the device.
                MobileWorkspace.ConnectedDeviceType = DeviceType.UNKNOWN;
                // The model ID is split on ':' and its first and last parts are passed separately;
                // for "abc:1.2" that is "abc" and "1.2", for an ID without ':' both are the whole
                // ID, and for "a:b:c" the middle part is dropped.
                MobileWorkspace.LoadWorkspaceWelsalia(oemId, SelectedModel.ID.Split(':').First(), SelectedModel.ID.Split(':').Last(), machineCode, userParameters, languageList, token, tenant, username, password, SelectedPlant.ID, SelectedRemoteDevice.ID);
                MobileWorkspace.MenuTitle = SelectedPlant.ID;
            }
            catch (Exception ex)
            {
                // As in the device callback, exceptions are logged always and shown only with
                // verbose diagnostics.
                DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, ex.Message, ex.StackTrace));
                if (MobileWorkspace.IsVerboseEnabled)
                    DialogService.ShowMessage(new DialogMessageSettings(ex.Message + ":" + Environment.NewLine + ex.StackTrace, CommissioningStrings.DiagnosisInfo, DialogMessageType.Error));
            }
        }

        /// <summary>
        /// Rebuilds the plant and device options after login. When not changing it may preselect
        /// and even connect; in changing mode it restores the stored plant and device.
        /// </summary>
        private async Task UpdateOptions()
        {
            //Get plant list
            string result = await UpdatePlants();
            // If the plant listing fails, the error is shown and Options and the selection are
            // left as they were.
            if (!string.IsNullOrWhiteSpace(result))
            {
                DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, ApplicaStrings.Error, result));
                if (MobileWorkspace.IsVerboseEnabled)
                    DialogService.ShowMessage(new DialogMessageSettings(result, "Diagnosis: Login API response", DialogMessageType.Error));
                else
                    DialogService.ShowMessage(new DialogMessageSettings(result, ApplicaStrings.Error, DialogMessageType.Error));
                return;
            }

            //Reset
            SelectedPlant = null;
            // Any previous selection is dropped before the options are rebuilt, so nothing stale
            // reaches DoConnect.
            SelectedRemoteDevice = null;
            SelectedModel = null;
            SelectedMetrics = null;

            // Not changing: auto-selection applies when the listing returns exactly one plant.
            if (!isChanging)
            {
                // UpdatePlants has just added every plant with a null device list, so the device
                // fetch below always runs for this plant.
                if (Devices.Count == 1)
                {
                    SelectedPlant = Devices.Keys.First();
                    // Options is bound to the view, so it is only changed on the UI thread.
                    DispatcherService.ExecuteOnUiThread(() =>
                    {
                        Options.Clear();
                        Options.Add(new OptionAdapter(PLANT_KEY, ApplicaStrings.Plants, SelectedPlant.ID, ExecuteSelectPlantOption, false));
                    });

                    //Get devices
                    if (Devices[SelectedPlant] == null)
                        result = await UpdateDevices(SelectedPlant);

                    // A device fetch error is shown here but does not stop the method; the list
                    // then stays null and the next branch shows an empty device option.
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, ApplicaStrings.Error, result));
                        DialogService.ShowMessage(new DialogMessageSettings(result, ApplicaStrings.Error, DialogMessageType.Error));
                    }

                    // With zero or several devices, or none fetched, no device is chosen
                    // automatically unless a stored device name matches one.
                    if (Devices[SelectedPlant] == null || Devices[SelectedPlant].Count != 1)
                    {
                        if (!string.IsNullOrWhiteSpace(RemoteDeviceName))
                        {
                            // Devices holds only one plant here, so its first entry is
                            // SelectedPlant; the stored name selects a matching device or leaves
                            // the device option blank.
                            SelectedRemoteDevice = Devices.FirstOrDefault().Value?.FirstOrDefault(d => d.ID == RemoteDeviceName);
                            DispatcherService.ExecuteOnUiThread(() =>
                            {
                                Options.Add(new OptionAdapter(DEVICE_KEY, ApplicaStrings.Devices, SelectedRemoteDevice?.ID ?? " ", ExecuteSelectDeviceOption, false));
                            });
                            return;
                        }

                        // No stored device name, so the device option starts empty for the user to
                        // fill.
                        DispatcherService.ExecuteOnUiThread(() =>
                        {
                            Options.Add(new OptionAdapter(DEVICE_KEY, ApplicaStrings.Devices, " ", ExecuteSelectDeviceOption, false));
                        });
                        return;
                    }

                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, ApplicaStrings.Error, result));
                        DialogService.ShowMessage(new DialogMessageSettings(result, ApplicaStrings.Error, DialogMessageType.Error));
                        return;
                    }

                    // Exactly one device: it is selected, its model and metrics are loaded, and
                    // DoConnect runs without any user input.
                    if (Devices[SelectedPlant].Count == 1)
                    {
                        SelectedRemoteDevice = Devices[SelectedPlant].First();
                        DispatcherService.ExecuteOnUiThread(() =>
                        {
                            Options.Add(new OptionAdapter(DEVICE_KEY, ApplicaStrings.Devices, SelectedRemoteDevice.ID, ExecuteSelectDeviceOption, false));
                        });

                        // Model and metrics must both load; on an error the method returns before
                        // DoConnect and the device option stays as added above.
                        result = await UpdateModels(SelectedPlant, SelectedRemoteDevice);
                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(result, ApplicaStrings.Error, DialogMessageType.Error));
                            return;
                        }

                        result = await UpdateMetrics(SelectedPlant, SelectedRemoteDevice);
                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, ApplicaStrings.Error, result));
                            DialogService.ShowMessage(new DialogMessageSettings(result, ApplicaStrings.Error, DialogMessageType.Error));
                            return;
                        }

                        // Connects right away, the same as pressing Connect with this selection.
                        DoConnect();
                    }
                    return;
                }

                // Several plants: both options are reset to the blank placeholder for the user to
                // choose.
                DispatcherService.ExecuteOnUiThread(() =>
                {
                    Options.Clear();
                    Options.Add(new OptionAdapter(PLANT_KEY, ApplicaStrings.Plants, " ", ExecuteSelectPlantOption, false));
                    Options.Add(new OptionAdapter(DEVICE_KEY, ApplicaStrings.Devices, " ", ExecuteSelectDeviceOption, false));
                });
                return;
            }


            // Changing mode with a stored plant name: the options are only appended here, the
            // collection is not cleared first, and no device option is added when no device name
            // is stored.
            if (!string.IsNullOrWhiteSpace(PlantName))
            {
                // The plant list is requested a second time here before the stored plant is looked
                // up.
                result = await UpdatePlants();
                if (!string.IsNullOrWhiteSpace(result))
                {
                    DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, ApplicaStrings.Error, result));
                    DialogService.ShowMessage(new DialogMessageSettings(result, ApplicaStrings.Error, DialogMessageType.Error));
                    return;
                }

                // The stored name is matched against plant IDs; if the plant is no longer listed,
                // the plant option shows the blank placeholder.
                SelectedPlant = Devices.Keys.FirstOrDefault(p => p.ID == PlantName);
                DispatcherService.ExecuteOnUiThread(() =>
                {
                    Options.Add(new OptionAdapter(PLANT_KEY, ApplicaStrings.Plants, SelectedPlant?.ID ?? " ", ExecuteSelectPlantOption, false));
                });

                // Without a matching plant the device option is added empty and nothing further is
                // loaded.
                if (SelectedPlant == null)
                {
                    DispatcherService.ExecuteOnUiThread(() =>
                    {
                        Options.Add(new OptionAdapter(DEVICE_KEY, ApplicaStrings.Devices, " ", ExecuteSelectDeviceOption, false));
                    });
                    return;
                }

                if (!string.IsNullOrWhiteSpace(RemoteDeviceName))
                {
                    // This plant's list is always null right after UpdatePlants, so its devices
                    // are fetched before the stored device name can be looked up.
                    result = await UpdateDevices(SelectedPlant);
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, ApplicaStrings.Error, result));
                        DialogService.ShowMessage(new DialogMessageSettings(result, ApplicaStrings.Error, DialogMessageType.Error));
                        return;
                    }
                    // The device matching the stored name, or null if it is no longer listed;
                    // model and metrics are left to DoConnect.
                    SelectedRemoteDevice = Devices[SelectedPlant].FirstOrDefault(d => d.ID == RemoteDeviceName);

                    DispatcherService.ExecuteOnUiThread(() =>
                    {
                        Options.Add(new OptionAdapter(DEVICE_KEY, ApplicaStrings.Devices, SelectedRemoteDevice?.ID ?? " ", ExecuteSelectDeviceOption, false));
                    });
                }
            }
        }

        /// <summary>
        /// Updates the state of undelying button
        /// </summary>
        public void ChangeButtonState()
        {
            // Any exception while setting the button state is swallowed, leaving the previous text
            // and isLogout in place.
            try
            {
                // In changing mode the button offers Logout only when both plant and device are
                // selected and their IDs equal the stored PlantName and RemoteDeviceName; any
                // other selection offers Connect.
                if (isChanging)
                {
                    if (SelectedPlant != null && SelectedRemoteDevice != null && SelectedPlant.ID == PlantName && SelectedRemoteDevice.ID == RemoteDeviceName)
                    {
                        ButtonText = ApplicaStrings.Logout;
                        isLogout = true;
                    }
                    else
                    {
                        ButtonText = ApplicaStrings.Connect;
                        isLogout = false;
                    }

                }
                else
                {
                    // Outside changing mode the button is always Connect and isLogout is not
                    // touched.
                    ButtonText = ApplicaStrings.Connect;
                }
            }
            catch (Exception) { }
        }

        //-----------------------------------------------------------------------------------------------------
        #region Welsalia requests
        private async Task<string> UpdatePlants()
        {
            // Fetches the plant list and rebuilds Devices with a null device list per plant;
            // returns null on success or an error message, and sets IsContentAvailable.
            string contentResponse = null;
            try
            {
                HttpResponseMessage response = await WelsaliaAPI.GetTeraPlants(token, tenant);
                // Any non-OK status is a failure; with verbose diagnostics the message starts with
                // a new line then status code and reason phrase, for example 404:Not Found, then
                // the generic message on its own line.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    if (MobileWorkspace.IsVerboseEnabled)
                        return string.Format("{0}{1}:{2}{3}{4}", Environment.NewLine, (int)response.StatusCode, response.ReasonPhrase, Environment.NewLine, ApplicaStrings.PlantListingFailed);
                    return ApplicaStrings.PlantListingFailed;
                }
                contentResponse = await response.Content.ReadAsStringAsync();
            }
            catch
            {
                // Transport or read exceptions yield the generic message without details.
                return ApplicaStrings.PlantListingFailed;
            }

            // Devices is cleared only after a successful response, so a failed request keeps the
            // previous cache; a later parse failure leaves it empty.
            Devices?.Clear();
            try
            {
                CustomResponse<Plant> objectResponse = JsonConvert.DeserializeObject<CustomResponse<Plant>>(contentResponse);
                // Plants are keyed by object, so duplicates are filtered by ID; only the first
                // plant with each ID is kept.
                foreach (Plant plant in objectResponse.Resources)
                    if (!Devices.Any(tuple => tuple.Key.ID == plant.ID))
                        Devices.Add(plant, null);
            }
            catch
            {
                if (MobileWorkspace.IsVerboseEnabled)
                    return ApplicaStrings.PlantListingFailed + Environment.NewLine + Environment.NewLine + contentResponse;
                return ApplicaStrings.PlantListingFailed;
            }

            // An empty listing counts as an error: IsContentAvailable is cleared and the no-device
            // message is returned.
            if (Devices.Count > 0)
            {
                IsContentAvailable = true;
                return null;
            }

            IsContentAvailable = false;
            return ApplicaStrings.NoDeviceAvailable;
        }

        /// <summary>
        /// Fetches one plant's devices into Devices[plant]; returns null on success or an error
        /// message, and on failure leaves that entry unchanged.
        /// </summary>
        private async Task<string> UpdateDevices(Plant plant)
        {
            string contentResponse = null;
            try
            {
                using (HttpResponseMessage response = await WelsaliaAPI.GetDevices(token, tenant, plant.ID))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        if (MobileWorkspace.IsVerboseEnabled)
                            return string.Format("{0}{1}:{2}{3}{4}", Environment.NewLine, (int)response.StatusCode, response.ReasonPhrase, Environment.NewLine, ApplicaStrings.DeviceListingFailed);
                        return ApplicaStrings.DeviceListingFailed;
                    }
                    contentResponse = await response.Content.ReadAsStringAsync();
                }
            }
            catch
            {
                return ApplicaStrings.DeviceListingFailed;
            }

            try
            {
                CustomResponse<Device> objectResponse = JsonConvert.DeserializeObject<CustomResponse<Device>>(contentResponse);
                // A response without a resource list stores an empty list, marking the plant as
                // fetched with no devices rather than leaving it null.
                Devices[plant] = objectResponse?.Resources?.ToList() ?? new List<Device>();
            }
            catch
            {
                if (MobileWorkspace.IsVerboseEnabled)
                    return ApplicaStrings.DeviceListingFailed + Environment.NewLine + Environment.NewLine + contentResponse;
                return ApplicaStrings.DeviceListingFailed;
            }

            return null;
        }

        /// <summary>
        /// Fetches the device's models and stores the first one flagged IsMain in SelectedModel, or
        /// null when none is; returns null on success or an error message.
        /// </summary>
        private async Task<string> UpdateModels(Plant plant, Device device)
        {
            string contentResponse = null;
            try
            {
                using (HttpResponseMessage response = await WelsaliaAPI.GetModels(token, tenant, plant.ID, device.ID))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        if (MobileWorkspace.IsVerboseEnabled)
                            return string.Format("{0}{1}:{2}{3}{4}", Environment.NewLine, (int)response.StatusCode, response.ReasonPhrase, Environment.NewLine, ApplicaStrings.ModelListingFailed);
                        return ApplicaStrings.ModelListingFailed;
                    }
                    contentResponse = await response.Content.ReadAsStringAsync();
                }
            }
            catch
            {
                return ApplicaStrings.ModelListingFailed;
            }

            try
            {
                CustomResponse<Model> objectResponse = JsonConvert.DeserializeObject<CustomResponse<Model>>(contentResponse);
                SelectedModel = objectResponse.Resources.FirstOrDefault(model => model.IsMain);
            }
            catch
            {
                if (MobileWorkspace.IsVerboseEnabled)
                    return ApplicaStrings.ModelListingFailed + Environment.NewLine + Environment.NewLine + contentResponse;
                return ApplicaStrings.ModelListingFailed;
            }

            return null;
        }

        /// <summary>
        /// Fetches the device's metrics into SelectedMetrics, which DoConnect turns into parameters
        /// and language tables; returns null on success or an error message.
        /// </summary>
        private async Task<string> UpdateMetrics(Plant plant, Device device)
        {
            string contentResponse = null;
            try
            {
                using (HttpResponseMessage response = await WelsaliaAPI.GetMetrics(token, tenant, plant.ID, device.ID))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        if (MobileWorkspace.IsVerboseEnabled)
                            return string.Format("{0}{1}:{2}{3}{4}", Environment.NewLine, (int)response.StatusCode, response.ReasonPhrase, Environment.NewLine, ApplicaStrings.MetricListingFailed);
                        return ApplicaStrings.MetricListingFailed;
                    }
                    contentResponse = await response.Content.ReadAsStringAsync();
                }
            }
            catch
            {
                return ApplicaStrings.MetricListingFailed;
            }

            try
            {
                CustomResponse<Metric> objectResponse = JsonConvert.DeserializeObject<CustomResponse<Metric>>(contentResponse);
                SelectedMetrics = objectResponse.Resources.ToList();
            }
            catch
            {
                if (MobileWorkspace.IsVerboseEnabled)
                    return ApplicaStrings.MetricListingFailed + Environment.NewLine + Environment.NewLine + contentResponse;
                return ApplicaStrings.MetricListingFailed;
            }

            return null;
        }
        #endregion 
        #endregion
    }
}
