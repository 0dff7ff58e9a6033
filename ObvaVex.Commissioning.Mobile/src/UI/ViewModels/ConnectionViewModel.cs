/*
 * Drives the connection screen, where the user reaches a device over NFC, Bluetooth LE, Wi-Fi
 * service discovery or a remote cloud login. PageIndex selects the transport tab: changing it
 * pauses NFC unless NFC is shown and stops BLE and Wi-Fi scans that are no longer visible.
 * Initialize subscribes to NFC-manager and workspace events, Release removes the same handlers,
 * and OnInizialize runs the start-up checks before starting the first NFC authentication. Each
 * transport ends by loading a workspace. The workspace's LoadCompleted event then reaches one
 * handler per transport, and each handler acts only when its own tab is selected, usually by
 * calling ShowNext to move to the home view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Pribero.Compiler.DataModel;
using Pribero.Compiler.Helpers;
using ObvaVex.Commissioning.Mobile.Welsalia;
using ObvaVex.Commissioning.Mobile.CpcoWeb;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.NFC.Events;
using ObvaVex.Commissioning.Mobile.Pgdx;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.PopUps;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.Extensions;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.NFC.Events;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Modbus;
using Plugin.BluetoothLE;
using Tmds.MDns;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Utils;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ConnectionViewModel : BaseMobileNavigableViewModel
    {
        #region Navigation parameters
        /// <summary>
        /// Root of the JSON body returned by PgdxApi.GetParametersMetadata, deserialized in
        /// PGDX_Connection, which reads only the tags of the first group.
        /// </summary>
        public class GetParametersMetadataResponse
        {
            public Group[] groups { get; set; }
        }

        public class Group
        {
            public string name { get; set; }
            public string code { get; set; }
            public Tag[] tags { get; set; }
        }

        /// <summary>
        /// One parameter entry of that response. CreateParameterInfoFromTag maps type to a
        /// DataKind, reads accessMode to decide write access and uses URI to describe unsupported
        /// types; name and comment also feed the EN language data.
        /// </summary>
        public class Tag
        {
            public string name { get; set; }
            public string code { get; set; }
            public string value { get; set; }
            public string type { get; set; }
            public string quality { get; set; }
            public DateTime ts { get; set; }
            public string URI { get; set; }
            public string refreshTime { get; set; }
            public string accessMode { get; set; }
            public string comment { get; set; }
            public bool active { get; set; }
        }
        #endregion
        #region private fields
        /// <summary>
        /// DEFAULT_INDEX (-1) means no tab is selected, and NFC to REMOTE (0 to 3) are tab
        /// positions held in PageIndex. LOGIN_INDEX and DATA_INDEX are compared only against
        /// SubpageIndex, so their overlap with the tab values causes no clash.
        /// </summary>
        private const int DEFAULT_INDEX = -1;
        private const int NFC_INDEX = 0;
        private const int BLE_INDEX = 1;
        private const int WIFI_INDEX = 2;
        private const int REMOTE_INDEX = 3;
        private const int LOGIN_INDEX = 0;
        private const int DATA_INDEX = 1;

        private int subpageIndex;
        private int pageIndex = DEFAULT_INDEX;
        private string title = String.Empty;
        private bool showProgress = false;
        private ICommand cmdNFCPage;
        private ICommand cmdBLEPage;
        private ICommand cmdWIFIPage;
        private ICommand cmdRemotePage;
        /// <summary>
        /// Both services are resolved from the IoC container once, when the view model is
        /// constructed, and are shared by the registry reads and writes throughout the class.
        /// </summary>
        private readonly IRegistryService RegistryService = IoC.Instance.Resolve<IRegistryService>();
        private readonly ObvaVex.Commissioning.Services.ConversionService ConversionService = IoC.Instance.Resolve<ObvaVex.Commissioning.Services.ConversionService>();
        #endregion
        #region Pages

        /// <summary>
        /// Gets the page index.
        /// </summary>
        /// <value>The index of the current page.</value>
        public int PageIndex
        {
            get { return this.pageIndex; }
            set
            {
                // The side effects below run only when the index actually changes, so re-selecting
                // the current tab does not stop scans or re-pause NFC.
                if (this.SetProperty(ref this.pageIndex, value))
                {
                    ShowProgress = false;
                    this.OnPropertyChanged(nameof(IsNoneSelected));
                    this.OnPropertyChanged(nameof(IsNFCSelected));
                    this.OnPropertyChanged(nameof(IsBLESelected));
                    this.OnPropertyChanged(nameof(IsWIFISelected));
                    this.OnPropertyChanged(nameof(IsRemoteSelected));

                    // NFC is paused whenever any other tab, or no tab, is selected, and resumes
                    // when the NFC tab is shown.
                    NFCManager.IsPaused = !IsNFCSelected;

                    // Leaving a tab ends its discovery work: StopBleScan disposes the scan
                    // subscription and StopWifiScan stops mDNS browsing and clears the Wi-Fi user
                    // name.
                    if (!this.IsBLESelected)
                    {
                        StopBleScan();
                    }

                    if (!this.IsWIFISelected)
                    {
                        StopWifiScan();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is no tab selected.
        /// </summary>
        /// <value><c>true</c> if this instance is no tab selected; otherwise, <c>false</c>.</value>
        public bool IsNoneSelected { get { return this.PageIndex == DEFAULT_INDEX; } }

        /// <summary>
        /// Gets a value indicating whether this instance is NFC tab selected.
        /// </summary>
        /// <value><c>true</c> if this instance is NFC tab selected; otherwise, <c>false</c>.</value>
        public bool IsNFCSelected { get { return this.PageIndex == NFC_INDEX; } }

        /// <summary>
        /// Gets a value indicating whether this instance is ble tab selected.
        /// </summary>
        /// <value><c>true</c> if this instance is ble tab selected; otherwise, <c>false</c>.</value>
        public bool IsBLESelected { get { return this.PageIndex == BLE_INDEX; } }

        /// <summary>
        /// Gets a value indicating whether this instance is wifi tab selected.
        /// </summary>
        /// <value><c>true</c> if this instance is wifi tab selected; otherwise, <c>false</c>.</value>
        public bool IsWIFISelected { get { return this.PageIndex == WIFI_INDEX; } }

        /// <summary>
        /// Gets a value indicating whether this instance is remote tab selected.
        /// </summary>
        /// <value><c>true</c> if this instance is remote tab selected; otherwise, <c>false</c>.</value>
        public bool IsRemoteSelected { get { return this.PageIndex == REMOTE_INDEX; } }

        /// <summary>
        /// The setter raises the two remote flags even when the value is unchanged. These flags
        /// also depend on PageIndex, whose setter does not raise them, so the Show*Page methods set
        /// SubpageIndex after PageIndex to refresh them.
        /// </summary>
        public int SubpageIndex
        {
            get { return this.subpageIndex; }
            set
            {
                this.SetProperty(ref this.subpageIndex, value);
                this.OnPropertyChanged(nameof(IsRemoteLoginSelected));
                this.OnPropertyChanged(nameof(IsRemoteNextSelected));
            }
        }

        /// <summary>
        /// True only on the remote tab. DEFAULT_INDEX on the other tabs keeps both remote subpages
        /// hidden anyway.
        /// </summary>
        public bool IsRemoteLoginSelected { get { return IsRemoteSelected && SubpageIndex == LOGIN_INDEX; } }
        public bool IsRemoteNextSelected { get { return IsRemoteSelected && SubpageIndex == DATA_INDEX; } }
        /// <summary>
        /// Holds the plant list shown after a successful remote login. DoLogin initialises it and
        /// uses its IsContentAvailable to choose the subpage.
        /// </summary>
        public RemotePlantsViewModel RemotePlantsViewModel { get; } = new RemotePlantsViewModel();

        /// <summary>
        /// Counts the enabled transports. For example, NFC and BLE enabled with Wi-Fi and remote
        /// disabled gives 2, so the tab selector is shown; a count of 1 makes the constructor open
        /// that single page directly.
        /// </summary>
        public bool MultipleConnectionTypesSupported
        {
            get
            {
                int count = 0;
                if (ApplicationConstants.NfcSupport)
                    count++;
                if (ApplicationConstants.BleSupport)
                    count++;
                if (ApplicationConstants.WifiSupport)
                    count++;
                if (ApplicationConstants.RemoteSupport)
                    count++;
                return count > 1;
            }
        }

        public string Title
        {
            get { return this.title; }
            set { this.SetProperty(ref this.title, value); }
        }

        /// <summary>
        /// Raises ProgressOpacity only on a real change. The BLE scan handler, the Wi-Fi scan and
        /// every tab change drive this flag.
        /// </summary>
        public bool ShowProgress
        {
            get { return this.showProgress; }
            set
            {
                if (this.SetProperty(ref this.showProgress, value))
                {
                    this.OnPropertyChanged(nameof(ProgressOpacity));
                }
            }
        }

        /// <summary>
        /// Maps the progress flag to a fully visible (1) or fully hidden (0) opacity for binding.
        /// </summary>
        public double ProgressOpacity { get { return ShowProgress ? 1 : 0; } }
        #endregion
        #region constructors

        public ConnectionViewModel()
        {
            // Stops any scan the shared BLE adapter may still be running before this view model
            // starts its own scans.
            if (ApplicationConstants.BleSupport)
            {
                CrossBleAdapter.Current.StopScan();
            }

            // With only one transport enabled there is no selector, so the matching page is opened
            // at construction.
            if (!MultipleConnectionTypesSupported)
            {
                ShowSinglePage();
            }
        }
        #endregion
        #region Navigation Commands

        /// <summary>
        /// Gets the command to nfc page.
        /// </summary>
        /// <value>The command to nfc page.</value>
        public ICommand CmdNFCPage
        {
            // Each navigation command is created on first access and the same instance is returned
            // afterwards.
            get { return this.cmdNFCPage ?? (this.cmdNFCPage = new DelegateCommand(ShowNFCConnectionPage)); }
        }

        /// <summary>
        /// Gets the command to ble page.
        /// </summary>
        /// <value>The command to ble page.</value>
        public ICommand CmdBLEPage
        {
            get { return this.cmdBLEPage ?? (this.cmdBLEPage = new DelegateCommand(ShowBLEConnectionPage)); }
        }

        /// <summary>
        /// Gets the command to wifi page.
        /// </summary>
        /// <value>The command to wifi page.</value>
        public ICommand CmdWIFIPage
        {
            get { return this.cmdWIFIPage ?? (this.cmdWIFIPage = new DelegateCommand(ShowWIFIConnectionPage)); }
        }

        /// <summary>
        /// Gets the command to remote page.
        /// </summary>
        /// <value>The command to remote page.</value>
        public ICommand CmdRemotePage
        {
            get { return cmdRemotePage ?? (cmdRemotePage = new DelegateCommand(ShowRemoteConnectionPage)); }
        }
        #endregion
        #region Overrides

        public override void Initialize()
        {
            // The handlers attached here must match the detachments in Release. Otherwise this
            // instance keeps receiving NFC and workspace events after the page is released.
            base.Initialize();

            //Setup NFC
            NFCManager.UseDefaultAction = false;
            NFCManager.NfcAuthRequired += NfcService_NfcAuthRequired;                  //Set NFC event
            // The workspace's own read handler is removed so that the first data read after
            // authentication reaches this view model. NfcService_NfcReadDataCompleted puts it back
            // once a profile has loaded.
            NFCManager.NfcReadDataCompleted -= MobileWorkspace.NfcService_NfcReadDataCompleted;          //Remove the load method
            NFCManager.NfcReadDataCompleted += NfcService_NfcReadDataCompleted;        //Set first read data method
            NFCManager.NfcAuthCompleted += NfcService_NfcAuthCompleted;                //Set NFC event
            // Three LoadCompleted handlers are attached (NFC, BLE, remote/Wi-Fi). Each one returns
            // early unless its own tab is selected, so only one of them acts per load.
            MobileWorkspace.LoadCompleted += MobileWorkspaceNFC_LoadCompleted;

            //Setup BLE
            MobileWorkspace.Disconnected += MobileWorkspaceBLE_Disconnected;
            MobileWorkspace.LoadCompleted += MobileWorkspaceBLE_LoadCompleted;

            if (ApplicationConstants.BleSupport)
            {
                // The subscription is kept so Release can dispose it. Adapter changes are routed
                // to the AdapterStatus property, which restarts or stops scanning.
                this.adapterStatusHandler = CrossBleAdapter.Current.WhenStatusChanged().Subscribe(this.OnAdapterStatusChanged);
            }

            //Setup REMOTE
            MobileWorkspace.LoadCompleted += MobileWorkspaceRemote_LoadCompleted;
        }

        /// <summary>
        /// Start-up sequence. It runs a background upload and cloud-update check, restores the
        /// remote login fields and the stored conversion zone, and then gates the first NFC
        /// authentication on the minimum app version. The gate either authenticates directly or
        /// shows a loading operation that may refresh the minimum version and open the
        /// forced-update dialog.
        /// </summary>
        public void OnInizialize()
        {
            TaskUtils.DoAction(async () =>
            {
                ApplicationUtils.UploadDeviceSystemErrors();
                ApplicationUtils.UploadCrashLogs();

                if (await ApplicationUtils.CheckForCloudUpdates())
                {
                    // The update notification carries a landing-page key, so tapping it can open
                    // the packets manager view.
                    var notParameters = new System.Collections.Generic.Dictionary<string, string>();
                    notParameters.Add("NotificationLandingPageKey", "PacketsManagerViewModel");
                    var notificationService = IoC.Instance.Resolve<INotificationService>();
                    notificationService?.Notify(Resources.ApplicaStrings.UpdateAvailable, 2001, notParameters);
                }
            }, nameof(OnInizialize));

            RemoteInitializeOptions();

            // Restores the unit zone last stored under ContentUoM by finding the available zone
            // with the same Id.
            if (RegistryService.TryGetValue("ContentUoM", out string storedUoM, null))
            {
                int idx = ConversionService.AvailableZones.IndexOf(z => z.Id == storedUoM);
                ConversionService.ConversionZone = ConversionService.AvailableZones[idx];
            }

            var version = base.PlatformService.AssemblyVersion;
            var minVersion = string.Empty;
            RegistryService.TryGetValue("MinAppVersion", out minVersion, "0.0.0.0");
            var regTime = DateTime.MinValue;
            RegistryService.TryGetValue("CheckAppVersion", out regTime, DateTime.MinValue);
            // On first run the stored time is DateTime.MinValue, so the elapsed days are huge and
            // a check is needed. After a check on the same device the flag stays false for 24
            // hours.
            ConnectionViewModel.UpdateCheckNeeded = (DateTime.Now - regTime).TotalDays >= 1;

            // Fast path: no update check is due, or the connectivity check called with 5000 fails,
            // and the app meets the stored minimum. NFC authentication then starts at once and no
            // loading operation is shown. A version below the stored minimum falls through to the
            // loading operation, which shows the forced update.
            if (!ConnectionViewModel.UpdateCheckNeeded || !base.PlatformService.IsConnected(5000))
            {
                if (this.CompareVersion(version, minVersion) >= 0)
                {
                    NFCManager.AuthenticateRequest();
                    return;
                }
            }

            var loadingOp = new LoadingOperation(Resources.ApplicaStrings.PleaseWait, Resources.ApplicaStrings.UpdatingCloudSettings, 100);
            base.LoadingService.ExecuteOperationAsync(loadingOp, async () =>
            {
                //Hide Files
                var file = PathUtils.Combine(CommissioningConstants.ApplicationDataDir, ".nomedia");
                if (!File.Exists(file))
                    System.IO.File.Create(file);

                // The connectivity test is repeated inside the operation because the fast path may
                // have skipped because the app was below the minimum rather than because it was
                // offline.
                if (ConnectionViewModel.UpdateCheckNeeded && base.PlatformService.IsConnected(5000))
                {
                    try
                    {
                        // The feed file name is built from the app name and platform. A 200
                        // response body becomes the new minimum version and is persisted.
                        using (var response = await CloudServices.ContentManagerApi.ExtraDownload(
                            $"feed/{AppInfo.Name}-{DeviceInfo.Platform}.txt",
                            ApplicationSettings.WelsaliaPublicTenant ?? "shared.tenant.example"))
                        {
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                minVersion = await response.Content.ReadAsStringAsync();
                                RegistryService.TrySetValue("MinAppVersion", minVersion);
                            }
                        }
                    }
                    catch (Exception) { }
                    RegistryService.TrySetValue("CheckAppVersion", DateTime.Now);
                    ConnectionViewModel.UpdateCheckNeeded = false;
                }

                // The gate compares against either the freshly downloaded minimum or the stored
                // one. Below it, the modal update dialog opens and NFC authentication is never
                // requested from here.
                if (this.CompareVersion(version, minVersion) < 0)
                {
                    TaskUtils.DoAction(() =>
                    {
                        //Put ViewModel creation in the main thread
                        var forceAppUpdateViewModel = IoC.Instance.Resolve<ForceAppUpdateViewModel>();
                        forceAppUpdateViewModel.IsModal = true;
                        forceAppUpdateViewModel.Appear();
                    }, nameof(OnInizialize));
                }
                else
                {
                    NFCManager.AuthenticateRequest();
                }
            });
        }

        /// <summary>
        /// Mirrors Initialize. It detaches NFC and workspace handlers, ends any BLE scan and
        /// disposes the adapter-status subscription before the base release.
        /// </summary>
        public override void Release()
        {
            NFCManager.NfcAuthRequired -= NfcService_NfcAuthRequired;
            NFCManager.NfcReadDataCompleted -= NfcService_NfcReadDataCompleted;
            NFCManager.NfcAuthCompleted -= NfcService_NfcAuthCompleted;
            MobileWorkspace.LoadCompleted -= MobileWorkspaceNFC_LoadCompleted;

            StopBleScan();
            this.adapterStatusHandler?.Dispose();
            this.adapterStatusHandler = null;
            MobileWorkspace.LoadCompleted -= MobileWorkspaceBLE_LoadCompleted;
            MobileWorkspace.Disconnected -= MobileWorkspaceBLE_Disconnected;
            MobileWorkspace.LoadCompleted -= MobileWorkspaceRemote_LoadCompleted;

            base.Release();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Navigates to whatever home view model the master page factory produces. Nothing happens
        /// if the factory returns null.
        /// </summary>
        public void ShowNext()
        {
            MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
        }

        #endregion

        #region Helpers

        private int CompareVersion(string param1, string param2)
        {
            if (param1 == param2) return 0;

            Version.TryParse(param1, out Version v1);
            Version.TryParse(param2, out Version v2);

            if (v1 == null && v2 == null) return 0;
            if (v1 == null && v2 != null) return -1;
            if (v2 == null && v1 != null) return 1;

            var result = v1.Major.CompareTo(v2.Major);
            if (result != 0) return result;

            result = v1.Minor.CompareTo(v2.Minor);
            if (result != 0) return result;

            result = v1.Build.CompareTo(v2.Build);
            if (result != 0) return result;

            return v1.Revision.CompareTo(v2.Revision);
        }

        /// <summary>
        /// Shows a blocking dialog and treats either Yes or OK as consent. Any other result returns
        /// false.
        /// </summary>
        private bool ShowDialogEnableConnectivity(string messageTitle, DialogMessageType messageType, DialogButton button)
        {
            var result = DialogService.ShowMessage(new DialogMessageSettings(messageTitle, messageType, button));
            if (result == DialogResult.Yes || result == DialogResult.OK)
                return true;
            return false;
        }
        #endregion

        #region PageSelector

        /// <summary>
        /// Opens the first enabled transport in the order NFC, BLE, Wi-Fi, remote. With none
        /// enabled, PageIndex stays at DEFAULT_INDEX.
        /// </summary>
        private void ShowSinglePage()
        {
            if (ApplicationConstants.NfcSupport)
            {
                ShowNFCConnectionPage();
                return;
            }
            if (ApplicationConstants.BleSupport)
            {
                ShowBLEConnectionPage();
                return;
            }
            if (ApplicationConstants.WifiSupport)
            {
                ShowWIFIConnectionPage();
                return;
            }
            if (ApplicationConstants.RemoteSupport)
            {
                ShowRemoteConnectionPage();
                return;
            }
        }

        private void ShowNFCConnectionPage()
        {
            // The page title, tab index and workspace connection type are set together, so the tab
            // flags and later load handlers agree on the transport.
            TaskUtils.DoAction(() =>
            {
                this.PageTitle = Resources.ApplicaStrings.NFCPageTitle;
                this.Title = Resources.ApplicaStrings.WaitingNFCRead.ToUpper();
                this.PageIndex = NFC_INDEX;
                this.SubpageIndex = DEFAULT_INDEX;
                MobileWorkspace.ConnectionType = ConnectionType.nfc;

                // The prompt appears only when the phone has NFC hardware that is switched off.
                // Without NFC hardware the page is shown without asking.
                if (NFCManager.IsNfcFeatureAvailable && !NFCManager.IsNfcEnabled)
                    if (ShowDialogEnableConnectivity(Resources.ApplicaStrings.TurnNfcONPlease, DialogMessageType.Ask, DialogButton.YesNo))
                        IoC.Instance.Resolve<BaseNFCManager>().Enable();
            }, nameof(ShowNFCConnectionPage));
        }

        private void ShowBLEConnectionPage()
        {
            // Selects the BLE tab, asks for the needed permissions and adapter state, and then
            // restarts discovery.
            TaskUtils.DoAction(async () =>
            {
                this.PageTitle = Resources.ApplicaStrings.BLEPageTitle;
                this.Title = Resources.ApplicaStrings.AvailableDevices.ToUpper();
                this.PageIndex = BLE_INDEX;
                this.SubpageIndex = DEFAULT_INDEX;
                MobileWorkspace.ConnectionType = ConnectionType.bluetooth;

                // On Android the location-when-in-use permission is requested on the UI thread
                // before any scan. The result is not checked here.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                    await IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(async () => { return await Permissions.RequestAsync<Permissions.LocationWhenInUse>(); });

                // The enable prompt is skipped both when the adapter is on and when its status is
                // still Unknown.
                if (CrossBleAdapter.Current.Status != AdapterStatus.PoweredOn && CrossBleAdapter.Current.Status != AdapterStatus.Unknown)
                    if (ShowDialogEnableConnectivity(Resources.ApplicaStrings.TurnBluetoothOnPlease, DialogMessageType.Ask, DialogButton.YesNo))
                        IoC.Instance.Resolve<IBluetootService>()?.Enable();

                //Wait a while for bluetooth watcher
                await System.Threading.Tasks.Task.Delay(300);

                // The existing subscription is cleared first because BleScan refuses to start
                // while BleScanHandler is non-null.
                StopBleScan();
                this.ScanDevicesAsync();
            }, nameof(ShowBLEConnectionPage));
        }

        private void ShowWIFIConnectionPage()
        {
            // Unlike the other pages, the Wi-Fi page runs on a thread-pool task. The scan starts
            // 500 ms into a loading operation, so the progress overlay covers its start.
            System.Threading.Tasks.Task.Run(async () =>
            {
                this.PageTitle = Resources.ApplicaStrings.WIFIPageTitle;
                this.Title = Resources.ApplicaStrings.AvailableDevices.ToUpper();
                this.PageIndex = WIFI_INDEX;
                this.SubpageIndex = DEFAULT_INDEX;
                MobileWorkspace.ConnectionType = ConnectionType.wifi;

                var loadOp = new LoadingOperation(Resources.ApplicaStrings.PleaseWait, Resources.ApplicaStrings.Loading);
                await base.LoadingService.ExecuteOperationAsync(loadOp, async () =>
                {
                    await System.Threading.Tasks.Task.Delay(500);
                    this.StartWifiScan();
                });
            });
        }

        private void ShowRemoteConnectionPage()
        {
            TaskUtils.DoAction(() =>
            {
                // Re-selecting the remote tab is ignored, so a logged-in user is not sent back to
                // the login subpage.
                if (!IsRemoteSelected)
                {
                    this.PageTitle = Resources.ApplicaStrings.Remote;
                    this.Title = Resources.ApplicaStrings.CloudLogin.ToUpper();
                    // Clearing the token means a fresh DoLogin is required before the plant
                    // subpage can be reached again.
                    this.token = null;
                    this.PageIndex = REMOTE_INDEX;
                    this.SubpageIndex = LOGIN_INDEX;
                    MobileWorkspace.ConnectionType = ConnectionType.remote;
                }
            }, nameof(ShowRemoteConnectionPage));
        }
        #endregion

        #region NFC

        /// <summary>
        /// Bridges the NFC header event to an awaitable result. The awaiter subscribes before the
        /// header request is sent, so the event cannot be missed. Its callback loads the workspace
        /// from the header, and the method returns whether that load succeeded.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> OnAuthCompleted()
        {
            bool loadResult = false;
            var dialogService = IoC.Instance.Resolve<IDialogService>();
            var handler = new Utils.EventHandlerAwaiter<NFCHeaderEventArg>(
                eventHandler => NFCManager.NfcReadHeaderCompleted += eventHandler,
                eventHandler => NFCManager.NfcReadHeaderCompleted -= eventHandler,
                async eventHandler =>
                {
                    loadResult = await base.MobileWorkspace.LoadWorkspaceNFC(eventHandler.NfcHeader);
                });

            await NFCManager.ReadHeaderAndCacheDataRequest();
            await handler.WaitAsync();
            return loadResult;
        }

        /// <summary>
        /// Shows the blocked-device message (passing 2000) and opens the password view model so the
        /// user can unlock the tag.
        /// </summary>
        private void NfcService_NfcAuthRequired(object sender, EventArgs e)
        {
            base.DialogService.ShowMessageAsync(new DialogMessageSettings(Resources.ApplicaStrings.NFCDeviceBlocked, null, DialogMessageType.OK, DialogButton.OK), 2000);
            new NFCPasswordCheckViewModel().Appear();
        }

        /// <summary>
        /// Authentication outcome. A tag that is authenticated or not password protected proceeds
        /// to the workspace load; a protected and unauthenticated one is handled like an
        /// auth-required event.
        /// </summary>
        private async void NfcService_NfcAuthCompleted(object sender, AuthenticationEventArg e)
        {
            if (e.IsAuthenticated || (!e.IsPasswordProtected))
            {
                // The handler detaches itself while the header is read and loaded, so further auth
                // events during that await do not start a second load.
                NFCManager.NfcAuthCompleted -= NfcService_NfcAuthCompleted;
                if (await OnAuthCompleted())
                {
                    // After a successful header load, the cached data request leads to
                    // NfcReadDataCompleted, which finishes the profile load.
                    NFCManager.ReadCachedDataRequest();
                }
                else
                {
                    // On a failed load, the handler re-attaches and the whole authentication cycle
                    // starts again.
                    NFCManager.NfcAuthCompleted += NfcService_NfcAuthCompleted;
                    NFCManager.AuthenticateRequest();
                }
            }
            else
            {
                NfcService_NfcAuthRequired(sender, e);
            }
        }

        /// <summary>
        /// One-shot handler for the first data read after authentication. Null data or a SetProfile
        /// error closes the workspace and re-arms both handlers for a new authentication. Success
        /// passes later reads to the workspace, loads the wizard, raises LoadCompleted and
        /// navigates on.
        /// </summary>
        private void NfcService_NfcReadDataCompleted(object sender, byte[] e)
        {
            NFCManager.NfcReadDataCompleted -= NfcService_NfcReadDataCompleted;
            TaskUtils.DoAction(async () =>
            {
                if (e != null)
                {
                    var error = this.MobileWorkspace.SetProfile();
                    if (string.IsNullOrWhiteSpace(error))
                    {
                        // The removal before the add keeps the workspace handler from being
                        // subscribed twice if this path runs more than once.
                        NFCManager.NfcReadDataCompleted -= MobileWorkspace.NfcService_NfcReadDataCompleted;
                        NFCManager.NfcReadDataCompleted += MobileWorkspace.NfcService_NfcReadDataCompleted;
                        //Load Profile
                        (MobileWorkspace.ErrorWizard, MobileWorkspace.Wizard) = WizardHelper.LoadAndValidate(base.MobileWorkspace.Paths.WizardPath);
                        MobileWorkspace.OnLoadCompleted();
                        ShowNext();
                        return;
                    }
                }
                await MobileWorkspace.Close(false);
                NFCManager.NfcAuthCompleted += NfcService_NfcAuthCompleted;
                NFCManager.NfcReadDataCompleted += NfcService_NfcReadDataCompleted;
                NFCManager.AuthenticateRequest();
            }, nameof(NfcService_NfcReadDataCompleted));
        }

        /// <summary>
        /// Acts only when NFC is the selected tab. It turns UseDefaultAction back on (Initialize
        /// set it false) and shows the active profile name as the menu subtitle.
        /// </summary>
        private void MobileWorkspaceNFC_LoadCompleted(object sender, EventArgs e)
        {
            if ((!IsNFCSelected))
                return;

            NFCManager.UseDefaultAction = true;

            MobileWorkspace.MenuTitle = string.Empty;
            MobileWorkspace.MenuSubTitle = MobileWorkspace.ActiveProfile.Name;
        }
        #endregion

        #region BLE
        /// <summary>
        /// Device type carried in bytes 2 and 3 of the advertised manufacturer data.
        /// ConnectToDeviceAsync uses it to pick the channel key, the Modbus node and the connection
        /// branch.
        /// </summary>
        public enum PriberoBleDeviceType
        {
            NONE = 0,
            PJ = 1,
            ACU = 2,
            PGDX = 3,
            GTWBT = 4,
        }

        /// <summary>
        /// Copies the manufacturer data array and decodes two 16-bit fields with BitConverter in
        /// the platform byte order. Data that is null or shorter than four bytes yields a null key
        /// and type NONE. Otherwise bytes 2 and 3 are cast straight to the enum, so a number with
        /// no named member stays as that number rather than NONE.
        /// </summary>
        private class ManufacturerSpecificData
        {
            public byte[] Data { get; }
            public ushort? ManufacturerKey => this.Data != null && this.Data.Length >= 4 ? (ushort?)BitConverter.ToUInt16(this.Data, 0) : null;
            public PriberoBleDeviceType Type => this.Data != null && this.Data.Length >= 4 ? (PriberoBleDeviceType?)BitConverter.ToUInt16(this.Data, 2) ?? PriberoBleDeviceType.NONE : PriberoBleDeviceType.NONE;

            public ManufacturerSpecificData(byte[] data)
            {
                this.Data = data?.ToArray();
            }
        }

        /// <summary>
        /// Wraps a scan result with a visibility flag. Updates are throttled to one per second, and
        /// a one-second timer hides the device after it has gone unseen for a while. The wrapped
        /// result's properties are re-raised whenever a newer result is stored.
        /// </summary>
        public class CustomBleScanResult : NotificableEntity, IScanResult
        {
            private const int period = 1000;         //ms: come in advertise 
            /// <summary>
            /// 12 periods of 1000 ms, so a device disappears after more than 12000 ms without an
            /// accepted update.
            /// </summary>
            private const double maxMillisecondsBeforeMissing = 12 * period;
            private bool showDevice = false;
            private IScanResult data;

            public bool ShowDevice
            {
                get { return this.showDevice; }
                set { this.SetProperty(ref this.showDevice, value); }
            }

            /// <summary>
            /// Without a stored result, the RSSI reports -128.
            /// </summary>
            public int Rssi { get { return this.Data?.Rssi ?? -128; } }
            public IDevice Device { get { return this.Data?.Device; } }
            public IAdvertisementData AdvertisementData { get { return this.Data?.AdvertisementData; } }
            private IScanResult Data
            {
                get { return this.data; }
                set
                {
                    if (SetProperty(ref this.data, value))
                    {
                        OnPropertyChanged(nameof(Rssi));
                        OnPropertyChanged(nameof(Device));
                        OnPropertyChanged(nameof(AdvertisementData));
                    }
                }
            }
            private DateTime LastUpdate { get; set; }
            private Timer Timer { get; } = new Timer(period);

            public CustomBleScanResult(IScanResult data)
            {
                this.Update(data);
            }

            /// <summary>
            /// Runs on each timer tick. If the last accepted update is more than 12000 ms older
            /// than the tick's signal time, the device is hidden; it is not removed from the list.
            /// </summary>
            private void Timer_Elapsed(object sender, ElapsedEventArgs e)
            {
                if ((e.SignalTime - this.LastUpdate).TotalMilliseconds > maxMillisecondsBeforeMissing)
                {
                    ShowDevice = false;
                }
            }

            /// <summary>
            /// The timer starts on the first call, and again after Stop, because Stop leaves it
            /// disabled. Calls within 1000 ms of the last accepted one are dropped. The default
            /// LastUpdate makes the first call always pass, and an accepted call shows the device
            /// and stores the result.
            /// </summary>
            public void Update(IScanResult data)
            {
                if (!this.Timer.Enabled)
                {
                    this.Timer.Elapsed += Timer_Elapsed;
                    this.Timer.Start();
                }
                if ((DateTime.Now - this.LastUpdate).TotalMilliseconds < period)
                    return;
                ShowDevice = true;
                this.Data = data;
                this.LastUpdate = System.DateTime.Now;
            }

            /// <summary>
            /// Detaches the tick handler before stopping, so a later Update re-attaches exactly one
            /// handler.
            /// </summary>
            public void Stop()
            {
                this.Timer.Elapsed -= Timer_Elapsed;
                this.Timer.Stop();
                ShowDevice = false;
            }

            protected override void OnDispose()
            {
                this.Stop();
                this.Timer.Dispose();
                base.OnDispose();
            }
        }
        /// <summary>
        /// Value compared against the first two bytes of each advertisement's manufacturer data in
        /// BleScan.
        /// </summary>
        private readonly ushort PRIBERO_MANUFACTURER_KEY = 1458;
        private System.IDisposable adapterStatusHandler;
        private System.IDisposable bleScanHandler;
        private ICommand cmdSelectBLEDevice;
        private System.DateTime? lastBleScanDate;
        private AdapterStatus adapterStatus;
        private ObvaVex.Communication.ICommChannel channel;
        private ObservableCollection<CustomBleScanResult> devicesBle;
        private DelegateCommand scanBleCommand;

        public ICommand CmdSelectBLEDevice
        {
            get { return this.cmdSelectBLEDevice ?? (this.cmdSelectBLEDevice = new DelegateCommand<IScanResult>(ConnectToDeviceAsync)); }
        }

        /// <summary>
        /// The previous subscription is disposed before the new value is stored, which ends the
        /// running scan. Clearing it also stops every device's timer, and ShowProgress follows
        /// whether a scan subscription exists.
        /// </summary>
        private IDisposable BleScanHandler
        {
            get { return this.bleScanHandler; }
            set
            {
                this.bleScanHandler?.Dispose();
                if (SetProperty(ref this.bleScanHandler, value))
                {
                    if (value == null)
                    {
                        DevicesBle.ForEach(device => device.Stop());
                    }
                    ShowProgress = BleScanHandler != null;
                }
            }
        }
        public bool ShowBleList { get { return DevicesBle.Count > 0; } }
        /// <summary>
        /// The no-device message shows only on the BLE tab, with an empty list and a scan started
        /// at least 500 ms ago. For example, with no device found, the delayed refresh 3000 ms
        /// after ScanDevicesAsync finds 3000 &gt;= 500 and shows the message. StopBleScan clears
        /// the date, which hides it.
        /// </summary>
        public bool ShowBleIssueMessage
        {
            get
            {
                if (this.IsBLESelected && !this.ShowBleList)
                {
                    if (this.LastBleScanDate.HasValue)
                        return (DateTime.Now - this.LastBleScanDate.Value).TotalMilliseconds >= 500;
                }
                return false;
            }
        }
        public string BleIssueMessage { get { return Resources.ApplicaStrings.NoSupportedDeviceFound + Environment.NewLine + Resources.ApplicaStrings.EnsureBLE; } }
        public DateTime? LastBleScanDate
        {
            get { return this.lastBleScanDate; }
            set
            {
                SetProperty(ref this.lastBleScanDate, value);
                OnPropertyChanged(nameof(ShowBleIssueMessage));
            }
        }

        /// <summary>
        /// Gets or sets the adapter status.
        /// </summary>
        /// <value>The adapter status.</value>
        public AdapterStatus AdapterStatus
        {
            get { return this.adapterStatus; }
            set
            {
                if (SetProperty(ref this.adapterStatus, value) && IsBLESelected)
                {
                    if (value == AdapterStatus.PoweredOn)
                    {
                        ScanDevicesAsync();
                    }
                    else
                    {
                        StopBleScan();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the BLE channel.
        /// </summary>
        /// <value>The BLE channel.</value>
        private CommChannelBluetoothLE BleChannel
        {
            // BleChannel and TcpChannel share the single channel field. Asking for one while the
            // field holds the other type replaces it with a new instance, while repeated access to
            // the same type reuses the same channel.
            get { return (this.channel as CommChannelBluetoothLE) ?? (this.channel = new CommChannelBluetoothLE()) as CommChannelBluetoothLE; }
        }

        private CommChannelTcp TcpChannel
        {
            get { return (this.channel as CommChannelTcp) ?? (this.channel = new CommChannelTcp()) as CommChannelTcp; }
        }

        /// <summary>
        /// Gets the devices ble.
        /// </summary>
        /// <value>The devices ble.</value>
        public ObservableCollection<CustomBleScanResult> DevicesBle
        {
            // Created on first access and kept for the life of the view model. BleScan clears it
            // at the start of each scan.
            get { return this.devicesBle ?? (this.devicesBle = new ObservableCollection<CustomBleScanResult>()); }
        }

        private bool IsConnecting { get; set; }

        /// <summary>
        /// Gets the scan ble devices.
        /// </summary>
        /// <value>The scan ble devices.</value>
        public ICommand ScanBleDevices
        {
            get { return this.scanBleCommand ?? (this.scanBleCommand = new DelegateCommand(ScanDevicesAsync)); }
        }

        private void OnAdapterStatusChanged(AdapterStatus adapterStatus)
        {
            this.AdapterStatus = adapterStatus;
        }

        /// <summary>
        /// Clearing LastBleScanDate hides the issue message, and clearing BleScanHandler disposes
        /// the scan and stops all device timers.
        /// </summary>
        private void StopBleScan()
        {
            this.LastBleScanDate = null;
            this.BleScanHandler = null;
            TaskUtils.Delay(300);
        }

        /// <summary>
        /// Starts one scan subscription only when the BLE tab is selected and none is active. It
        /// clears the previous results, scans in low-power mode while the adapter is powered on,
        /// and keeps only advertisements whose manufacturer key matches and whose local name is
        /// non-empty. The finally block refreshes the list flags on every exit, including the early
        /// return.
        /// </summary>
        private void BleScan()
        {
            try
            {
                if (!IsBLESelected || this.BleScanHandler != null)
                {
                    return;
                }

                if (DevicesBle.Count > 0)
                    DevicesBle.Clear();

                if (ApplicationConstants.BleSupport && CrossBleAdapter.Current.Status == AdapterStatus.PoweredOn)
                {
                    // Each result runs the callback below. Any exception there, such as
                    // manufacturer data shorter than two bytes making ToUInt16 throw, is swallowed
                    // for that result only.
                    this.BleScanHandler = CrossBleAdapter.Current.Scan(new ScanConfig { ScanType = BleScanType.LowPowered }).Subscribe(result =>
                    {
                        try
                        {
                            if (result.AdvertisementData.ManufacturerData != null &&
                                BitConverter.ToUInt16(result.AdvertisementData.ManufacturerData, 0) == PRIBERO_MANUFACTURER_KEY)
                            {
                                if (!string.IsNullOrEmpty(result.AdvertisementData.LocalName))
                                {
                                    // Devices are matched by Uuid. A new one is added on the UI
                                    // thread; a known one goes through the throttled Update.
                                    var item = DevicesBle.FirstOrDefault(dev => dev.Device.Uuid.Equals(result.Device.Uuid));
                                    if (item == null)
                                        base.DispatcherService.ExecuteOnUiThread(() =>
                                        {
                                            DevicesBle.Add(new CustomBleScanResult(result));
                                        });
                                    else
                                        item.Update(result);
                                    OnPropertyChanged(nameof(ShowBleList));
                                    OnPropertyChanged(nameof(ShowBleIssueMessage));
                                }
                            }
                        }
                        catch { }
                    });
                }
            }
            catch
            {
                return;
            }
            finally
            {
                OnPropertyChanged(nameof(ShowBleList));
                OnPropertyChanged(nameof(ShowBleIssueMessage));
            }
        }

        /// <summary>
        /// Refuses to run without BLE support or while the adapter already reports a scan.
        /// Otherwise it stamps the scan start time and runs BleScan, which does nothing unless the
        /// BLE tab is selected.
        /// </summary>
        private void ScanDevicesAsync()
        {
            if (!ApplicationConstants.BleSupport || CrossBleAdapter.Current.IsScanning)
            {
                return;
            }

            this.LastBleScanDate = System.DateTime.Now;

            TaskUtils.DoAction(BleScan, nameof(ScanDevicesAsync));
            //Ensure show the no BLE found message if needed
            TaskUtils.DoActionDelayed(3000, () => OnPropertyChanged(nameof(ShowBleIssueMessage)), nameof(ScanDevicesAsync));
        }

        /// <summary>
        /// Connects to the chosen advertisement. The IsConnecting flag drops taps made while a
        /// connection is in progress. A channel that is already connected is offered for
        /// disconnection instead, followed by a rescan. Otherwise the channel is configured,
        /// connected through the legacy manager, given a Modbus node and routed to the standard or
        /// legacy branch.
        /// </summary>
        private async void ConnectToDeviceAsync(IScanResult bleDevice)
        {
            if (this.IsConnecting)
                return;
            this.IsConnecting = true;
            try
            {
                StopBleScan();

                if (BleChannel.Connected)
                {
                    await TaskUtils.DoAction(() =>
                    {
                        if (base.DialogService.ShowMessage(new DialogMessageSettings(Resources.ApplicaStrings.DisconnectRequest, Resources.ApplicaStrings.Warning, DialogMessageType.Ask, DialogButton.YesNo)) == DialogResult.Yes)
                            this.BleChannel.Disconnect();
                    }, nameof(ConnectToDeviceAsync));
                    this.ScanDevicesAsync();
                    return;
                }

                // On iOS the first service-discovery timeout is set to -1 before connecting.
                this.BleChannel.BLEConfig.DeviceGuid = bleDevice.Device.Uuid;
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                    this.BleChannel.BLEConfig.FirstDiscoverServicesTimeout = -1;

                var manufacturerSpecificData = new ManufacturerSpecificData(bleDevice?.AdvertisementData?.ManufacturerData);
                // GTWBT devices use the GTW_BT_KEY channel key; every other type, including NONE,
                // uses DEFAULT_KEY.
                if (manufacturerSpecificData.Type == PriberoBleDeviceType.GTWBT)
                {
                    this.BleChannel.Key = CommChannelBluetoothLE.GTW_BT_KEY;
                }
                else
                {
                    this.BleChannel.Key = CommChannelBluetoothLE.DEFAULT_KEY;
                }
                // BleAuth supplies the password when the channel's authentication calls back.
                this.BleChannel.AuthFunc = BleAuth;
                var loadingOp = new LoadingOperation(Resources.ApplicaStrings.PleaseWait, Resources.ApplicaStrings.Connecting);
                await base.LoadingService.ExecuteOperationAsync(loadingOp, () =>
                {
                    var err = MobileWorkspace.LegacyManager.Connect(this.BleChannel);
                    // A failed connect disconnects and rescans. Verbose mode shows the error
                    // description; otherwise a retry message appears, except for CON_AUTH_FAILED,
                    // which gets no extra dialog here.
                    if (err != Err.OK)
                    {
                        MobileWorkspace.LegacyManager.Disconnect();
                        if (MobileWorkspace.IsVerboseEnabled)
                        {
                            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{Environment.NewLine}{CommErr.GetErrDescr(err)}");
                            IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings($"{Environment.NewLine}{CommErr.GetErrDescr(err)}", CommissioningStrings.DiagnosisInfo, DialogMessageType.OK)).GetAwaiter().GetResult();
                        }
                        else if (err != Err.CON_AUTH_FAILED)
                        {
                            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {Resources.ApplicaStrings.UnableToConnect}:{Resources.ApplicaStrings.PleaseRetry}");
                            DialogService.ShowMessage(new DialogMessageSettings($"{Resources.ApplicaStrings.UnableToConnect}{Environment.NewLine}{Resources.ApplicaStrings.PleaseRetry}", Resources.ApplicaStrings.Retry, DialogMessageType.OK));
                        }
                        this.ScanDevicesAsync();
                        return;
                    }
                    var name = bleDevice.AdvertisementData.LocalName;
                    // PJ and ACU devices use node 1 with no prompt. Any other type, for example
                    // PGDX, prompts for a node stored per device name, defaulting to the last
                    // stored value or 1.
                    byte? serialModbusNode = manufacturerSpecificData.Type == PriberoBleDeviceType.PJ || manufacturerSpecificData.Type == PriberoBleDeviceType.ACU ? (byte?)1 : null;
                    if (!serialModbusNode.HasValue)
                    {
                        //Request Modbus Node
                        this.RegistryService.TryGetValue(RegistryKeys.GetProductKey("ModbusNode", name ?? string.Empty), out string oldNode, 1.ToString());
                        var nodeInput = base.DialogService.RequestInput(new DialogInputSettings(
                                            validationErrorMessage: "(1-247)",
                                            enterInputMessage: Resources.ApplicaStrings.DigitModbusNode,
                                            dialogInputType: DialogInputType.Positive,
                                            validationRegex: null,
                                            validationFunc: s =>
                                            {
                                                if (!byte.TryParse(s, out var result) || result < 1 || result > 247)
                                                {
                                                    return string.Format(Resources.ApplicaStrings.ValueMustBeBetween, 1, 247);
                                                }
                                                else
                                                {
                                                    return null;
                                                }
                                            })
                        { DefaultValue = oldNode });
                        // A cancelled, blank or non-byte entry disconnects and rescans. A valid
                        // node is saved for this device name and used for the slave-ID request.
                        if (string.IsNullOrWhiteSpace(nodeInput) || !byte.TryParse(nodeInput, out byte node))
                        {
                            MobileWorkspace.LegacyManager.Disconnect();
                            if (MobileWorkspace.IsVerboseEnabled)
                            {
                                var info = Environment.NewLine + "Blank or incorrect modbus node";
                                DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{info}");
                                IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(info, CommissioningStrings.DiagnosisInfo, DialogMessageType.OK)).GetAwaiter().GetResult();
                            }
                            this.ScanDevicesAsync();
                            return;
                        }
                        RegistryService.TrySetValue(RegistryKeys.GetProductKey("ModbusNode", name ?? string.Empty), nodeInput);
                        serialModbusNode = node;
                    }
                    Modbus.ModbusReportSlaveResponse response = MobileWorkspace.GetReportSlaveID(this.BleChannel, serialModbusNode.Value);

                    // A missing slave-ID response, or a connected device type of ACU, BCU or HEOS
                    // read after that request, selects the standard target path. All other cases
                    // go to the legacy workspace path.
                    if (response == null || MobileWorkspace.ConnectedDeviceType == Services.DeviceType.ACU || MobileWorkspace.ConnectedDeviceType == Services.DeviceType.BCU || MobileWorkspace.ConnectedDeviceType == Services.DeviceType.HEOS)
                    {
                        //Standard branch
                        this.MobileWorkspace.LegacyTarget = false;
                        ManageStandardBranch(this.BleChannel, this.BleChannel.BLEConfig.DeviceGuid, bleDevice.Device, bleDevice.AdvertisementData?.LocalName, response?.SlaveAddress ?? (byte)1);
                    }
                    else
                    {
                        //legacy branch
                        this.MobileWorkspace.LegacyTarget = true;
                        // In the legacy path a PJ advertisement forces the connected type to PJ.
                        // PJ also turns on both the delay and the custom Modbus options, while a
                        // PCO type selects the default profile.
                        if (manufacturerSpecificData.Type == PriberoBleDeviceType.PJ)
                            MobileWorkspace.ConnectedDeviceType = Services.DeviceType.PJ;
                        ManageLegacyBranch(this.BleChannel, MobileWorkspace.ConnectedDeviceType == Services.DeviceType.PCO, manufacturerSpecificData.Type == PriberoBleDeviceType.PJ, manufacturerSpecificData.Type == PriberoBleDeviceType.PJ, bleDevice.AdvertisementData?.LocalName ?? string.Empty, response);
                    }
                });
            }
            finally
            {
                // The flag is released after the loading operation's await completes, whatever
                // path the connection took.
                IsConnecting = false;
            }
        }

        /// <summary>
        /// Supplies the BLE channel password in three stages. It tries the password stored for this
        /// device GUID, then the global stored password with its built-in default, and finally
        /// prompts until a password validates or the user cancels (null). Any password that
        /// validates at the second or third stage is saved under the per-device key.
        /// </summary>
        private bool BleAuth(Guid deviceGuid, Func<string, bool> validate)
        {
            if (validate == null)
                return false;
            this.RegistryService.TryGetValue<string>(RegistryKeys.GetProductKey("BLEChannelPassword", deviceGuid), out string pwd, string.Empty);
            if (!string.IsNullOrWhiteSpace(pwd) && validate.Invoke(pwd))
                return true;
            this.RegistryService.TryGetValue("BLEChannelPassword", out pwd, "12345678");
            if (!string.IsNullOrWhiteSpace(pwd) && validate.Invoke(pwd))
            {
                this.RegistryService.TrySetValue(RegistryKeys.GetProductKey("BLEChannelPassword", deviceGuid), pwd);
                return true;
            }
            do
            {
                // An empty entry is not null, so it is still validated. Only cancelling the dialog
                // ends the loop with false.
                pwd = base.DialogService.RequestInput(new DialogInputSettings(Resources.ApplicaStrings.InsertBluetoothPasswordRequest, Resources.ApplicaStrings.Bluetooth));
                if (pwd != null)
                {
                    if (validate.Invoke(pwd))
                    {
                        this.RegistryService.TrySetValue(RegistryKeys.GetProductKey("BLEChannelPassword", deviceGuid), pwd);
                        return true;
                    }
                    base.DialogService.ShowMessage(new DialogMessageSettings(Resources.ApplicaStrings.WrongPassword, DialogMessageType.OK));
                }
            } while (pwd != null);
            return false;
        }

        /// <summary>
        /// Legacy path: the workspace loads itself from Modbus over the given channel with the
        /// caller's options, and the advertised name is kept for display.
        /// </summary>
        private void ManageLegacyBranch(ICommChannel channel, bool useDefaultProfile, bool useDelay, bool useCustomModbus, string deviceName, ModbusReportSlaveResponse slaveIDResponse)
        {
            MobileWorkspace.LoadWorkspaceModbus(channel, useDefaultProfile, useDelay, useCustomModbus, slaveIDResponse);
            MobileWorkspace.BleDeviceName = deviceName;
        }

        /// <summary>
        /// Standard path: gets or creates a runtime target keyed by the BLE device GUID text and
        /// sets its BLE transport, device and Modbus node. If connecting fails, it disconnects the
        /// target and rescans; on success it stores the device name.
        /// </summary>
        private void ManageStandardBranch(ICommChannel channel, Guid deviceGuid, IDevice bleDevice, string deviceName, byte serialModbusNode)
        {
            var target = MobileWorkspace.TargetsManager.GetOrAddTarget(deviceGuid.ToString(), true) as RuntimeTarget;
            target.CommunicationType = ObvaVex.Communication.CommMasterTypes.CommTypes.cmtBLE;
            target.BluetoothDeviceGuid = deviceGuid;
            target.BluetoothDevice = bleDevice;
            target.SerialModbusNode = serialModbusNode;
            if (!target.Connect(channel, string.Empty))
            {
                target.Disconnect();
                this.ScanDevicesAsync();
                return;
            }
            MobileWorkspace.BleDeviceName = deviceName;
        }

        /// <summary>
        /// Acts only for the BLE tab. It shows the profile name, navigates on, and in the
        /// background uploads device system errors when the device is already flagged registered or
        /// no cloud token is available.
        /// </summary>
        private void MobileWorkspaceBLE_LoadCompleted(object sender, EventArgs e)
        {
            if ((!IsBLESelected))
                return;

            MobileWorkspace.MenuSubTitle = MobileWorkspace.ActiveProfile.Name;

            Task.Run(async () =>
            {
                this.ShowNext();

                var token = await this.MobileWorkspace.GetToken();
                var registered = false;
                this.RegistryService.TryGetValue(RegistryKeys.GetProductKey("AskRegisterDevice", MobileWorkspace.DeviceInfo.SerialNumber), out registered, false);
                if (registered || string.IsNullOrWhiteSpace(token))
                {
                    await Task.Run<bool>(Utils.ApplicationUtils.UploadDeviceSystemErrors);
                }
            });
        }

        /// <summary>
        /// Restarts discovery after any workspace disconnect; BleScan still returns without
        /// scanning unless the BLE tab is selected.
        /// </summary>
        private void MobileWorkspaceBLE_Disconnected(object sender, EventArgs e)
        {
            this.ScanDevicesAsync();
        }
        #endregion

        #region WIFI
        private ICommand cmdSelectWIFIDevice;
        private string wifiUserName;

        public ICommand CmdSelectWIFIDevice
        {
            get { return cmdSelectWIFIDevice ?? (cmdSelectWIFIDevice = new DelegateCommand<ServiceAnnouncement>(ServiceConnect)); }
        }
        /// <summary>
        /// Reads as empty instead of null. PGDX_Connection sets it after a successful login,
        /// StopWifiScan clears it, and the remote load handler shows it as the Wi-Fi subtitle.
        /// </summary>
        public string WifiUserName
        {
            get { return this.wifiUserName ?? string.Empty; }
            set { SetProperty(ref this.wifiUserName, value); }
        }

        private ObservableCollection<ServiceAnnouncement> networks = new ObservableCollection<ServiceAnnouncement>();
        private IWifiService wifiService;
        private ServiceBrowser serviceBrowser;
        private DateTime? lastNetworkScanDate;

        public ObservableCollection<ServiceAnnouncement> Networks
        {
            get { return networks; }
            set { SetProperty(ref this.networks, value); }
        }
        public IWifiService WifiService
        {
            get { return wifiService ?? (wifiService = IoC.Instance.Resolve<IWifiService>()); }
        }
        /// <summary>
        /// Created once on first access, with the add and remove handlers attached at creation, so
        /// they are never attached twice.
        /// </summary>
        public ServiceBrowser ServiceBrowser
        {
            get
            {
                if (this.serviceBrowser == null)
                {
                    this.serviceBrowser = new ServiceBrowser();
                    this.serviceBrowser.ServiceAdded += OnServiceAdded;
                    this.serviceBrowser.ServiceRemoved += OnServiceRemoved;
                }
                return this.serviceBrowser;
            }
        }

        public bool ShowNetworksList { get { return Networks.Count > 0; } }
        /// <summary>
        /// Same rule as the BLE message: Wi-Fi tab, empty list and a scan stamped at least 500 ms
        /// ago.
        /// </summary>
        public bool ShowNetworkIssueMessage
        {
            get
            {
                if (this.IsWIFISelected && !this.ShowNetworksList)
                {
                    if (this.LastNetworkScanDate.HasValue)
                        return (DateTime.Now - this.LastNetworkScanDate.Value).TotalMilliseconds >= 500;
                }
                return false;
            }
        }
        public string NetworkIssueMessage { get { return Resources.ApplicaStrings.NoSupportedDeviceFound + Environment.NewLine + Resources.ApplicaStrings.EnsureWIFI; } }
        public DateTime? LastNetworkScanDate
        {
            get { return this.lastNetworkScanDate; }
            set
            {
                SetProperty(ref this.lastNetworkScanDate, value);
                OnPropertyChanged(nameof(ShowNetworkIssueMessage));
            }
        }

        /// <summary>
        /// Browses mDNS for "_workstation._tcp" announcements when Wi-Fi is connected and no browse
        /// is already running. Progress is shown, and the issue flag is raised again after 3000 ms.
        /// </summary>
        private void StartWifiScan()
        {
            if (!IoC.Instance.Resolve<IWifiService>().IsWifiConnected())
            {
                // Without a Wi-Fi connection the stamp is set 600 ms in the past, so now minus
                // stamp is 600 >= 500 and the no-device message shows at once.
                this.LastNetworkScanDate = System.DateTime.Now.AddMilliseconds(-600);
                return;
            }

            if (!ServiceBrowser.IsBrowsing)
            {
                this.LastNetworkScanDate = System.DateTime.Now;
                const string service = "_workstation._tcp";
                ServiceBrowser.StartBrowse(service, true);

                ShowProgress = true;
                //Ensure show the no network found message if needed
                TaskUtils.DoActionDelayed(3000, () => OnPropertyChanged(nameof(ShowNetworkIssueMessage)), nameof(StartWifiScan));
            }
        }

        /// <summary>
        /// Browsing is stopped only if active, but progress is always hidden and the Wi-Fi user
        /// name always cleared. The discovered Networks list is left as is.
        /// </summary>
        private void StopWifiScan()
        {
            if (ServiceBrowser.IsBrowsing)
            {
                this.LastNetworkScanDate = null;
                ServiceBrowser.StopBrowse();
            }
            ShowProgress = false;
            this.WifiUserName = null;
        }

        /// <summary>
        /// Connects to a discovered service by reading its TXT records. InterfaceType 10 and 11
        /// need OEM, machine-code and project identifiers and hand off to the PGDX or CPCO web API
        /// loaders; InterfaceType 12 connects Modbus over TCP. The work runs inside a loading
        /// operation.
        /// </summary>
        public void ServiceConnect(ServiceAnnouncement service)
        {
            if (service == null)
            {
                return;
            }

            var loadingOp = new LoadingOperation(Resources.ApplicaStrings.PleaseWait, Resources.ApplicaStrings.Connecting);
            base.LoadingService.ExecuteOperationAsync(loadingOp, () =>
            {
                //Diagnostic
                {
                    var diag = new List<string>();
                    diag.Add("-------------------- connection info - Service Info --------------------");
                    diag.AddRange(service.Txt);
                    diag.Add("---------- ---------- ---------- ---------- ---------- ----------");
                    MobileWorkspace.LogServiceConnection(diag.ToArray());
                }

                // The identifier checks below are shared by both web interface types, and a
                // validation failure ends the whole connection attempt with an error dialog.
                if (service.Txt.Any(txt => txt == "InterfaceType=10" || txt == "InterfaceType=11"))
                {
                    Guid oemID = Guid.Empty;
                    string machineCode = string.Empty;
                    string oemIDStr = service.Txt.FirstOrDefault(txt => txt.StartsWith("OV_OemId=", StringComparison.InvariantCultureIgnoreCase));
                    // Each TXT value is the text after the first '=', so "OemId=abc" gives "abc".
                    // A missing entry leaves null, new Guid(null) throws, and the catch turns it
                    // into Guid.Empty.
                    oemIDStr = oemIDStr?.Substring(oemIDStr.IndexOf("=") + 1);
                    try
                    {
                        oemID = new Guid(oemIDStr);
                    }
                    catch { oemID = Guid.Empty; }
                    // The OV_-prefixed OEM id is preferred. If it is not valid, the unprefixed
                    // OemId and MachineCode entries are used, and an invalid unprefixed id stops
                    // with an error.
                    if (oemID.IsValid())
                    {
                        machineCode = service.Txt.FirstOrDefault(txt => txt.StartsWith("OV_MachineCode=", StringComparison.InvariantCultureIgnoreCase));
                        machineCode = machineCode?.Substring(machineCode.IndexOf('=') + 1);
                    }
                    else
                    {
                        oemIDStr = service.Txt.FirstOrDefault(txt => txt.StartsWith("OemId=", StringComparison.InvariantCultureIgnoreCase));
                        oemIDStr = oemIDStr?.Substring(oemIDStr.IndexOf("=") + 1);
                        try
                        {
                            oemID = new Guid(oemIDStr);
                        }
                        catch { oemID = Guid.Empty; }
                        if (!oemID.IsValid())
                        {
                            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.Error}:{Resources.ApplicaStrings.MissingOrInvalidOemIDError}");
                            base.DialogService.ShowMessage(new DialogMessageSettings(Resources.ApplicaStrings.MissingOrInvalidOemIDError, Resources.ApplicaStrings.Error, DialogMessageType.OK));
                            return;
                        }
                        machineCode = service.Txt.FirstOrDefault(txt => txt.StartsWith("MachineCode=", StringComparison.InvariantCultureIgnoreCase));
                        machineCode = machineCode?.Substring(machineCode.IndexOf('=') + 1);
                    }
                    // The OEM id text is captured here because the oemID variable is reused just
                    // below to parse the project GUID.
                    oemIDStr = oemID.ToString();
                    var invalidChars = System.IO.Path.GetInvalidPathChars();
                    // Machine codes containing characters that Path.GetInvalidPathChars rejects
                    // are refused with an error dialog.
                    if (machineCode.Any(c => invalidChars.Contains(c)))
                    {
                        DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.Error}:{Resources.ApplicaStrings.InvalidMachineCodeError}");
                        base.DialogService.ShowMessage(new DialogMessageSettings(Resources.ApplicaStrings.InvalidMachineCodeError, Resources.ApplicaStrings.Error, DialogMessageType.OK));
                        return;
                    }

                    string prjGuid = service.Txt.FirstOrDefault(txt => txt.StartsWith("ProjectGuid=", StringComparison.InvariantCultureIgnoreCase));
                    prjGuid = prjGuid?.Substring(prjGuid.IndexOf('=') + 1);
                    try
                    {
                        oemID = new Guid(prjGuid);
                    }
                    catch { oemID = Guid.Empty; }
                    if (!oemID.IsValid())
                    {
                        DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.Error}:{Resources.ApplicaStrings.MissingOrInvalidProjectGuidError}");
                        base.DialogService.ShowMessage(new DialogMessageSettings(Resources.ApplicaStrings.MissingOrInvalidProjectGuidError, Resources.ApplicaStrings.Error, DialogMessageType.OK));
                        return;
                    }
                    prjGuid = oemID.ToString();
                    string release = service.Txt.FirstOrDefault(txt => txt.StartsWith("ProjectRelease=", StringComparison.InvariantCultureIgnoreCase));
                    // A missing ProjectRelease entry defaults to "0.0.0".
                    release = release?.Substring(release.IndexOf('=') + 1) ?? "0.0.0";

                    // Types 10 and 11 are checked separately, so an announcement listing both runs
                    // both loaders in turn.
                    if (service.Txt.Any(txt => txt == "InterfaceType=10"))
                    {
                        MobileWorkspace.ConnectedDeviceType = Services.DeviceType.PGDX;
                        this.PGDX_Connection(service, oemIDStr, prjGuid, release, machineCode);
                    }

                    if (service.Txt.Any(txt => txt == "InterfaceType=11"))
                    {
                        MobileWorkspace.ConnectedDeviceType = Services.DeviceType.CPCO_WEB_API;
                        this.CPCOWebApi_Connection(service, oemIDStr, prjGuid, release, machineCode);
                    }
                }

                if (service.Txt.Any(txt => txt == "InterfaceType=12"))
                {
                    // InterfaceType 12 builds the TCP endpoint from the first announced address
                    // and the announced port before the legacy connect.
                    TcpChannel.TcpConfig = new TcpCfg { HostName = service.Addresses.First().ToString(), HostPort = service.Port };

                    var err = MobileWorkspace.LegacyManager.Connect(TcpChannel);
                    // On failure, verbose mode shows the error description, otherwise a retry
                    // message. The legacy manager is then disconnected and ScanDevicesAsync is
                    // called.
                    if (err != Err.OK)
                    {
                        if (MobileWorkspace.IsVerboseEnabled)
                        {
                            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{CommErr.GetErrDescr(err)}");
                            IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings($"{Environment.NewLine}{CommErr.GetErrDescr(err)}", CommissioningStrings.DiagnosisInfo, DialogMessageType.OK)).GetAwaiter().GetResult();
                        }
                        else
                        {
                            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {Resources.ApplicaStrings.Retry}:{Resources.ApplicaStrings.UnableToConnect}{Environment.NewLine}{Resources.ApplicaStrings.PleaseRetry}");
                            base.DialogService.ShowMessage(new DialogMessageSettings($"{Resources.ApplicaStrings.UnableToConnect}{Environment.NewLine}{Resources.ApplicaStrings.PleaseRetry}", Resources.ApplicaStrings.Retry, DialogMessageType.OK));
                        }
                        MobileWorkspace.LegacyManager.Disconnect();
                        this.ScanDevicesAsync();
                        return;
                    }
                    string name = service.Hostname;

                    //Request Modbus Node
                    RegistryService.TryGetValue(RegistryKeys.GetProductKey("ModbusNode", name ?? string.Empty), out string oldNode, 1.ToString());
                    var nodeInput = base.DialogService.RequestInput(new DialogInputSettings(
                                        validationErrorMessage: "(1-247)",
                                        enterInputMessage: Resources.ApplicaStrings.DigitModbusNode,
                                        dialogInputType: DialogInputType.Positive,
                                        validationRegex: null,
                                        validationFunc: s =>
                                        {
                                            if (!byte.TryParse(s, out var result) || result < 1 || result > 247)
                                            {
                                                return string.Format(Resources.ApplicaStrings.ValueMustBeBetween, 1, 247);
                                            }
                                            else
                                            {
                                                return null;
                                            }
                                        })
                    { DefaultValue = oldNode });
                    if (string.IsNullOrWhiteSpace(nodeInput) || !byte.TryParse(nodeInput, out byte node))
                    {
                        if (MobileWorkspace.IsVerboseEnabled)
                        {
                            var info = Environment.NewLine + $"Blank or incorrect modbus node";
                            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{info}");
                            IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(info, CommissioningStrings.DiagnosisInfo, DialogMessageType.OK)).GetAwaiter().GetResult();
                        }
                        MobileWorkspace.LegacyManager.Disconnect();
                        this.ScanDevicesAsync();
                        return;
                    }
                    RegistryService.TrySetValue(RegistryKeys.GetProductKey("ModbusNode", name ?? string.Empty), nodeInput);

                    var response = MobileWorkspace.GetReportSlaveID(TcpChannel, node);

                    // The same routing as BLE applies. In the standard branch the target is keyed
                    // by address, port and slave address, where the slave address comes from the
                    // response or else the entered node.
                    if (response == null || MobileWorkspace.ConnectedDeviceType == Services.DeviceType.ACU || MobileWorkspace.ConnectedDeviceType == Services.DeviceType.BCU || MobileWorkspace.ConnectedDeviceType == Services.DeviceType.HEOS)
                    {
                        //Standard branch
                        var slaveAddress = response?.SlaveAddress ?? node;
                        var runTarget = MobileWorkspace.TargetsManager.GetOrAddTarget($"{service.Addresses.First().ToString()}:{service.Port} - {slaveAddress}", true) as RuntimeTarget;
                        try
                        {
                            runTarget.CommunicationType = ObvaVex.Communication.CommMasterTypes.CommTypes.cmtTCP;
                            runTarget.HostIP = service.Addresses.First().ToString();
                            runTarget.HostPort = service.Port;
                            runTarget.SerialModbusNode = slaveAddress;

                            // A failed target connect, or any exception while setting it up,
                            // disconnects the target. Only success sets the host name as the menu
                            // title.
                            if (!runTarget.Connect(TcpChannel, string.Empty))
                            {
                                runTarget.Disconnect();
                                return;
                            }
                            MobileWorkspace.MenuTitle = service.Hostname;
                        }
                        catch
                        {
                            runTarget.Disconnect();
                        }
                    }
                    else
                    {
                        //legacy branch
                        TcpChannel.TcpConfig.HostName = service.Addresses.First().ToString();
                        TcpChannel.TcpConfig.HostPort = service.Port;
                        // The legacy TCP branch caps both message sizes at 1024 and always loads
                        // the default profile.
                        TcpChannel.Config = new CommConfiguration { TargetMaxReceiveMessageSize = 1024, TargetMaxSendMessageSize = 1024 };
                        MobileWorkspace.LegacyTarget = true;
                        ManageLegacyBranch(TcpChannel, true, false, false, service.Hostname, response);
                    }
                }
            });
        }

        /// <summary>
        /// Blocking PGDX sequence run on the loading operation's thread. It asks the device whether
        /// a login is needed ("NEED_LOGIN" in the project-name reply, any case), obtains a token,
        /// fetches the parameter metadata and loads the workspace. Every step that fails returns
        /// false with a dialog or, in verbose mode, a diagnostic popup.
        /// </summary>
        private bool PGDX_Connection(ServiceAnnouncement service, string oemID, string projectGuid, string projectVersion, string machineCode)
        {
            string token = null;
            var needsLogin = true;
            //check if already logged-in
            {
                using (var response = PgdxApi.GetProjectName(service.Addresses.First().ToString()).Result)
                {
                    var content = response.Content.ReadAsStringAsync().Result;
                    needsLogin = content.Contains("NEED_LOGIN", StringComparison.InvariantCultureIgnoreCase);
                }
            }

            if (needsLogin)
            {
                //check already saved pgdx username and password for current device
                {
                    // The device is first asked for a token without credentials. The token is the
                    // value of the first response line starting "IDALToken=", so a line
                    // "IDALToken=abc" yields "abc".
                    using (var response = PgdxApi.GetToken(service.Addresses.First().ToString()).Result)
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            var content = response.Content.ReadAsStringAsync().Result;
                            token = content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(l => l.StartsWith("IDALToken="));
                            token = token?.Substring(token.IndexOf('=') + 1);
                        }
                        else if (MobileWorkspace.IsVerboseEnabled)
                        {
                            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{Environment.NewLine}{response.StatusCode}:{response.Content}");
                            IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings($"{Environment.NewLine}{response.StatusCode}:{response.Content}", CommissioningStrings.DiagnosisInfo, DialogMessageType.OK)).GetAwaiter().GetResult();
                        }
                    }
                }
                //Request Login
                if (token == null)
                {
                    this.RegistryService.TryGetValue(RegistryKeys.GetProductKey("PgdxUser", service.Hostname), out string usr, string.Empty);
                    this.RegistryService.TryGetValue(RegistryKeys.GetProductKey("PgdxPassword", service.Hostname), out string pwd, string.Empty);
                    var userInput = new System.Collections.Generic.List<EntryInputData>(){
                        new EntryInputData(Resources.ApplicaStrings.UserName, null, usr),
                        new EntryInputData(Resources.ApplicaStrings.Password, null, pwd, DialogInputType.Password)
                    };
                    var input = IoC.Instance.Resolve<IPopupService>().RequestMultipleInput(null, Resources.ApplicaStrings.Login, userInput).GetAwaiter().GetResult();
                    if (input == null)
                    {
                        return false;
                    }
                    //Do a login attempt
                    using (var response = PgdxApi.GetToken(service.Addresses.First().ToString(), input[0], input[1]).Result)
                    {
                        // A successful login stores the credentials per host name and keeps the
                        // user name for the menu subtitle.
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            this.WifiUserName = input[0];

                            var content = response.Content.ReadAsStringAsync().Result;
                            token = content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(l => l.StartsWith("IDALToken="));
                            token = token?.Substring(token.IndexOf('=') + 1);

                            RegistryService.TrySetValue(RegistryKeys.GetProductKey("PgdxUser", service.Hostname), input[0]);
                            RegistryService.TrySetValue(RegistryKeys.GetProductKey("PgdxPassword", service.Hostname), input[1]);
                        }
                        else if (MobileWorkspace.IsVerboseEnabled)
                        {
                            var info = $"{Environment.NewLine}{response.StatusCode}:{response.Content}";
                            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{info}");
                            IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(info, CommissioningStrings.DiagnosisInfo, DialogMessageType.OK)).GetAwaiter().GetResult();
                        }
                    }
                }
                //if still no token: leave
                if (token == null)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {Resources.ApplicaStrings.Error}:{Resources.ApplicaStrings.AuthError}");
                    base.DialogService.ShowMessage(new DialogMessageSettings(Resources.ApplicaStrings.AuthError, Resources.ApplicaStrings.Error, DialogMessageType.OK));
                    return false;
                }
            }

            //Request parameters
            ParameterInfo[] parameters = new ParameterInfo[0];
            Commissioning.DataModels.LanguageData[] languageData = new Commissioning.DataModels.LanguageData[0];
            //retrieve value once at connection
            TaskUtils.Delay(5000);
            // Metadata is requested for the group "AppGrp" with the token. A non-OK status returns
            // false.
            using (var response = PgdxApi.GetParametersMetadata(service.Addresses.First().ToString(), token, "AppGrp").Result)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    if (MobileWorkspace.IsVerboseEnabled)
                    {
                        var info = $"{Environment.NewLine}{response.StatusCode}:{response.Content}";
                        DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{info}");
                        IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(info, CommissioningStrings.DiagnosisInfo, DialogMessageType.OK)).GetAwaiter().GetResult();
                    }
                    return false;
                }
                try
                {
                    var content = response.Content.ReadAsStringAsync().Result;
                    var result = JsonConvert.DeserializeObject<GetParametersMetadataResponse>(content);

                    var cat = result.groups.FirstOrDefault();
                    // Only the first group's tags are converted. Tags whose type is "0" or
                    // unsupported come back null and are dropped, and a parse failure leaves the
                    // empty array, which triggers the error below.
                    parameters = cat?.tags.Select(t => CreateParameterInfoFromTag(t)).Where(p => p != null).ToArray() ?? new ParameterInfo[0];
                    // One EN language entry maps each tag name to its comment text.
                    languageData = new Commissioning.DataModels.LanguageData[] {
                        new Commissioning.DataModels.LanguageData{
                            Name = "EN",
                            Values = result.groups.FirstOrDefault()?.tags.Select(t=> new Targeting.LanguageValue{ Name = t.name, Text = t.comment }).ToArray() ?? new Targeting.LanguageValue[0],
                        },
                    };
                }
                catch { }
            }
            if (parameters.Length == 0)
            {
                DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {Resources.ApplicaStrings.Error}:{Resources.ApplicaStrings.GetParametersMetadataError}");
                base.DialogService.ShowMessage(new DialogMessageSettings(Resources.ApplicaStrings.GetParametersMetadataError, Resources.ApplicaStrings.Error, DialogMessageType.OK));
                return false;
            }

            //Workspace import
            MobileWorkspace.LoadWorkspacePgdx(oemID, projectGuid, projectVersion, machineCode, parameters, languageData, token, service.Addresses.First().ToString());
            MobileWorkspace.MenuTitle = service.Hostname;

            return true;
        }

        /// <summary>
        /// CPCO web API sequence. The metadata reply is read as a JSON object whose keys become the
        /// parameter names. A non-OK status, a parse failure or an empty object returns false
        /// before the workspace is loaded with those names, the address and the TXT records.
        /// </summary>
        private bool CPCOWebApi_Connection(ServiceAnnouncement service, string oemID, string projectGuid, string projectVersion, string machineCode)
        {
            string[] parameters = new string[0];
            //retrieve value once at connection
            using (var response = CpcoWebApi.GetParametersMetadata(service.Addresses.First().ToString()).Result)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    if (MobileWorkspace.IsVerboseEnabled)
                    {
                        var info = $"{Environment.NewLine}{response.StatusCode}:{response.Content}";
                        DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{info}");
                        IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(info, CommissioningStrings.DiagnosisInfo, DialogMessageType.OK)).GetAwaiter().GetResult();
                    }
                    return false;
                }
                try
                {
                    var content = response.Content.ReadAsStringAsync().Result;
                    var result = JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(content);
                    parameters = result.Select(pair => pair.Key).ToArray();
                }
                catch
                {
                }
                if (parameters.Length == 0)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {Resources.ApplicaStrings.Error}:{Resources.ApplicaStrings.GetParametersMetadataError}");
                    base.DialogService.ShowMessage(new DialogMessageSettings(Resources.ApplicaStrings.GetParametersMetadataError, Resources.ApplicaStrings.Error, DialogMessageType.OK));
                    return false;
                }
            }

            //Workspace import
            MobileWorkspace.LoadWorkspaceCpcoWeb(oemID, projectGuid, projectVersion, machineCode, parameters, service.Addresses.First().ToString(), service.Txt);
            MobileWorkspace.MenuTitle = service.Hostname;

            return true;
        }

        /// <summary>
        /// Two announcements are equal when both carry a "Uuid=" entry and those whole entries
        /// match ignoring case. Otherwise the "MAC=" entries are compared the same way, and when
        /// neither pair is available they are never equal.
        /// </summary>
        private class ServiceAnnouncementComparer : IEqualityComparer<ServiceAnnouncement>
        {
            public bool Equals(ServiceAnnouncement x, ServiceAnnouncement y)
            {
                string d1 = x.Txt?.FirstOrDefault(txt => txt.StartsWith("Uuid=", StringComparison.InvariantCultureIgnoreCase));
                string d2 = y.Txt?.FirstOrDefault(txt => txt.StartsWith("Uuid=", StringComparison.InvariantCultureIgnoreCase));
                if (d1 != null && d2 != null)
                {
                    return string.Equals(d1, d2, StringComparison.InvariantCultureIgnoreCase);
                }

                d1 = x.Txt?.FirstOrDefault(txt => txt.StartsWith("MAC=", StringComparison.InvariantCultureIgnoreCase));
                d2 = y.Txt?.FirstOrDefault(txt => txt.StartsWith("MAC=", StringComparison.InvariantCultureIgnoreCase));
                if (d1 != null && d2 != null)
                {
                    return string.Equals(d1, d2, StringComparison.InvariantCultureIgnoreCase);
                }
                return false;
            }

            /// <summary>
            /// Enumerable.Contains with this comparer walks the list calling Equals, so this
            /// default hash is not consulted where the comparer is used.
            /// </summary>
            public int GetHashCode(ServiceAnnouncement obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Runs on the UI thread. It keeps only announcements with TXT records, the expected Vendor
        /// entry and an InterfaceType enabled by the matching feature flag (12 for Wi-Fi gateway,
        /// 11 for CPCO, 10 for PGDX). A device already listed by Uuid or MAC is not added twice.
        /// </summary>
        private void OnServiceAdded(object sender, ServiceAnnouncementEventArgs e)
        {
            base.DispatcherService.ExecuteOnUiThreadAsync(() =>
            {
                if (e.Announcement.Txt == null)
                    return;

                if (!e.Announcement.Txt.Any(txt => string.Equals(txt, "Vendor=000A5C", StringComparison.InvariantCultureIgnoreCase)))
                    return;

                if (!e.Announcement.Txt.Any(txt =>
                {
                    if (ApplicationConstants.WifiGtwSupport && string.Equals(txt, "InterfaceType=12", StringComparison.InvariantCultureIgnoreCase))
                        return true;

                    if (ApplicationConstants.CpcoSupport && string.Equals(txt, "InterfaceType=11", StringComparison.InvariantCultureIgnoreCase))
                        return true;

                    if (ApplicationConstants.PgdxSupport && string.Equals(txt, "InterfaceType=10", StringComparison.InvariantCultureIgnoreCase))
                        return true;

                    return false;
                }))
                    return;

                if (!Networks.Contains(e.Announcement, new ServiceAnnouncementComparer()))
                {
                    Networks.Add(e.Announcement);
                    OnPropertyChanged(nameof(ShowNetworksList));
                    OnPropertyChanged(nameof(ShowNetworkIssueMessage));
                }
            });
        }

        /// <summary>
        /// Removal uses the collection's default equality rather than the Uuid/MAC comparer used
        /// when adding.
        /// </summary>
        private void OnServiceRemoved(object sender, ServiceAnnouncementEventArgs e)
        {
            base.DispatcherService.ExecuteOnUiThreadAsync(() =>
            {
                if (Networks.Contains(e.Announcement))
                {
                    Networks.Remove(e.Announcement);
                    OnPropertyChanged(nameof(ShowNetworksList));
                    OnPropertyChanged(nameof(ShowNetworkIssueMessage));
                }
            });
        }
        #endregion

        #region [remote]

        /// <summary>
        /// Suffixes combined with "Tenant" through RegistryKeys.GetProductKey to store the remote
        /// login fields.
        /// </summary>
        private const string TENANT_KEY = "tenant";
        private const string USER_KEY = "user";
        private const string PASSWORD_KEY = "password";
        private const string PLANT_KEY = "plant";
        private const string DEVICE_KEY = "device";

        private string token;
        private string tenant;
        private string username;
        private string pswd;
        private string buttonText = Resources.ApplicaStrings.Login;
        private DelegateCommand loginCommand;
        private bool executingLogin;
        /// <summary>
        /// Static, so the once-a-day version check state is shared by every instance of this view
        /// model for the life of the process.
        /// </summary>
        private static bool UpdateCheckNeeded { get; set; }

        /// <summary>
        /// Tenant, UserName and Password trim surrounding whitespace on every assignment, including
        /// the values restored from the registry.
        /// </summary>
        public string Tenant
        {
            get { return this.tenant; }
            set { this.SetProperty(ref this.tenant, value.Trim()); }
        }

        public string UserName
        {
            get { return this.username; }
            set { this.SetProperty(ref this.username, value.Trim()); }
        }

        public string Password
        {
            get { return this.pswd; }
            set { this.SetProperty(ref this.pswd, value.Trim()); }
        }

        public string ButtonText
        {
            get { return this.buttonText; }
            set { this.SetProperty(ref this.buttonText, value); }
        }

        /// <summary>
        /// Appends the default portal URL in quotes to the tenant placeholder when one is
        /// configured.
        /// </summary>
        public string TenantPlaceHolder { get { return Resources.ApplicaStrings.Tenant + (String.IsNullOrWhiteSpace(ApplicationConstants.TeraPortalDefaultUrl) ? string.Empty : $" (\"{ApplicationConstants.TeraPortalDefaultUrl}\")"); } }
        /// <summary>
        /// The tenant field is shown when there is no default auto-fill tenant, or when
        /// ApplicationConstants.ShowTenantEntry forces it.
        /// </summary>
        public bool ShowTenantEntry { get { return string.IsNullOrWhiteSpace(ApplicationConstants.TeraPortalDefaultAutoFill) || ApplicationConstants.ShowTenantEntry; } }

        public ICommand Login
        {
            get { return this.loginCommand ?? (this.loginCommand = new DelegateCommand(ExecuteLogin)); }
        }

        /// <summary>
        /// Restores the last successful remote login. An empty stored tenant falls back to the
        /// default auto-fill value.
        /// </summary>
        private void RemoteInitializeOptions()
        {
            this.RegistryService.TryGetValue<string>(RegistryKeys.GetProductKey("Tenant", TENANT_KEY), out string temp, string.Empty);
            this.Tenant = string.IsNullOrWhiteSpace(temp) ? ApplicationConstants.TeraPortalDefaultAutoFill : temp;
            this.RegistryService.TryGetValue<string>(RegistryKeys.GetProductKey("Tenant", USER_KEY), out temp, string.Empty);
            this.UserName = temp;
            this.RegistryService.TryGetValue<string>(RegistryKeys.GetProductKey("Tenant", PASSWORD_KEY), out temp, string.Empty);
            this.Password = temp;
        }

        /// <summary>
        /// The executingLogin flag drops repeated taps while a login runs. It is reset in a finally
        /// block, so an exception in DoLogin cannot leave the button locked.
        /// </summary>
        private async void ExecuteLogin()
        {
            if (this.executingLogin) return;

            this.executingLogin = true;

            await TaskUtils.DoAction(async () =>
            {
                try
                {
                    await this.DoLogin();
                }
                finally
                {
                    this.executingLogin = false;
                }
            }, nameof(ExecuteLogin));

        }

        /// <summary>
        /// Validates that all three fields are filled, requests a token, and on success stores the
        /// credentials and token and opens the plant subpage when content is available.
        /// </summary>
        private async Task DoLogin()
        {
            if (String.IsNullOrWhiteSpace(this.Tenant) || String.IsNullOrWhiteSpace(this.UserName) || String.IsNullOrWhiteSpace(this.Password))
            {
                base.DialogService.ShowMessage(new DialogMessageSettings(Resources.ApplicaStrings.FillAllFields, DialogMessageType.Exclamation, DialogButton.OK));
                return;
            }

            await base.LoadingService.ExecuteOperationAsync(new LoadingOperation(Resources.ApplicaStrings.PleaseWait, Resources.ApplicaStrings.CheckingAuth), async () =>
            {
                try
                {
                    using (var response = await WelsaliaAPI.PostTeraToken(this.Tenant, this.UserName, this.Password))
                    {
                        // A non-OK response clears the token. Verbose mode shows only the
                        // diagnostic popup; otherwise a single LoginFail message appears, and both
                        // paths return before the shared null-token check.
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            this.token = null;
                            if (MobileWorkspace.IsVerboseEnabled)
                            {
                                var info = $"{Environment.NewLine}{response.StatusCode}:{response.Content}";
                                DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{info}");
                                await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(info, CommissioningStrings.DiagnosisInfo, DialogMessageType.OK));
                                return;
                            }
                            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {Resources.ApplicaStrings.LoginFail}");
                            base.DialogService.ShowMessage(new DialogMessageSettings(Resources.ApplicaStrings.LoginFail, DialogMessageType.Exclamation));
                            return;
                        }
                        var content = await response.Content.ReadAsStringAsync();
                        var t = JsonConvert.DeserializeObject<TokenResponse>(content);

                        this.token = t?.Token;
                    }
                }
                catch (Exception ex)
                {
                    this.token = null;
                    if (MobileWorkspace.IsVerboseEnabled)
                    {
                        DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ex.Message}{Environment.NewLine}{ex.StackTrace}");
                        base.DialogService.ShowMessage(new DialogMessageSettings($"{ex.Message}{Environment.NewLine}{ex.StackTrace}", Resources.ApplicaStrings.LoginFail, DialogMessageType.OK));
                    }
                }

                if (this.token == null)
                {
                    base.DialogService.ShowMessage(new DialogMessageSettings(Resources.ApplicaStrings.LoginFail, DialogMessageType.Exclamation));
                    return;
                }

                //store login data
                this.RegistryService.TrySetValue(RegistryKeys.GetProductKey("Tenant", TENANT_KEY), this.Tenant);
                this.RegistryService.TrySetValue(RegistryKeys.GetProductKey("Tenant", USER_KEY), this.UserName);
                this.RegistryService.TrySetValue(RegistryKeys.GetProductKey("Tenant", PASSWORD_KEY), this.Password);
                this.RegistryService.TrySetValue("Token", token);

                this.PageTitle = Resources.ApplicaStrings.DeviceInfo;
                this.ButtonText = Resources.ApplicaStrings.Connect;

                //Advance To next page
                await this.RemotePlantsViewModel.Init(false);
                // If RemotePlantsViewModel reports no content after Init, the view returns to the
                // login subpage instead of showing an empty list.
                if (this.RemotePlantsViewModel.IsContentAvailable)
                    this.SubpageIndex = DATA_INDEX;
                else
                    this.SubpageIndex = LOGIN_INDEX;
            });
        }

        /// <summary>
        /// Serves both remote and Wi-Fi loads. The subtitle is the remote device name or the Wi-Fi
        /// user name, and navigation then moves to the home view.
        /// </summary>
        private void MobileWorkspaceRemote_LoadCompleted(object sender, EventArgs e)
        {
            if (!IsRemoteSelected && !IsWIFISelected)
                return;
            MobileWorkspace.MenuSubTitle = IsRemoteSelected ? RemotePlantsViewModel.RemoteDeviceName : WifiUserName;
            TaskUtils.DoAction(ShowNext, nameof(MobileWorkspaceRemote_LoadCompleted));
        }
        #endregion

        #region helpers

        /// <summary>
        /// Maps a PGDX tag type code to a DataKind. Type "0" returns null; unknown codes are
        /// recorded in the workspace's UnsupportedDataTypes and also return null. Supported tags
        /// get read-only status from accessMode and their name.
        /// </summary>
        private ParameterInfo CreateParameterInfoFromTag(Tag tag)
        {
            var pi = new ParameterInfo();
            bool unsupportedDataType = false;
            switch (tag.type)
            {
                case "0": // nothing
                    return null;
                case "1":
                    pi.DataKind = DataKind.LU32;
                    break;
                case "2":
                    pi.DataKind = DataKind.STRING;
                    break;
                case "3":
                    pi.DataKind = DataKind.SINGLE;
                    break;
                case "4":
                    pi.DataKind = DataKind.DATETIME;
                    break;
                case "5":
                    pi.DataKind = DataKind.INT16;
                    break;
                case "6":
                    pi.DataKind = DataKind.INT64;
                    break;
                case "7":
                    pi.DataKind = DataKind.UINT64;
                    break;
                case "8":
                    pi.DataKind = DataKind.DOUBLE;
                    break;
                case "9":
                    pi.DataKind = DataKind.BOOLEAN;
                    break;
                case "10":
                    pi.DataKind = DataKind.UINT32;
                    break;
                case "23":
                    pi.DataKind = DataKind.RAWDATA;
                    break;
                case "24":
                    pi.DataKind = DataKind.UINT16;
                    break;
                default:
                    unsupportedDataType = true;
                    break;
            }
            if (unsupportedDataType)
            {
                // The label is the URI text after the last '?', split on '-'. A URI ending in
                // "?abc-2" gives parts "abc" and "2", so the recorded label is "abc - Array"; each
                // label is added only once.
                string[] uriPart = tag.URI.Split('?').Last().Split('-');
                bool isArray = uriPart.Length > 1;
                string unsuppDataType = uriPart[0] + (isArray ? " - Array" : string.Empty);
                if (!MobileWorkspace.UnsupportedDataTypes.Contains(unsuppDataType))
                    MobileWorkspace.UnsupportedDataTypes.Add(unsuppDataType);
                return null;
            }
            // Writable only when accessMode contains "write" in any case. For example "ReadWrite"
            // becomes "readwrite", so the parameter is writable.
            pi.ReadOnly = !tag.accessMode.ToLowerInvariant().Contains("write");
            pi.Name = tag.name;
            return pi;
        }
        #endregion
    }
}
