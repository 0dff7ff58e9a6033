/*
 * Manages the device session lifecycle for the mobile workspace: renaming and password prompts for
 * Bluetooth LE, loading a workspace over NFC, Modbus, Welsalia or Pgdx, writing diagnostic
 * connection logs, and tearing the session down. Direct device reads and writes are wrapped in
 * StopMonitoring and StartMonitoring, so polling does not overlap them. Loading and disconnecting
 * run inside LoadingService operations, which carry a progress title. Close stops every manager,
 * disconnects the channel and then calls OnDisconnect, which clears the state built up by the
 * loaders. The logging methods write to LoggerTrace and PriberoLoggerTrace, and show a blocking
 * popup when verbose mode is on.
 */
using ObvaVex;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Welsalia;
using ObvaVex.Commissioning.Mobile.DataModels.NFC;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Pgdx;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.DataLogs;
using ObvaVex.Utils;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Constants = ObvaVex.Commissioning.Mobile.Resources.Constants;
using LoggerTrace = ObvaVex.Commissioning.Mobile.Utils.LoggerTrace;
using PriberoLoggerTrace = ObvaVex.Commissioning.Utils.DebugLogsUtils;
using ObvaVex.Commissioning.Extensions;
using ObvaVex.Targeting.Workspace;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        #region Commands

        /// <summary>
        /// Renames the connected Bluetooth LE device and returns true only if the channel accepted
        /// the new name. Monitoring is stopped for the whole operation and restarted in finally,
        /// even when an exception is thrown.
        /// </summary>
        public bool SetBleName(string name)
        {
            var isBleNameChanged = false;
            try
            {
                // Pausing monitoring keeps polling traffic off the channel while the rename
                // command is sent.
                StopMonitoring();

                // Any channel other than CommChannelBluetoothLE gives null here, and null compared
                // with true is false, so the name stays unchanged.
                isBleNameChanged = (Channel as CommChannelBluetoothLE)?.SetDeviceName(name) == true;

                if (isBleNameChanged)
                {
                    BleDeviceName = name;
                    // The cloud record is keyed by the serial number read as hexadecimal, e.g.
                    // "1A" becomes 26. The call blocks on Result. An exception here still returns
                    // true, because the flag is already set.
                    using var response = WelsaliaAPI.PatchDevice(Convert.ToUInt64(DeviceInfo.SerialNumber, 16), BleDeviceName).Result;
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        // If the cloud update is not answered with 200 OK, the rename is saved as
                        // an INI file in the log queue directory. The file name holds the UTC
                        // timestamp and the serial number, so each failed attempt gets its own
                        // file.
                        var filePath = PathUtils.Combine(CommissioningConstants.LogQueueDirectory, $"{DateTime.UtcNow:yyyy-MM-dd-HH.mm.ss.fff}_0x{DeviceInfo.SerialNumber}.ini");
                        var iniFile = new INIFile() { Encoding = Encoding.UTF8 };
                        iniFile.Add("HEADER");
                        iniFile.Add("HEADER", "DeviceUUID", DeviceInfo.SerialNumber);
                        iniFile.Add("HEADER", "DeviceName", name);
                        iniFile.Save(filePath);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                StartMonitoring();
            }

            return isBleNameChanged;
        }

        /// <summary>
        /// Sets the BLE password.
        /// </summary>
        /// <param name="action">The action to invoke when the password is set by user.</param>
        /// <returns>bool, supports null values.</returns>
        public bool? SetBlePassword(Func<string, bool> action)
        {
            // A null callback returns false at once, without showing a prompt.
            if (action == null)
            {
                return false;
            }

            string newPassword = null;
            do
            {
                // Asks the user for a password. A null result means the dialog was cancelled, and
                // that ends the loop with false.
                newPassword = DialogService.RequestInput(new DialogInputSettings(
                    ApplicaStrings.InsertBluetoothPasswordRequest,
                    ApplicaStrings.Bluetooth));

                if (newPassword == null)
                {
                    return false;
                }

                // The rule counts UTF-8 bytes, not characters. "abcdefgh" is 8 bytes and is
                // accepted, while "abcdefgé" is 9 bytes and is rejected. The callback's result is
                // returned as is.
                if (Encoding.UTF8.GetBytes(newPassword).Length == 8)
                {
                    return action.Invoke(newPassword);
                }

                // On a wrong length, the required size is shown as an error and the prompt opens
                // again.
                DialogService.ShowMessage(new DialogMessageSettings(string.Format(ApplicaStrings.PasswordMustBeOfNCharacters, 8), ApplicaStrings.Bluetooth, DialogMessageType.Error, DialogButton.OK));

            } while (newPassword != null);
            return null;
        }

        /// <summary>
        /// Runs parameter processing again on the current workspace configuration, passing null as
        /// the first argument, so the visible parameter set is rebuilt.
        /// </summary>
        public void UpdateVisibleParameters()
        {
            ProcessParametersOperation(null, WorkspaceContext.Configuration);
        }

        /// <summary>
        /// Ends the session inside a "Disconnecting" loading operation. The closing flag is set for
        /// the duration and is cleared in finally, even if teardown throws.
        /// </summary>
        public async Task Close(bool navigate = true)
        {
            closing = true;
            LoadingOperation loadingOperation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Disconnecting);
            await LoadingService.ExecuteOperationAsync(loadingOperation, () =>
            {
                try
                {
                    // Monitoring is stopped before the channel is disconnected, so no poll runs on
                    // a channel that is closing.
                    LegacyManager?.ModbusManager?.StopMonitoring();
                    if (LegacyManager?.ModbusMaster?.Transport != null)
                    {
                        // The write handler is removed, and LastModbusWriteExecutedTime is stamped
                        // with the current local time.
                        LegacyManager.ModbusMaster.Transport.WriteExecuted -= Transport_WriteExecuted;
                        LastModbusWriteExecutedTime = DateTime.Now;
                    }

                    HttpManager?.StopMonitoring();
                    NfcManager?.Clear();

                    TargetsManager?.ClearTargets();

                    // The channel is disconnected only after every manager has stopped. After
                    // that, OnDisconnect resets the workspace state.
                    Channel?.Disconnect();
                    OnDisconnect(navigate);
                }
                finally
                {
                    closing = false;
                }
            });
        }

        /// <summary>
        /// Clears all per-device state that the loaders set: channel, device info, names, wizards,
        /// serial number, slave response and device type. Then it unloads the conversion and
        /// multistate services and raises Disconnected.
        /// </summary>
        private void OnDisconnect(bool navigate = true)
        {
            CloseWorkspace();
            UIBackgroundColor = null;
            UnsupportedDataTypes = null;
            DeviceInfo = null;
            DataLoaded = false;
            LogsChecked = false;
            Channel = null;
            LegacyTarget = false;
            LegacyAlarmsName = null;
            CommunicationStatus?.UpdateStatus(string.Empty);
            IsKeepAliveActive = false;
            PgdxDeviceName = null;
            WelsaliaPlant = null;
            WelsaliaDeviceName = null;
            BleDeviceName = null;
            MenuTitle = null;
            MenuSubTitle = null;
            Wizard = null;
            ErrorWizard = null;
            CurrentSerialNumber = 0;
            CurrentSlaveIdResponse = null;
            // Setting the type back to NONE allows PCO detection in
            // GetCurrentDeviceTypeFromSlaveIdResponse to run again on the next connection.
            ConnectedDeviceType = DeviceType.NONE;
            ISAIConversionService.Unload();
            IoC.Instance.Resolve<MultistateService>().Unload();
            Disconnected?.Invoke(this, null);

            // The landing view is shown only when navigate is true, so a caller can disconnect
            // without leaving the current page.
            if (navigate)
            {
                LandingViewModelFactory?.Invoke()?.Appear();
            }

            // The diagnostic trace is saved last, after the state has been cleared.
            PriberoLoggerTrace.Save();
        }
        #endregion

        #region Data Presentation
        /// <summary>
        /// Returns true only if data support is on, a device is connected, the connection is not
        /// NFC, and the data INI file exists with at least one visible section.
        /// </summary>
        public bool ShouldShowDataForCurrentDevice()
        {
            if (ApplicationConstants.DataSupport &&
                DeviceInfo != null &&
                ConnectionType != ConnectionType.nfc &&
                File.Exists(PathUtils.Combine(Paths.DataPresentationFolder, Constants.DATA_INI_FILE_NAME)))
            {
                var file = new INIFile(PathUtils.Combine(Paths.DataPresentationFolder, Constants.DATA_INI_FILE_NAME)) { Encoding = Encoding.UTF8 };

                // A section counts as visible unless its IsHidden key, matched in any letter case,
                // parses as true. "True" hides the section. A missing key gives null, and a value
                // like "yes" does not parse, so both leave the section visible.
                return file.Sections.Count() > 0 &&
                       file.Sections.Any(s =>
                       {
                           var isHiddenValue = file[s].FirstOrDefault(k => k.Item1.ToLower() == "ishidden")?.Item2;
                           return !bool.TryParse(isHiddenValue, out bool isHidden) || !isHidden;
                       });
            }

            return false;
        }

        #endregion
        #region Connection Status

        /// <summary>
        /// Writes the NFC header to the connection log. In verbose mode it also shows a blocking
        /// popup that lists every property of the four header parts.
        /// </summary>
        public void LogNfcHeader(NFCHeader nfcHeader)
        {
            if (nfcHeader != null)
            {
                // The OV_ lines fall back to the plain OEM id and machine code when OvOEMId is not
                // valid. The serial number is printed as 16 hex digits.
                LoggerTrace.Write(new[]
                    {
                    "-------------------- connection info - NFC Header --------------------",
                    "MachineCode = " + nfcHeader.OEMInfoHeader.MachineCode,
                    "OV_MachineCode = " + (nfcHeader.OEMInfoHeader.OvOEMId.IsValid() ? nfcHeader.OEMInfoHeader.OvMachineCode : nfcHeader.OEMInfoHeader.MachineCode),
                    "OemField1 = " + nfcHeader.OEMInfoHeader.OEMField1,
                    "OemField2 = " + nfcHeader.OEMInfoHeader.OEMField2,
                    "OemField3 = " + nfcHeader.OEMInfoHeader.OEMField3,
                    $"OemId = {nfcHeader.OEMInfoHeader.OEMId}",
                    $"OV_OemID = {(nfcHeader.OEMInfoHeader.OvOEMId.IsValid() ? nfcHeader.OEMInfoHeader.OvOEMId : nfcHeader.OEMInfoHeader.OEMId)}",
                    $"ProductionDate = {nfcHeader.OEMInfoHeader.OEMProductionDate.FromDeviceTime()}",
                    "FirmwareVersion = " + CommMasterTypes.DevVer.Format(nfcHeader.DeviceInfoNfcHeader.FirmwareVersion),
                    "BootloaderVersion = " + CommMasterTypes.DevVer.Format(nfcHeader.DeviceInfoNfcHeader.BootloaderVersion),
                    "SerialNumber = " + $"{nfcHeader.DeviceInfoNfcHeader.SerialNumber:X16}",
                    "ProjectVersion = " + nfcHeader.StoneNfcHeader.ProjectVersion,
                    "---------- ---------- ---------- ---------- ---------- ----------"
                });

                // These four header objects are read by reflection to build the verbose popup.
                var options = new object[] { nfcHeader.GeneralNfcHeader, nfcHeader.StoneNfcHeader, nfcHeader.OEMInfoHeader, nfcHeader.DeviceInfoNfcHeader };

                if (IsVerboseEnabled)
                {
                    // The Select runs only while this popup text is built, so the
                    // PriberoLoggerTrace line for each part is written only in verbose mode. The
                    // call waits until the popup is closed.
                    IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(string.Join(Environment.NewLine, options.Select(option =>
                    {
                        var valuesStr = string.Join(Environment.NewLine, option.GetType().GetProperties().Select(p =>
                        {
                            var pValue = p.GetValue(option);

                            if (pValue is byte[])
                            {
                                // Byte arrays are shown as spaced hex pairs, e.g. bytes 0x0A and
                                // 0xFF become "0A FF".
                                pValue = string.Join(" ", (pValue as byte[]).Select(x => $"{x:X2}"));
                            }

                            // Structural properties are filtered out by name and return null, and
                            // string.Join turns null into an empty string. The separators remain,
                            // though.
                            if (p.Name != "Lenght" && p.Name != "Type" && p.Name != "Version" && p.Name != "Payload" && p.Name != "SectionType")
                            {
                                return $"{p.Name}: {pValue}{Environment.NewLine}";
                            }
                            return null;
                        }));
                        var finalResult = option.GetType().Name + Environment.NewLine + "---------------" + Environment.NewLine + Environment.NewLine + valuesStr + Environment.NewLine + "---------------" + Environment.NewLine + Environment.NewLine;
                        PriberoLoggerTrace.WriteLine($"[{DateTime.UtcNow}] Diagnosis: device info:{finalResult}");
                        return finalResult;
                    })), "Diagnosis: device info", DialogMessageType.Error, DialogButton.OK)).GetAwaiter().GetResult();
                }
            }
            else
            {
                LoggerTrace.Write(new[]
                           {
                    "-------------------- connection info - NFC Header --------------------",
                    "nfcHeader is null",
                    "---------- ---------- ---------- ---------- ---------- ----------"
                });
            }
        }

        /// <summary>
        /// Logs the Modbus report slave ID response. The raw bytes and a summary are always traced,
        /// and a popup is shown only in verbose mode.
        /// </summary>
        public void LogSlaveResponse(ModbusReportSlaveResponse slaveIdResponse)
        {
            if (slaveIdResponse != null)
            {
                LoggerTrace.Write(new[]
                   {
                    "-------------------- connection info - Slave Response --------------------",
                    string.Join(" ", slaveIdResponse?.Data.NetworkBytes.Select(x => $"{x:X2}")),
                    "---------- ---------- ---------- ---------- ---------- ----------"
                });

                // The summary starts with the basic identity fields, and the name and value of
                // every optional section are appended after it.
                var valuesStr = Environment.NewLine + Environment.NewLine + "BASIC INFO" +
                                $"{Environment.NewLine}{"MachineType"}:{slaveIdResponse.Data.MachineType}" +
                                $"{Environment.NewLine}{"FWRelease"}:{slaveIdResponse.Data.FWRelease}" +
                                $"{Environment.NewLine}{"HWCode"}:{slaveIdResponse.Data.HWCode}" +
                                $"{Environment.NewLine}{"ApplicationCode"}:{slaveIdResponse.Data.ApplicationCode}" +
                                $"{Environment.NewLine}{"ApplicationRelease"}:{slaveIdResponse.Data.ApplicationRelease}{Environment.NewLine}{Environment.NewLine}";

                valuesStr += string.Join(Environment.NewLine, slaveIdResponse.Data.OptionalSections.Select(option =>
                {
                    // Each optional section lists its properties by reflection, with the same hex
                    // formatting and name filter used for the NFC header.
                    string propValues = string.Join(string.Empty, option.GetType().GetProperties().Select(p =>
                    {
                        var pValue = p.GetValue(option);

                        if (pValue is byte[])
                        {
                            pValue = string.Join(" ", (pValue as byte[]).Select(x => $"{x:X2}"));
                        }

                        if (p.Name != "Lenght" && p.Name != "Type" && p.Name != "Version" && p.Name != "Payload" && p.Name != "SectionType")
                        {
                            return $"{Environment.NewLine}{p.Name}: {pValue}";
                        }

                        return null;
                    }));
                    return option.GetType().Name.ToUpper() + propValues + Environment.NewLine;
                }));

                // Unlike the NFC header, this text is written to PriberoLoggerTrace whether or not
                // verbose mode is on.
                PriberoLoggerTrace.WriteLine($"[{DateTime.UtcNow}] Diagnosis: device info:{valuesStr}");

                if (IsVerboseEnabled)
                {
                    IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(valuesStr, "Diagnosis: device info", DialogMessageType.Error, DialogButton.OK)).GetAwaiter().GetResult();
                }
            }
            else
            {
                LoggerTrace.Write(new[]
                   {
                    "-------------------- connection info - Slave Response --------------------",
                    "slaveIdResponse is null",
                    "---------- ---------- ---------- ---------- ---------- ----------"
                });

                // A null response is recorded as "Cmd 17 = null" in the trace, and also in a
                // dialog in verbose mode.
                PriberoLoggerTrace.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:Cmd 17 = null");

                if (IsVerboseEnabled)
                {
                    DialogService.ShowMessage(new DialogMessageSettings($"Cmd 17 = null", CommissioningStrings.DiagnosisInfo, DialogMessageType.Error, DialogButton.OK));
                }
            }
        }

        /// <summary>
        /// Logs a remote connection. Only a fixed block goes to LoggerTrace. The parameter values
        /// are traced and shown in a blocking popup only in verbose mode.
        /// </summary>
        public void LogRemoteConnection(string oemID, string projectGUID, string version, string machineCode, string plant, string device)
        {
            LoggerTrace.Write(new[]
                    {
                    "-------------------- connection info - REMOTE --------------------",
                    " to be added",
                    "---------- ---------- ---------- ---------- ---------- ----------"
                });

            if (IsVerboseEnabled)
            {
                var valuesStr = Environment.NewLine + "oemID: " + oemID + Environment.NewLine + "projectGUID: " + projectGUID + Environment.NewLine + "version: " + version + Environment.NewLine + "machineCode: " + machineCode + Environment.NewLine + "plant: " + plant + Environment.NewLine + "device: " + device;

                PriberoLoggerTrace.WriteLine($"[{DateTime.UtcNow}] Diagnosis: device info:{valuesStr}");
                IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(valuesStr, "Diagnosis: device info", DialogMessageType.Error, DialogButton.OK)).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Logs service connection lines. Because of params, serviceData is null only when a caller
        /// passes null explicitly, and an empty call gives an empty array.
        /// </summary>
        public void LogServiceConnection(params string[] serviceData)
        {
            if (serviceData != null)
            {
                if (IsVerboseEnabled)
                {
                    PriberoLoggerTrace.WriteLine($"[{DateTime.UtcNow}] Diagnosis: device info:{string.Join(Environment.NewLine, serviceData)}");
                    IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(string.Join(Environment.NewLine, serviceData), "Diagnosis: device info", DialogMessageType.Error, DialogButton.OK)).GetAwaiter().GetResult();
                }

                // The lines are written to the trace whether or not verbose mode is on. In verbose
                // mode they are also shown first in a blocking popup.
                Utils.LoggerTrace.Write(serviceData);
            }
            else
            {
                LoggerTrace.Write(new[]
                    {
                    "-------------------- connection info - Service --------------------",
                    "serviceData is null",
                    "---------- ---------- ---------- ---------- ---------- ----------"
                });
            }
        }
        #endregion

        #region NFC
        /// <summary>
        /// Logs the header, then runs InitAsync inside a loading operation titled as step 1 of 2,
        /// and returns its result.
        /// </summary>
        public async Task<bool> LoadWorkspaceNFC(NFCHeader nfcHeader)
        {
            LogNfcHeader(nfcHeader);
            LoadingOperation operation = new LoadingOperation(
                CommissioningStrings.CheckingCloudContent,
                string.Format(CommissioningStrings.LoadWorkspaceTitle, 1, 2));

            return await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                return await InitAsync(nfcHeader, operation);
            });
        }

        #endregion

        #region Modbus
        /// <summary>
        /// Gets the report slave identifier.
        /// </summary>
        /// <param name="channel">The created channel to communicate with the device.</param>
        /// <param name="modbusNode">The Modbus node.</param>
        /// <returns>ReportSlaveIDResponse.</returns>
        public ModbusReportSlaveResponse GetReportSlaveID(ICommChannel channel, byte modbusNode)
        {
            // Channel and the alive flag are set before the query, so the workspace has the new
            // channel when the slave ID is requested.
            Channel = channel;
            IsConnectionAlive = true;

            // The response is stored before classification, because
            // GetCurrentDeviceTypeFromSlaveIdResponse reads CurrentSlaveIdResponse.
            CurrentSlaveIdResponse = LegacyManager.GetReportSlaveID(modbusNode);

            LogSlaveResponse(CurrentSlaveIdResponse);

            ConnectedDeviceType = GetCurrentDeviceTypeFromSlaveIdResponse(CurrentSlaveIdResponse);

            return CurrentSlaveIdResponse;
        }

        /// <summary>
        /// Reads the device clock. Returns null if the read fails or, for a target that is not
        /// legacy, if there is no CurrentTarget or Master.
        /// </summary>
        public ModbusDateTimeResponse GetTime(byte modbusNode)
        {
            ModbusDateTimeResponse modbusDateTimeResponse = null;

            // Legacy targets pause monitoring around the read and restart it in finally. Other
            // targets run the read through the master's ExectuteSafeProtoAction.
            if (LegacyTarget)
            {
                try
                {
                    StopMonitoring();

                    modbusDateTimeResponse = LegacyManager.GetDeviceDateTime(modbusNode);
                }
                catch
                {
                    // NOP
                }
                finally
                {
                    StartMonitoring();
                }
            }
            else
            {
                CurrentTarget?.Master?.ExectuteSafeProtoAction(() => modbusDateTimeResponse = LegacyManager.GetDeviceDateTime(modbusNode));
            }

            return modbusDateTimeResponse;
        }

        /// <summary>
        /// Maps the stored slave ID response to a device type. The hardware code is tried first,
        /// e.g. HWCode 525 gives BCU. Otherwise MachineType 312 gives CPCO. Otherwise, and only
        /// while ConnectedDeviceType is still NONE, a v3_pCO optional section gives PCO. Everything
        /// else, including a null response, gives UNKNOWN.
        /// </summary>
        public DeviceType GetCurrentDeviceTypeFromSlaveIdResponse(ModbusReportSlaveResponse slaveIDResponse)
        {
            if (CurrentSlaveIdResponse != null)
            {
                switch (CurrentSlaveIdResponse.Data.HWCode)
                {
                    case 434:
                        return DeviceType.ACU;
                    case 525:
                        return DeviceType.BCU;
                    case 551:
                        return DeviceType.HEOS;
                    default:
                        if (CurrentSlaveIdResponse.Data.MachineType == 312)
                        {
                            return DeviceType.CPCO;
                        }
                        else
                        if (ConnectedDeviceType == DeviceType.NONE)
                        {
                            // Once a type has been assigned, this check is skipped until
                            // OnDisconnect resets the type to NONE.
                            if (CurrentSlaveIdResponse.Data.OptionalSections.Any(option => option.SectionType == OptionalSectionType.v3_pCO))
                            {
                                return DeviceType.PCO;
                            }
                        }

                        break;
                }
            }

            return DeviceType.UNKNOWN;
        }

        /// <summary>
        /// Loads the workspace.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="useDefaultProfile">if set to <c>true</c> [use default profile].</param>
        /// <param name="useDelay">if set to <c>true</c> [use delay].</param>
        /// <param name="useCustomModbus">if set to <c>true</c> [use custom modbus].</param>
        public void LoadWorkspaceModbus(ICommChannel channel, bool useDefaultProfile, bool useDelay, bool useCustomModbus, ModbusReportSlaveResponse slaveIDResponse)
        {
            // Over Bluetooth LE, a missing slave ID response stops the load: an error is shown and
            // a close is started.
            if (slaveIDResponse == null && channel is CommChannelBluetoothLE)
            {
                PriberoLoggerTrace.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.UnableToLoadWorkspace}");
                DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error, DialogButton.OK));
                Close().ConfigureAwait(false);
                return;
            }

            Channel = channel;
            var cts = new CancellationTokenSource();
            if (Channel != null)
            {
                // The status handler is attached before loading, so connection changes during the
                // load are seen.
                Channel.ConnectionStatusChanged += Channel_ConnectionStatusChanged;
            }

            var operation = new LoadingOperation(
                CommissioningStrings.RetrieveDevInfo,
                string.Format(CommissioningStrings.LoadWorkspaceTitle, 1, 4));

            // The load runs as step 1 of 4 and is not awaited. The method returns before loading
            // completes, and any result arrives through the loading service.
            LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                await Load(cts, operation, useCustomModbus, useDefaultProfile, slaveIDResponse, useDelay);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the alarm history from a legacy device and hands it to LegacyManager. Returns null
        /// when the first page reports an error or is compressed, and then the history is not set.
        /// </summary>
        public AlarmDataLog RetrieveLegacyAlarmsHistory(LoadingOperation operation = null)
        {
            DeviceLogs deviceLogs = null;
            try
            {
                StopMonitoring();

                var remoteDateTime = LegacyManager.GetDeviceDateTime(CurrentSlaveIdResponse.SlaveAddress);

                // The log time base is the device clock: the bytes from the response frame, sliced
                // from offset 3 by the byte count, are read as characters and parsed as a date. If
                // the device gives no response, the current UTC time is used.
                deviceLogs = new DeviceLogs(
                    CurrentCommissioningInfo,
                    remoteDateTime == null ? DateTime.UtcNow : DateTime.Parse(new string(remoteDateTime?.MessageFrame.Slice(3, remoteDateTime.ByteCount).Select(b => ((char)b)).ToArray())).ToUniversalTime());

                uint lastPageSize = 0;
                // The first 40-byte read, from offset 0, carries the compression header.
                var result = HandleReadLegacyAlarmsLogData(lastPageSize, 40, null, 0, 0, CancellationToken.None);
                var exceptionMessage = result.Item1;

                if (!string.IsNullOrWhiteSpace(exceptionMessage))
                {
                    return null;
                }

                var compressionHeader = CompressionHeader.Parse(result.Item2);

                // Only logs marked as uncompressed (None) are read further. A missing header or
                // any other algorithm returns null, and finally still restarts monitoring.
                if (compressionHeader == null || compressionHeader.CompressionType != CompressionAlgorithmEnum.None)
                {
                    return null;
                }

                // Reading continues after the 40 bytes already checked, and
                // HandleReadLegacyAlarmsLogData is passed as the page reader.
                lastPageSize += 40;

                deviceLogs.RetrieveLogs(HandleReadLegacyAlarmsLogData, lastPageSize, false, 0, operation);
            }
            catch
            {
                // NOP
            }
            finally
            {
                StartMonitoring();
            }

            // If an exception occurred before deviceLogs was created, this is null, and null is
            // passed to SetAlarmsHistory.
            var alarmDataLog = deviceLogs?.Logs?.FirstOrDefault(x => x is AlarmDataLog) as AlarmDataLog;
            LegacyManager.SetAlarmsHistory(alarmDataLog);
            return alarmDataLog;
        }
        #endregion

        #region Welsalia

        /// <summary>
        /// Logs the remote parameters, creates the Welsalia HTTP manager, and records the plant and
        /// device names that OnDisconnect later clears. Each parameter is then bound to a
        /// WelsaliaWatch through the shared HTTP loader.
        /// </summary>
        public void LoadWorkspaceWelsalia(string oemID, string projectGUID, string version, string machineCode, ParameterInfo[] parametersInfo, LanguageData[] metricsLanguages, string token, string tenant, string user, string password, string plant, string device)
        {
            LogRemoteConnection(oemID, projectGUID, version, machineCode, plant, device);
            HttpManager = new WelsaliaManager(token, tenant, plant, device);
            WelsaliaDeviceName = device;
            WelsaliaPlant = plant;
            LoadWorkspaceHttp(oemID, projectGUID, version, machineCode, parametersInfo, metricsLanguages, parameterInfo => new WelsaliaWatch(HttpManager, parameterInfo), null);
        }

        #endregion

        #region Pgdx

        /// <summary>
        /// Sets up a Pgdx HTTP manager for the given address and token. Starting monitoring
        /// activates the "AppGrp" group. Stopping it deactivates the group and then logs out. Both
        /// hooks block on the API calls, and parameters are bound to PgdxWatch instances.
        /// </summary>
        public void LoadWorkspacePgdx(string oemID, string projectGUID, string version, string machineCode, ParameterInfo[] parametersInfo, LanguageData[] metricsLanguages, string token, string ip)
        {
            HttpManager = new PgdxManager(token, ip);
            HttpManager.OnStartMonitoring = () =>
            {
                var response = PgdxApi.ActivateGroup(ip, token, "AppGrp").Result;
            };
            HttpManager.OnStopMonitoring = () =>
            {
                var response = PgdxApi.DeactivateGroup(ip, token, "AppGrp").Result;
                var responseLogout = PgdxApi.Logout(ip).Result;
            };
            LoadWorkspaceHttp(oemID, projectGUID, version, machineCode, parametersInfo, metricsLanguages, parameterInfo => new PgdxWatch(HttpManager, parameterInfo), null);
        }

        #endregion
    }
}
