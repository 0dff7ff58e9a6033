/*
 * Builds the two lists of name and value rows shown on an info page, and exports the device list.
 * The constructor fills the device list from the mobile workspace and the application list from
 * platform services, then selects the application page. Some rows are added later by UI-thread
 * callbacks, one of them after a background time request, so they can land at the end of their
 * list. A row is kept only when it has a name and either a value or a click action. The export
 * command writes the device rows through the workspace and then mails or shares the resulting
 * file, as the user picks.
 */
using GalaSoft.MvvmLight.Helpers;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.Commissioning.Extensions;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class InfoViewModel : Mobile.ViewModels.BaseClasses.BaseMobileNavigableViewModel
    {
        /// <summary>
        /// One row on the page. Tapping it runs OnClick, and its menu entries are keyed by their
        /// names.
        /// </summary>
        public class InfoAdapter : BaseViewModel
        {
            public string Name { get; }
            public string Value { get; }
            public Action OnClick { get; }
            public Dictionary<string, Action<object>> MenuActions { get; }

            /// <summary>
            /// The menu is shown only when at least one action was given.
            /// </summary>
            public bool ShowMenu => MenuActions.Count > 0;

            public InfoAdapter(string name, string value, Action onClick = null, List<(Func<string> name, Action<object> action)?> menuActions = null)
            {
                Name = name;
                Value = value;
                OnClick = onClick;
                // Each name function is called once, here. A null entry or a null name gives a
                // null key, which ToDictionary rejects with an exception, and two entries with the
                // same name also throw.
                MenuActions = menuActions?.ToDictionary(item => item.HasValue ? item.Value.name?.Invoke() : default, item => item.HasValue ? item.Value.action : default) ?? new Dictionary<string, Action<object>>();
            }
        }

        public int PageIndex { get; set; }
        /// <summary>
        /// Fixed indices: 0 is the application page and 1 is the device page. The two selection
        /// flags below are computed from PageIndex.
        /// </summary>
        public int AppPageIndex => 0;
        public int DevicePageIndex => 1;
        /// <summary>
        /// Computed from the row count each time it is read.
        /// </summary>
        public bool IsDeviceInfoVisible => DeviceInfos.Count > 0;
        public bool IsApplicaInfoSelected => PageIndex == AppPageIndex;
        public bool IsDeviceInfoSelected => PageIndex == DevicePageIndex;

        public ICommand ChangePage
        {
            get
            {
                // The command is created on first access and the same instance is reused
                // afterwards.
                return cmdChangePage ??
                  (cmdChangePage = new DelegateCommand<int>(OnChangePage));
            }
        }

        public ICommand ExportInfos
        {
            get
            {
                return cmdExportInfos ??
                  (cmdExportInfos = new DelegateCommand(OnExportInfos));
            }
        }

        private ICommand cmdChangePage;
        private ICommand cmdExportInfos;

        public ObservableCollection<InfoAdapter> ApplicaInfos { get; set; } = new ObservableCollection<InfoAdapter>();
        public ObservableCollection<InfoAdapter> DeviceInfos { get; set; } = new ObservableCollection<InfoAdapter>();

        public InfoViewModel()
        {
            AddDeviceInfo(Resources.ApplicaStrings.Plant, MobileWorkspace.WelsaliaPlant);
            AddDeviceInfo(Resources.ApplicaStrings.DeviceName, MobileWorkspace.WelsaliaDeviceName);
            AddDeviceInfo(Resources.ApplicaStrings.DeviceName, MobileWorkspace.PgdxDeviceName);
            AddDeviceInfo(Resources.ApplicaStrings.DeviceName, MobileWorkspace.BleDeviceName);
            // DeviceInfo may be null. Its rows then get a null value and AddInfo drops them.
            AddDeviceInfo(Resources.ApplicaStrings.SerialNumberAcu, ((WorkspaceManagerViewModel)MobileWorkspace).DeviceInfo?.SerialNumber);
            AddDeviceInfo($"{Resources.ApplicaStrings.OemField} 1", MobileWorkspace.TargetOemInfo.OemField1);
            AddDeviceInfo($"{Resources.ApplicaStrings.OemField} 2", MobileWorkspace.TargetOemInfo.OemField2);
            AddDeviceInfo($"{Resources.ApplicaStrings.OemField} 3", MobileWorkspace.TargetOemInfo.OemField3);
            AddDeviceInfo(Resources.ApplicaStrings.BootVersion, ((WorkspaceManagerViewModel)MobileWorkspace).DeviceInfo?.BootloaderVersion);
            AddDeviceInfo(Resources.ApplicaStrings.AFirmwareVersion, ((WorkspaceManagerViewModel)MobileWorkspace).DeviceInfo?.FirmwareVersion);
            // When a firmware version is known, the project version is labelled as the B firmware
            // version. Otherwise it is labelled as the plain version.
            AddDeviceInfo(string.IsNullOrWhiteSpace(((WorkspaceManagerViewModel)MobileWorkspace).DeviceInfo?.FirmwareVersion) ? Resources.ApplicaStrings.Version : Resources.ApplicaStrings.BFirmwareVersion, MobileWorkspace.ProjectVersion);
            // Shows OV_MachineCode when OV_OemID is valid, and MachineCode otherwise.
            AddDeviceInfo(Resources.ApplicaStrings.MachineType, MobileWorkspace.TargetOemInfo.OV_OemID.IsValid() ? MobileWorkspace.TargetOemInfo.OV_MachineCode : MobileWorkspace.TargetOemInfo.MachineCode);
            AddDeviceInfo(Resources.ApplicaStrings.MeaningfulName, MobileWorkspace.ProductManifest?.PackageMeaningufulName);
            AddDeviceInfo(Resources.ApplicaStrings.BLEManufacturer, MobileWorkspace.BLEDeviceInformation?.ManufacturerNameString);
            AddDeviceInfo(Resources.ApplicaStrings.BLEModel, MobileWorkspace.BLEDeviceInformation?.ModelNumberString);
            AddDeviceInfo(Resources.ApplicaStrings.BLESerial, MobileWorkspace.BLEDeviceInformation?.SerialNumberString);
            AddDeviceInfo(Resources.ApplicaStrings.BLEHardware, MobileWorkspace.BLEDeviceInformation?.HardwareRevisionString);
            AddDeviceInfo(Resources.ApplicaStrings.BLEFirmware, MobileWorkspace.BLEDeviceInformation?.FirmwareRevisionString);
            // The date is shown only when it differs from both DateTime.MinValue and the
            // DateAndTime.MinValue of Targeting. It uses the "g" general pattern of the default UI
            // culture. Otherwise the value is null and the row is skipped.
            AddDeviceInfo(Resources.ApplicaStrings.ProductionDate, MobileWorkspace.TargetOemInfo.ProductionDate != DateTime.MinValue && MobileWorkspace.TargetOemInfo.ProductionDate != Targeting.DateAndTime.MinValue ? MobileWorkspace.TargetOemInfo.ProductionDate.ToString("g", CultureInfo.DefaultThreadCurrentUICulture) : null);
            // When the active profile can report its time, the date row is added right away.
            // Otherwise the time is requested in the background.
            if (((WorkspaceManagerViewModel)MobileWorkspace).CanGetTime(((WorkspaceManagerViewModel)MobileWorkspace).ActiveProfile))
            {
                AddDeviceInfo(Resources.ApplicaStrings.DeviceDate, ((WorkspaceManagerViewModel)MobileWorkspace).GetDate(((WorkspaceManagerViewModel)MobileWorkspace).ActiveProfile)?.ToString(DateUtils.DateTimeFormat));
            }
            else
            {
                ObvaVex.Utils.TaskUtils.DoAction(() =>
                {
                    // Asks the current slave for its time. The address falls back to 0x01 when
                    // there is no current slave response.
                    var cmd69response = MobileWorkspace.GetTime(MobileWorkspace.CurrentSlaveIdResponse?.SlaveAddress ?? 0x01);

                    // The row is added on the UI thread after the request finishes, so the device
                    // date appears after the rows added synchronously.
                    ObvaVex.IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() =>
                    {
                        // Reads ByteCount bytes from offset 3 of the response frame, turns each
                        // byte into a char and parses the text as a date. A null response or a
                        // failed parse gives null, and no row is added.
                        AddDeviceInfo(Resources.ApplicaStrings.DeviceDate, DateTime.TryParse(new string(cmd69response?.MessageFrame.Slice(3, (int)cmd69response.ByteCount).Select(b => (char)b).ToArray()), out DateTime d) ? d.ToString(DateUtils.DateTimeFormat) : null);
                    });
                });
            }
            AddApplicationInfo(Resources.ApplicaStrings.Version, ObvaVex.IoC.Instance.Resolve<IPlatformService>().AssemblyVersion);

            // Runs on the UI thread. The WebView row is added only when both the name and the
            // version are known, so it may come after later application rows.
            ObvaVex.IoC.Instance.Resolve<ObvaVex.Components.Services.IDispatcherService>().ExecuteOnUiThread(() =>
            {
                var wInfo = ObvaVex.IoC.Instance.Resolve<ObvaVex.Mobile.Contracts.IWebViewInfo>()?.GetCurrent();
                if (wInfo?.Name != null && wInfo?.Version != null)
                {
                    AddApplicationInfo("WebView", wInfo?.Name + " (" + wInfo?.Version + ")");
                }
            });

            AddApplicationInfo(Resources.ApplicaStrings.Device, ObvaVex.IoC.Instance.Resolve<ObvaVex.Commissioning.Mobile.Services.Contracts.IIdiomService>()?.GetTargetIdiom().ToString());
            // The Credits row has an empty value, but its click action makes AddInfo keep it.
            AddApplicationInfo(Components.Resources.ComponentsStrings.Credits, string.Empty, () =>
            {
                ObvaVex.IoC.Instance.Resolve<CreditsViewModel>()?.Appear();
            });

            if (ApplicationConstants.AdditionalInfos.Count > 0)
            {
                foreach (var info in ApplicationConstants.AdditionalInfos)
                {
                    var (Title, Description, Actions) = info;
                    // Title and Description are functions that are called each time they are used.
                    // An entry is skipped when either returns blank text, and its Actions become
                    // the row's menu.
                    if (!string.IsNullOrWhiteSpace(Title()) && !string.IsNullOrWhiteSpace(Description()))
                    {
                        AddApplicationInfo(Title(), string.Empty, () =>
                        {
                            // The description is shown in an info popup, requested from a
                            // background task.
                            ObvaVex.Utils.TaskUtils.DoAction(() => ObvaVex.IoC.Instance.Resolve<Services.Contracts.IPopupService>().ShowMessage(new DialogMessageSettings(Description(),
                                                       Title(), DialogMessageType.Info, DialogButton.OkCancel)));
                        }, Actions);
                    }
                }
            }

            // The page opens on the application info.
            OnChangePage(AppPageIndex);
        }



        /// <summary>
        /// Sets the title and the index, then raises change notifications for the two computed
        /// selection flags, which would not update otherwise.
        /// </summary>
        public void OnChangePage(int index)
        {
            PageTitle = index == DevicePageIndex ? Resources.ApplicaStrings.DeviceInfo : Resources.ApplicaStrings.ApplicationInfo;
            PageIndex = index;
            OnPropertyChanged(nameof(IsApplicaInfoSelected));
            OnPropertyChanged(nameof(IsDeviceInfoSelected));
        }

        private void AddDeviceInfo(string key, string value, Action onClick = null, List<(Func<string>, Action<object>)?> menuActions = null) => AddInfo(DeviceInfos, key, value, onClick, menuActions);
        private void AddApplicationInfo(string key, string value, Action onClick = null, List<(Func<string>, Action<object>)?> menuActions = null) => AddInfo(ApplicaInfos, key, value, onClick, menuActions);

        private void AddInfo(ObservableCollection<InfoAdapter> collection, string key, string value, Action onClick, List<(Func<string>, Action<object>)?> menuActions)
        {
            // Rows with a blank name are dropped. Rows with a blank value are dropped too, unless
            // they have a click action.
            if (!string.IsNullOrWhiteSpace(key))
            {
                if (!string.IsNullOrWhiteSpace(value) || onClick != null)
                {
                    collection.Add(new InfoAdapter(key, value, onClick, menuActions));
                }
            }
        }

        private void OnExportInfos()
        {
            // Runs on the thread pool without being awaited. Exceptions are caught inside and
            // shown to the user.
            _ = Task.Run(async () =>
                {
                    try
                    {
                    string fullfilePath = null;
                    // The export runs behind a loading overlay. A blank path returned by the
                    // workspace ends the command silently.
                    await LoadingService.ExecuteOperationAsync(new LoadingOperation(Resources.ApplicaStrings.PleaseWait, Resources.ApplicaStrings.Loading), async () =>
                    {
                        fullfilePath = await MobileWorkspace.ExportDeviceInfo(DeviceInfos);
                    });

                    if (string.IsNullOrWhiteSpace(fullfilePath))
                    {
                        return;
                    }

                    await Task.Delay(500);
                    var exportSettings = await ObvaVex.IoC.Instance.Resolve<Services.Contracts.IPopupService>().ShowExport(new ExportRequest());

                    // No value means the export popup was dismissed without a choice, so nothing
                    // more is done.
                    if (!exportSettings.HasValue)
                    {
                        return;
                    }

                    // Falls back to "no_name" when the BLE device name is empty. The name is used
                    // only in the mail subject.
                    string fileName = string.IsNullOrEmpty(MobileWorkspace.BleDeviceName) ? "no_name" : $"{MobileWorkspace.BleDeviceName}";

                    switch (exportSettings?.Item2)
                    {
                        case ExportType.SendEmail:
                        {
                            // Default recipients are read as a comma-separated registry value.
                            // With the empty default, Split gives one empty entry.
                            ObvaVex.IoC.Instance.Resolve<ObvaVex.Components.Services.IRegistryService>().TryGetValue("LogExportDefaultMail", out string logExportDefaultMail, string.Empty);
                            // For example, device "Pump01", machine code "M1" and workspace
                            // version "2.0" give "<subject text> Pump01 [M1 v2.0]".
                            string subject = $"{Resources.ApplicaStrings.DataExportMailSubject} {fileName} [{MobileWorkspace.TargetOemInfo.OV_MachineCode} v{((WorkspaceManagerViewModel)MobileWorkspace).Workspace.Info?.Version}]";
                            MobileWorkspace.SendAttachmentsViaMail(subject, new string[] { fullfilePath }, logExportDefaultMail?.Split(','));
                        }

                        break;

                        case ExportType.ShareWith:
                        ((Services.MobileDialogService)ObvaVex.IoC.Instance.Resolve<IDialogService>())
                        .SaveFile(new string[] { fullfilePath });
                        break;

                        // For disk export and any other choice, nothing is done after the export
                        // itself.
                        case ExportType.ExportDisk:
                        default:
                        break;
                    }
                    }
                    catch (Exception)
                    {
                        // Any exception during export or sharing ends in a generic error dialog,
                        // which is awaited inside the background task.
                        await ObvaVex.IoC.Instance.Resolve<Services.Contracts.IPopupService>().ShowMessage(new DialogMessageSettings(Resources.ApplicaStrings.UnknownError, Resources.ApplicaStrings.Error, DialogMessageType.Error, DialogButton.OK));
                    }
                });
        }


    }
}
