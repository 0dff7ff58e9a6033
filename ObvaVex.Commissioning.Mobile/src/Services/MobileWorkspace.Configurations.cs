/*
 * Extends the mobile workspace with connection-loss handlers, NFC and Modbus write callbacks,
 * version matching before a configuration is applied, and local storage of configurations and
 * clones. A lost connection shows a message and starts Close without awaiting it. Each Modbus
 * write restarts a 3 s keep-alive check that asks for the slave ID once writes stop.
 * Configurations are saved under the personal configurations folder as .stconfiguration files, or
 * .stclone for clones. GetLegacyInfo and GetInfo turn 2CF variables into the layout and parameter
 * descriptions that the 2CF loader builds.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Modbus;
using ObvaVex.Modbus.IO;
using ObvaVex.Modbus.Message;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Threading.Tasks;
using static ObvaVex.Commissioning.Mobile.Services.MobileWorkspace;
using ApplicationInfo = ObvaVex.Targeting.ApplicationInfo;
using DeviceInfo = ObvaVex.Targeting.DeviceInfo;
using File2CFHelper;
using File2CFHelper.HighLevel.CF;
using ObvaVex.Commissioning.WebServices.Atvise.Services;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Mobile workspace.
    /// </summary>
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// Gets or sets the landing view model factory.
        /// </summary>
        /// <value>
        /// The landing view model factory.
        /// </value>
        public static Func<BaseMobileNavigableViewModel> LandingViewModelFactory { get; set; } = MasterPageViewModel.ConnectPageViewModelFactory;

        /// <summary>
        /// Legacies the master on connection lost.
        /// </summary>
        private void LegacyMaster_OnConnectionLost(object sender, IModbusMessage e)
        {
            // Under the Modbus protocol, a function code with the high bit set is an exception
            // response. The code is always logged but shown only in verbose mode.
            if (e != null && e.FunctionCode >= 0x80)
            {
                DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.Error}:{ApplicaStrings.ErrorModbusCode} 0x{e.FunctionCode:X2}");

                if (IsVerboseEnabled)
                {
                    DialogService.ShowMessage(new DialogMessageSettings($"{ApplicaStrings.ErrorModbusCode} 0x{e.FunctionCode:X2}", CommissioningStrings.Error, DialogMessageType.Error, DialogButton.OK));
                }
            }
            // The connection-lost message is shown in every case, and the close is started without
            // waiting for it.
            DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error, DialogButton.OK));
            Close().ConfigureAwait(false);
        }

        /// <summary>
        /// HTTPs the manager on connection lost.
        /// </summary>
        private void HttpManager_ConnectionLost(object sender, string error)
        {
            // The raw error is always logged. The two detail dialogs appear only in verbose mode,
            // before the connection-lost message.
            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.Error}:{error}");

            if (IsVerboseEnabled)
            {
                DialogService.ShowMessage(new DialogMessageSettings("Unable to read all parameters.", CommissioningStrings.Error, DialogMessageType.Error, DialogButton.OK));
                DialogService.ShowMessage(new DialogMessageSettings(error, CommissioningStrings.Error, DialogMessageType.Error, DialogButton.OK));
            }
            DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error, DialogButton.OK));
            Close().ConfigureAwait(false);
        }

        /// <summary>
        /// Handles the OnConnectionLost event of the Master control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Master_OnConnectionLost(object sender, EventArgs e)
        {
            DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error, DialogButton.OK));
            Close().ConfigureAwait(false);
        }

        /// <summary>
        /// Nfcs the service nfc write completed.
        /// </summary>
        public void NfcService_NfcWriteCompleted(object sender, EventArgs e)
        {
            // The completion message is not awaited and is given a 2000 ms timeout.
            DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.WriteCompleted, null, DialogMessageType.Warning, DialogButton.OK), 2000);
        }

        /// <summary>
        /// Nfcs the service nfc read data completed: the monitored parameters get the values of the tag memory read.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The data read.</param>
        public void NfcService_NfcReadDataCompleted(object sender, byte[] e)
        {
            // After an NFC read, each monitored parameter rereads its watched value. The value
            // returned through the out parameter is discarded.
            foreach (var parameter in Workspace.Parameters.Where(p => p.Watch?.IsMonitored == true))
            {
                parameter.Watch.Read(out _);
            }
            DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.ReadCompleted, null, DialogMessageType.Warning, DialogButton.OK), 2000);
        }

        /// <summary>
        /// Handles the WriteExecuted event of the Transport control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ModbusWriteEventArgs"/> instance containing the event data.</param>
        public void Transport_WriteExecuted(object sender, ModbusWriteEventArgs e)
        {
            // The timestamp is shared by all pending checks, so only the last write of a burst
            // triggers the keep-alive. For example, with writes at 0 s and 1 s, the check at 3 s
            // sees 2 s elapsed and skips, and the check at 4 s sees 3 s and sends.
            LastModbusWriteExecutedTime = DateTime.Now;
            int delay = 3000;
            // The check runs only for Modbus transport senders and only while keep-alive is
            // active.
            if (sender is ModbusTransport && IsKeepAliveActive)
            {
                TaskUtils.DoActionDelayed(delay, () =>
                {
                    if ((DateTime.Now - LastModbusWriteExecutedTime).TotalMilliseconds >= delay)
                    {
                        LegacyManager?.GetReportSlaveID(e.Message.SlaveAddress);
                    }
                }, nameof(Transport_WriteExecuted));
            }
        }

        /// <summary>
        /// Matches the application with configuration and returns true with success.
        /// </summary>
        private async Task<bool> MatchApp(Configuration configuration)
        {
            // A legacy target compares only application info. Any other target checks whether a
            // binary download is needed, but only while connected. When there is no live
            // connection, such a target always matches.
            var sourceList = new List<string>();
            var newList = new List<string>();
            if (LegacyTarget)
            {
                if (!Commissioning.BusinessModels.ConfigurationManager.MatchApp(configuration.Info, ApplicationInfo))
                {
                    sourceList.Add(ApplicationInfo.Version);
                    newList.Add(configuration.Info.Version);
                }
            }
            else if (IsConnectionAlive && Commissioning.BusinessModels.ConfigurationManager.NeedBinaryDownload(configuration.Info, ApplicationInfo, DeviceInfo))
            {
                sourceList.AddRange(new List<string>
                {
                    $"{ApplicaStrings.Bootloader}: {DeviceInfo.BootloaderVersion}",
                    $"{ApplicaStrings.FirmwareA}: {DeviceInfo.FirmwareVersion}",
                    $"{ApplicaStrings.FirmwareB}: {ApplicationInfo.Version}"
                });
                newList.AddRange(new List<string>
                {
                    $"{ApplicaStrings.Bootloader}: {configuration.Info.BootloaderVersion}",
                    $"{ApplicaStrings.FirmwareA}: {configuration.Info.FirmwareVersion}",
                    $"{ApplicaStrings.FirmwareB}: {configuration.Info.Version}"
                });
            }

            // A mismatch shows the before and after versions and returns false whatever the popup
            // returns, so the configuration is not applied.
            if (sourceList.Count > 0)
            {
                await IoC.Instance.Resolve<IPopupService>().ConfirmChanges(ApplicaStrings.CloneMismatchingVersion, ApplicaStrings.Before, ApplicaStrings.After, sourceList, newList);
                return false;
            }
            return true;
        }

        #region Configuration
        /// <summary>
        /// Loads the configuration.
        /// </summary>
        /// <param name="configurationFilePath">The configuration file path.</param>
        public Configuration LoadConfiguration(string configurationFilePath)
        {
            var data = ConfigurationData.Load(configurationFilePath);
            // The result is null when the file gives no data.
            return data != null ? new Configuration(data, Workspace) : null;
        }

        /// <summary>
        /// Gets all configurations.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetAllConfigurations()
        {
            // Searches the shared configurations folder, if present, and each immediate subfolder
            // of the product path. All of their descendants are scanned, with .stconfiguration
            // files listed before .stclone files in each folder.
            List<string> configurations = new List<string>();
            List<string> folderPaths = new List<string>();

            if (Directory.Exists(Paths.ConfigurationsFolder))
            {
                folderPaths.Add(Paths.ConfigurationsFolder);
            }

            if (Directory.Exists(PersonalPaths.ProductPath))
            {
                folderPaths.AddRange(Directory.GetDirectories(PersonalPaths.ProductPath));
            }

            foreach (string folderPath in folderPaths)
            {
                List<string> pattern = new List<string>();
                pattern.AddRange(Directory.GetFiles(folderPath, "*.stconfiguration", SearchOption.AllDirectories));
                pattern.AddRange(Directory.GetFiles(folderPath, "*.stclone", SearchOption.AllDirectories));
                configurations.AddRange(pattern);
            }

            return configurations;
        }

        /// <summary>
        /// Saves the local configuration.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public string SaveLocalConfiguration(Configuration configuration)
        {
            // Null or NoConfiguration gives null without touching the disk. For example, a clone
            // named "Site1" is saved as "Site1.stclone".
            if (configuration == null || configuration == WorkspaceManagerViewModel.NoConfiguration)
            {
                return null;
            }
            string filePath = PathUtils.Combine(PersonalPaths.ConfigurationsFolder, $"{configuration.Name}{(configuration.Type == ConfigurationType.Clone ? ".stclone" : ".stconfiguration")}");

            if (!Directory.Exists(PersonalPaths.ConfigurationsFolder))
            {
                Directory.CreateDirectory(PersonalPaths.ConfigurationsFolder);
            }

            var data = Workspace.ExportConfiguration(configuration);
            // The cast and the save are both inside the try, so any failure of either is reported
            // as a null path.
            try
            {
                ((SecuredData<ConfigurationData>)data).Save(filePath, true);
            }
            catch
            {
                return null;
            }
            return filePath;
        }

        /// <summary>
        /// Ask user to save cloud configuration.
        /// </summary>
        /// <param name="configurationName">Name of the configuration.</param>
        public void SaveCloudConfigurationRequest(string configurationName)
        {
            // Only the .stconfiguration name is checked, which matches the file type that
            // SaveCloudConfigurationSilent writes. Answering No cancels before anything is saved.
            string fileName = $"{configurationName}.stconfiguration";
            if (File.Exists(PathUtils.Combine(PersonalPaths.ConfigurationsFolder, fileName)))
            {
                var userResult = DialogService.ShowMessage(new DialogMessageSettings($"{string.Format(ApplicaStrings.LocalConfigurationAlreadyExist, CommissioningStrings.Configuration.ToLower(), configurationName)}{Environment.NewLine}{ApplicaStrings.ReplaceRequest}", null, DialogMessageType.Question, DialogButton.YesNo));
                if (userResult == DialogResult.No) { return; }

            }

            LoadingOperation op = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Saving, 0, -1);
            // The save and its result message run inside the loading operation instead of on the
            // caller.
            LoadingService.ExecuteOperationAsync(op, () =>
            {
                bool saved = SaveCloudConfigurationSilent(configurationName);
                DialogService.ShowMessageAsync(new DialogMessageSettings(saved ? ApplicaStrings.Saved : ApplicaStrings.SavingFailed, null, DialogMessageType.Warning, DialogButton.OK), 2000);
            });
        }

        /// <summary>
        /// Saves the cloud configuration.
        /// </summary>
        /// <param name="configurationName">Name of the configuration.</param>
        public bool SaveCloudConfigurationSilent(string configurationName)
        {
            // An empty personal configuration without info is filled with the active profile's
            // values. Saving it reuses SaveLocalConfiguration, so success means a path came back.
            var configuration = new Configuration(new ConfigurationData(configurationName) { Type = ConfigurationType.Personnal, Parameters = Enumerable.Empty<ParameterData>().ToArray(), Info = null }, Workspace);
            CopyValuesToConfiguration(configuration, ActiveProfile.Parameters);

            string path = SaveLocalConfiguration(configuration);
            return path != null;
        }

        /// <summary>
        /// Saves the clone configuration.
        /// </summary>
        /// <param name="path">The path.</param>
        public void SaveCloneConfiguration(string path)
        {
            var parameters = SaveCloneableParameters();
            // Any cloneable parameter with an empty value stops the clone. With no cloneable
            // parameters at all, Any is false and the length check below reports instead.
            if (parameters.Any(p => string.IsNullOrEmpty(p.Value)))
            {
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.UnableToReadParametersRetry, ComponentsStrings.Error, DialogMessageType.Exclamation, DialogButton.OK));
                return;
            }
            if (parameters.Length == 0)
            {
                DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.Error}:{CommissioningStrings.NoCloneableParametersFound}");
                DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.NoCloneableParametersFound, ComponentsStrings.Error, DialogMessageType.Exclamation, DialogButton.OK));
                return;
            }

            // The following steps work on ActiveConfiguration. Versions are stamped before saving,
            // so the saved clone records the bootloader and firmware it was read from.
            AddConfiguration(path, parameters, null, ConfigurationType.Clone);

            UpdateClonedConfigurationBootAndFirmware(ActiveConfiguration);

            string savePath = SaveLocalConfiguration(ActiveConfiguration);

            // Skips the saved or failed message when the active configuration is NoConfiguration.
            if (ActiveConfiguration == WorkspaceManagerViewModel.NoConfiguration)
            {
                return;
            }

            DialogService.ShowMessageAsync(new DialogMessageSettings(string.IsNullOrWhiteSpace(savePath) ? ApplicaStrings.SavingFailed : ApplicaStrings.Saved, null, DialogMessageType.Warning, DialogButton.OK), 2000);
        }

        /// <summary>
        /// Gets the cloneable parameters of the active profile with the values read from the device.
        /// </summary>
        private ParameterData[] SaveCloneableParameters()
        {
            // Values are taken as they are currently held in the active profile.
            return ActiveProfile.Parameters.Where(p => p.HasAttribute(ParameterAttributes.CLONEABLE))
                .Select(p => new ParameterData(p.Name) { DataKind = p.DataKind, Value = p.Value }).ToArray();
        }

        /// <summary>
        /// Records in the cloned configuration the bootloader and firmware versions of the device it was read from.
        /// </summary>
        private void UpdateClonedConfigurationBootAndFirmware(Configuration configuration)
        {
            // With no device info, both versions are set to null.
            configuration.Info.BootloaderVersion = DeviceInfo?.BootloaderVersion;
            configuration.Info.FirmwareVersion = DeviceInfo?.FirmwareVersion;
        }

        /// <summary>
        /// Deletes the local configuration.
        /// </summary>
        /// <param name="localConfigurationFilePath">The local configuration file path.</param>
        public bool DeleteLocalConfiguration(string localConfigurationFilePath)
        {
            try
            {
                // Any exception from the delete gives false instead of propagating.
                File.Delete(localConfigurationFilePath);
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Configurations the manager applying value.
        /// </summary>
        private void ConfigurationManager_ApplyingValue(object sender, Commissioning.BusinessModels.ConfigurationManager.ApplyingValueEventArgs e)
        {
            // This handler is attached during generation only while no connection is alive. Each
            // applied value is stored in its parameter and pushed to the watch, so the display
            // follows the edit without a device.
            e.Parameter.ValueUnion = e.ValueUnion;
            e.Parameter.UpdateWatchValue();
        }

        /// <summary>
        /// Converte o string hex em arrays de bytes.
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        internal static byte[] StringToByteArray(string hex)
        {
            // Reads the hex two characters at a time and reverses the byte order. For example,
            // "0A1B" gives 0x1B, 0x0A. The string must have an even length, or the last Substring
            // throws.
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).Reverse().ToArray();
        }

        #region CodeGeneratorConverter
        /// <summary>
        /// Converts to legacy information.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="protocolNumber">The protocol number.</param>
        /// <param name="bmsExtension">The BMS extension.</param>
        /// <returns>
        /// Legacy information.
        /// </returns>
        internal static ObvaVex.Targeting.ParameterLayoutInfo GetLegacyInfo(SVVariable variable, byte protocolNumber, byte bmsExtension)
        {
            // The offset starts as the variable index. Dimension is rounded up to whole 16-bit
            // units: 20 gives 1 + 1 = 2, and 32 gives 2.
            var newApp = new ParameterLayoutInfo();
            newApp.Name = variable.Name;
            newApp.Offset = (uint)variable.Index;

            switch (variable.Type)
            {
                case SVVarType.Integer8:
                case SVVarType.Bit:
                    newApp.Kind = 1;
                    newApp.Bit = (uint)variable.BitPosition;
                    break;
                case SVVarType.Temperature:
                    newApp.Kind = 3;
                    newApp.Factor = 0.1f;
                    newApp.Increment = 0;
                    // Temperature variables get factor 0.1 and keep their unshifted offset.
                    newApp.Dimension = variable.Dimension / 16 + (variable.Dimension % 16 == 0 ? 0 : 1);
                    break;
                case SVVarType.UInteger16:
                    newApp.Kind = 3;
                    newApp.Dimension = variable.Dimension / 16 + (variable.Dimension % 16 == 0 ? 0 : 1);
                    // Only UInteger16 offsets are shifted. Protocols 3 or 5 add 128 for extension
                    // 0 and 208 for extension 1. Protocols 30 or 50 always add 5001. Protocol 33
                    // adds 128 or 5001. Any other combination leaves the index. For example, index
                    // 10 with protocol 33 and extension 1 gives 5011.
                    switch (protocolNumber)
                    {
                        case 3:
                        case 5:
                            {
                                switch (bmsExtension)
                                {
                                    case 0:
                                        newApp.Offset = (UInt32)(newApp.Offset + 128);
                                        break;
                                    case 1:
                                        newApp.Offset = (UInt32)(newApp.Offset + 208);
                                        break;
                                }
                            }
                            break;
                        case 30:
                        case 50:
                            {
                                newApp.Offset = (UInt32)(newApp.Offset + 5001);
                            }
                            break;
                        case 33:
                            {
                                switch (bmsExtension)
                                {
                                    case 0:
                                        newApp.Offset = (UInt32)(newApp.Offset + 128);
                                        break;
                                    case 1:
                                        newApp.Offset = (UInt32)(newApp.Offset + 5001);
                                        break;
                                }
                            }
                            break;
                    }
                    break;
                default:
                    // Unsupported variable types give null, as GetInfo does, so both converters
                    // skip the same types.
                    return null;
            }
            return newApp;
        }

        /// <summary>
        /// Converts to information.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <returns>
        /// Parameter information.
        /// </returns>
        internal static ObvaVex.Targeting.ParameterInfo GetInfo(SVVariable variable)
        {
            var info = new ParameterInfo();
            info.Name = variable.Name;
            info.ReadOnly = variable.RW == SVVarRW.ReadOnly;
            // A named reference replaces the numeric limit. Otherwise Temperature values are
            // scaled by 0.1: a Max of 250 gives "25". The string uses the current culture.
            info.Max = string.IsNullOrWhiteSpace(variable.MaxRifName) ? (variable.Max * (variable.Type == SVVarType.Temperature ? 0.1f : 1)).ToString() : variable.MaxRifName;
            info.Min = string.IsNullOrWhiteSpace(variable.MinRifName) ? (variable.Min * (variable.Type == SVVarType.Temperature ? 0.1f : 1)).ToString() : variable.MinRifName;
            info.DefaultValue = (variable.Default * (variable.Type == SVVarType.Temperature ? 0.1f : 1)).ToString();
            // Every variable gets the same base attribute, and Bit variables get one more flag
            // added.
            info.Attributes = 1024u;

            if (variable.Type == SVVarType.Bit)
            {
                info.Attributes |= 16384u;
            }

            // A custom category overrides the numbered one. Numbers outside 1 to 61 leave
            // TagsString unset.
            if (string.IsNullOrWhiteSpace(variable.CustomCategory))
            {
                switch (variable.Category)
                {
                    case 1: info.TagsString = "General"; break;
                    case 2:	info.TagsString = "Commands"; break;
                    case 3:	info.TagsString = "Alarm and digital inputs configuration"; break;
                    case 4:	info.TagsString = "Configuration parameters"; break;
                    case 5:	info.TagsString = "Fan parameters"; break;
                    case 6:	info.TagsString = "Probe parameters"; break;
                    case 7:	info.TagsString = "Compressor/solenoid parameters"; break;
                    case 8:	info.TagsString = "Alarms"; break;
                    case 9:	info.TagsString = "Outputs"; break;
                    case 10: info.TagsString = "Inputs"; break;
                    case 11: info.TagsString = "Time bands"; break;
                    case 12: info.TagsString = "Analog inputs offset and set point"; break;
                    case 13: info.TagsString = "Digital inputs status"; break;
                    case 14: info.TagsString = "System status"; break;
                    case 15: info.TagsString = "Main parameters"; break;
                    case 16: info.TagsString = "Regulation parameters"; break;
                    case 17: info.TagsString = "RTC parameters"; break;
                    case 18: info.TagsString = "Service tools"; break;
                    case 19: info.TagsString = "Nominal loads power"; break;
                    case 20: info.TagsString = "Valve parameters"; break;
                    case 21: info.TagsString = "Setpoint parameters"; break;
                    case 22: info.TagsString = "Plant power and TA calibration"; break;
                    case 23: info.TagsString = "Enabling loads shedding"; break;
                    case 24: info.TagsString = "Shedding priority"; break;
                    case 25: info.TagsString = "Enabling loads through light sensor"; break;
                    case 26: info.TagsString = "Enabling loads at STANDARD time bands"; break;
                    case 27: info.TagsString = "Enabling loads at SPECIAL time bands"; break;
                    case 28: info.TagsString = "Enabling loads out of time bands (from DI n.6)"; break;
                    case 29: info.TagsString = "Duty cycle function"; break;
                    case 30: info.TagsString = "Minimum OFF time"; break;
                    case 31: info.TagsString = "Maximum OFF time"; break;
                    case 32: info.TagsString = "Minimum ON time"; break;
                    case 33: info.TagsString = "Rate bands"; break;
                    case 34: info.TagsString = "Counters"; break;
                    case 35: info.TagsString = "Safety parameters"; break;
                    case 36: info.TagsString = "Defrost parameters"; break;
                    case 37: info.TagsString = "HACCP"; break;
                    case 38: info.TagsString = "pLAN/tLAN parameters"; break;
                    case 39: info.TagsString = "pLAN/tLAN parameters"; break;
                    case 40: info.TagsString = "Outside alarm"; break;
                    case 41: info.TagsString = "HACCP alarm"; break;
                    case 42: info.TagsString = "Hardware alarm"; break;
                    case 43: info.TagsString = "Compressor alarm"; break;
                    case 44: info.TagsString = "Defrost alarm"; break;
                    case 45: info.TagsString = "Pressure alarm"; break;
                    case 46: info.TagsString = "Temperature alarm"; break;
                    case 47: info.TagsString = "Connection alarm"; break;
                    case 48: info.TagsString = "Fan alarm"; break;
                    case 49: info.TagsString = "Circuit alarm"; break;
                    case 50: info.TagsString = "EEV alarm"; break;
                    case 51: info.TagsString = "Maintenance alarm"; break;
                    case 52: info.TagsString = "Humidity alarm"; break;
                    case 53: info.TagsString = "Humidifier alarm"; break;
                    case 54: info.TagsString = "Consumption alarm"; break;
                    case 55: info.TagsString = "Other"; break;
                    case 56: info.TagsString = "Log"; break;
                    case 57: info.TagsString = "Defrost scheduling"; break;
                    case 58: info.TagsString = "EEV-configuration"; break;
                    case 59: info.TagsString = "EEV-setpoint"; break;
                    case 60: info.TagsString = "EEV-alarms"; break;
                    case 61: info.TagsString = "EEV-other"; break;
                }
            }
            else
            {
                info.TagsString = variable.CustomCategory;
            }

            // A custom unit overrides the numbered one, and unknown numbers give an empty symbol.
            if (string.IsNullOrWhiteSpace(variable.CustomUnit))
            {
                switch (variable.Unit)
                {
                    case 1: info.UomSymbol = "C"; break;
                    case 2: info.UomSymbol = "C/F"; break;
                    case 3: info.UomSymbol = "Pa"; break;
                    case 4: info.UomSymbol = "V"; break;
                    case 5: info.UomSymbol = "bar"; break;
                    case 6: info.UomSymbol = "hour"; break;
                    case 7: info.UomSymbol = "min"; break;
                    case 8: info.UomSymbol = "sec"; break;
                    case 9: info.UomSymbol = "ppm"; break;
                    case 10: info.UomSymbol = "num"; break;
                    case 11: info.UomSymbol = "day"; break;
                    case 12: info.UomSymbol = "month"; break;
                    case 13: info.UomSymbol = "year"; break;
                    case 14: info.UomSymbol = "%"; break;
                    case 15: info.UomSymbol = "Kg / h"; break;
                    case 16: info.UomSymbol = "uS / cm"; break;
                    case 17: info.UomSymbol = "% Rh"; break;
                    case 18: info.UomSymbol = "% Rh - %"; break;
                    case 19: info.UomSymbol = "bar / PSI"; break;
                    case 20: info.UomSymbol = "ms"; break;
                    case 21: info.UomSymbol = "% Rh – C"; break;
                    case 22: info.UomSymbol = "% -C / F"; break;
                    case 23: info.UomSymbol = "RPM / 30"; break;
                    case 24: info.UomSymbol = "A"; break;
                    case 25: info.UomSymbol = "% -C"; break;
                    case 26: info.UomSymbol = "°C / °F / barg"; break;
                    case 27: info.UomSymbol = "barg"; break;
                    case 28: info.UomSymbol = "K"; break;
                    case 29: info.UomSymbol = "steps"; break;
                    default: info.UomSymbol = ""; break;
                }
            }
            else
            {
                info.UomSymbol = variable.CustomUnit;
            }

            switch (variable.Type)
            {
                case SVVarType.Integer8:
                case SVVarType.Bit:
                    info.DataKind = ObvaVex.Targeting.DataKind.UInt08_TYPE;
                    break;
                case SVVarType.Temperature:
                    info.DataKind = ObvaVex.Targeting.DataKind.SInt16_TYPE;
                    break;
                case SVVarType.UInteger16:
                    // Only UInteger16 uses the Signed flag. Temperature is always signed 16-bit.
                    if (variable.Signed)
                    {
                        info.DataKind = ObvaVex.Targeting.DataKind.SInt16_TYPE;
                    }
                    else
                    {
                        info.DataKind = ObvaVex.Targeting.DataKind.UInt16_TYPE;
                    }
                    break;
                default:
                    return null;
            }
            return info;
        }
        #endregion CodeGeneratorConverter

        /// <summary>
        /// Filter row.
        /// </summary>
        private class FilterRow
        {
            /// <summary>
            /// Holds the trimmed name once it has been computed from Node. Changing Node afterwards
            /// does not change Name.
            /// </summary>
            private string name;

            /// <summary>
            /// Gets or sets the node.
            /// </summary>
            public string Node { get; set; }

            /// <summary>
            /// Gets or sets the exists flag.
            /// </summary>
            public string Exists { get; set; }

            /// <summary>
            /// Gets the trimmed parameter name of the node.
            /// </summary>
            public string Name => name ?? (name = AtviseUtilities.GetParameterTrimmedName(Node));
        }

        /// <summary>
        /// Parameter name and code pair.
        /// </summary>
        public class ParamNameCode
        {
            /// <summary>
            /// Gets or sets the name parameter.
            /// </summary>
            public Parameter ParamName { get; set; }

            /// <summary>
            /// Gets or sets the code parameter.
            /// </summary>
            public Parameter ParamCode { get; set; }
        }
    }
}
