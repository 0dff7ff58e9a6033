/*
 * Loads a workspace from a device reached over HTTP, and manages the connected device's logs and
 * alarms. The HTTP path builds a CpcoWebManager from the IP address and reads identity fields from
 * the service text records. It then sets product paths and hands off to LoadWorkspaceHttp, which
 * fetches parameters and languages inside a loading operation and either loads the local workspace
 * or reports an error and disposes. The log members check and read logs from the device, over the
 * legacy path or the target's own check, then cache them, export stored logs to CSV and XLSX, and
 * offer them by mail. The alarm members build active and history alarm lists from parameter
 * associations and legacy alarm data.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Components.Services;
using ObvaVex.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.DataLogs;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Components;
using ObvaVex.Commissioning.Extensions;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Targeting.Workspace;
using Xamarin.Essentials;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Mobile.Services.Contracts;
using Plugin.BluetoothLE;
using static ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Commissioning.Mobile.DataModels;
using ObvaVex.Commissioning.Mobile.CpcoWeb;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        #region Local CpcoWeb Logic

        public void LoadWorkspaceCpcoWeb(string oemID, string projectGUID, string version, string machineCode, string[] parametersNames, string ip, IList<string> serviceTxt)
        {
          
            // The manager is created first because LoadWorkspaceHttp subscribes to its
            // ConnectionLost event and the watch factory passed below reads HttpManager.
            HttpManager = new CpcoWebManager(ip);
            // Firmware and bootloader versions start empty and SerialNumber is left unset on this
            // path.
            DeviceInfo = new DeviceInfoData()
            {
                FirmwareVersion = string.Empty,
                BootloaderVersion = string.Empty
            };

            // Each service text entry is read as "Key=Value" and the part after the first '=' is
            // kept, so "HWCode=12" gives "12" and "A=b=c" gives "b". Matching is by prefix, and a
            // missing key gives an empty string.
            string hwCode = serviceTxt.FirstOrDefault(s => s.StartsWith("HWCode"))?.Split('=')[1] ?? string.Empty;
            string machineType = serviceTxt.FirstOrDefault(s => s.StartsWith("MachineType"))?.Split('=')[1] ?? string.Empty;
            string firmwareVersion = serviceTxt.FirstOrDefault(s => s.StartsWith("FWRelease"))?.Split('=')[1] ?? string.Empty;

            ProjectVersion = version;

            // Packaged and personal paths get the same product key, so both resolve to folders for
            // the same OEM, project, version and machine code.
            Paths.SetProductPath(oemID, projectGUID, ProjectVersion, machineCode);
            PersonalPaths.SetProductPath(oemID, projectGUID, ProjectVersion, machineCode);

            // OemId goes through new Guid, which throws FormatException on text that is not a
            // GUID. OV_OemID uses TryParse and falls back to Guid.Empty when the record is missing
            // or malformed.
            TargetOemInfo = new OemInfo()
            {
                MachineCode = machineCode,
                OemId = new Guid(oemID),
                OV_MachineCode = serviceTxt.FirstOrDefault(s => s.StartsWith("OV_MachineCode"))?.Split('=')[1] ?? string.Empty,
                OV_OemID = Guid.TryParse(serviceTxt.FirstOrDefault(s => s.StartsWith("OV_OemId"))?.Split('=')[1], out Guid ovOemId) ? ovOemId : Guid.Empty
            };

            // No extra parameters or metric languages are passed, so only what the device returns
            // is loaded. Each parameter gets a CpcoWebWatch bound to this HttpManager.
            LoadWorkspaceHttp(oemID, projectGUID, version, machineCode, null, null, (ParameterInfo parameterInfo) => new CpcoWebWatch(HttpManager, parameterInfo), parametersNames);
        }

        public void LoadWorkspaceHttp(string oemID, string projectGUID, string version, string machineCode, ParameterInfo[] parametersInfo, LanguageData[] metricsLanguages, Func<ParameterInfo, BaseHttpWatch> createWatch, string[] filterNames)
        {
            // The subscription is made before the loading work starts, so a connection drop during
            // parameter retrieval reaches HttpManager_ConnectionLost.
            HttpManager.ConnectionLost += HttpManager_ConnectionLost;

            // The title is formatted as step 1 of 2 of the workspace load.
            LoadingOperation operation = new LoadingOperation(ObvaVex.Commissioning.Resources.CommissioningStrings.CheckingCloudContent, string.Format(ObvaVex.Commissioning.Resources.CommissioningStrings.LoadWorkspaceTitle, 1, 2), 0, -1);

            // The returned task is not awaited, so this method returns before parameters are
            // fetched and the workspace is loaded.
            LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                // Retrieve HTTP Parameters
                InitParametersValuesThreadPoolCount = 5;
                // success is combined with the language call below, so a failure of either call
                // leads to the error branch. The fetched arrays are still merged before that
                // check.
                bool success = HttpManager.GetAllParameters(out ParameterInfo[] parametersUpdate);
                List<ParameterInfo> parametersInfoList = parametersUpdate.ToList();
                // Caller-supplied parameters are appended after the device ones, and null is
                // treated as an empty array.
                parametersInfoList.AddRange(parametersInfo ?? new ParameterInfo[0]);
                ParameterInfo[] parametersInfoArray = parametersInfoList.ToArray();

                // Retrieve HTTP labels
                success &= HttpManager.GetAllLanguages(out LanguageData[] languagesInfo);
                // Extra metric languages are appended in the same way, with null treated as empty.
                LanguageData[] languagesArray = languagesInfo.Concat(metricsLanguages ?? new LanguageData[0]).ToArray();

                // Order params: first alarms and then other params
                List<ParameterInfo> pParams = parametersInfoArray.Where(p => p.Address[0] == 'P').OrderBy(p => p.Index).ToList();
                // Parameters with an Address starting with 'A' come first, sorted by Index,
                // followed by those starting with 'P', also sorted by Index. Any other prefix is
                // dropped. For example, P2 (index 2), A5 (index 5), A1 (index 1) and X3 give A1,
                // A5, P2.
                parametersInfoArray = parametersInfoArray.Where(p => p.Address[0] == 'A').OrderBy(p => p.Index).Concat(pParams).ToArray();

                // Load workspace
                if (success)
                {
                    // LoadLocal receives the ordered parameter array and the merged languages,
                    // together with the factory that creates one watch per parameter.
                    await LoadLocal(operation, parametersInfoArray, languagesArray, version, oemID, projectGUID,
                        machineCode, createWatch, filterNames);
                }
                else
                {
                    // When either HTTP call fails, the user sees an error, LoadingComplete is set
                    // to false and this workspace disposes itself.
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.CpcoWebComunicationError, DialogMessageType.Error, DialogButton.OK));

                    LoadingComplete = false;
                    this.Dispose();
                }
            });
        }

        #endregion

        #region Mobile Commissioning Logic

        /// <summary>
        /// Returns null on success, or the missing-profiles text when the workspace has no named
        /// profiles or TryAccessToProfile yields none. ActiveProfile is changed only on success.
        /// </summary>
        public string SetProfile(CancellationToken? token = null)
        {
            string[] profiles = Workspace.Profiles?.Select(p => p.Name)?.ToArray();
            if (profiles == null || !profiles.Any())
                return ApplicaStrings.MissingProfiles;
            Profile profile = TryAccessToProfile(token);
            if (profile == null)
                return ApplicaStrings.MissingProfiles;

            ActiveProfile = profile;
            return null;
        }

        /// <summary>
        /// Returns whether new logs exist on the device. When stopMonitoring is true, monitoring is
        /// paused for the check and restarted in finally, including on the early returns in the
        /// legacy branch. Those early returns skip setting LogsChecked.
        /// </summary>
        public bool CheckForNewLogs(bool stopMonitoring = true)
        {
            bool result = false;
            try
            {
                if (stopMonitoring)
                    StopMonitoring();

                if (LegacyTarget)
                {
                    try
                    {
                        // The device clock comes from the response frame: ByteCount bytes starting
                        // at offset 3, each cast to a char, parsed with DateTime.Parse and
                        // converted to UTC. With no response, the current UTC time is used
                        // instead.
                        ModbusDateTimeResponse response = LegacyManager.GetDeviceDateTime(CurrentSlaveIdResponse.SlaveAddress);
                        DeviceLogs logs = new DeviceLogs(CurrentCommissioningInfo, response != null ? DateTime.Parse(new string(response.MessageFrame.Slice(3, (int)response.ByteCount).Select(b => (char)b).ToArray())).ToUniversalTime() : DateTime.UtcNow);

                        // cpco needs compression header
                        uint readIndex = 0;
                        // Devices other than PJ start their log area with a 40-byte compression
                        // header. A read error, an unparsable header or any compression type other
                        // than None returns false. Otherwise log data is read from offset 40,
                        // while PJ devices are read from offset 0.
                        if (ConnectedDeviceType != DeviceType.PJ)
                        {
                            // read compression header
                            var (ErrorResult, Buffer) = HandleReadLegacyLogData(readIndex, 40);
                            if (!string.IsNullOrWhiteSpace(ErrorResult))
                                return false;

                            // if compression not found, stop log retrieval
                            CompressionHeader compressionHeaderInfo = CompressionHeader.Parse(Buffer);
                            if (compressionHeaderInfo == null || compressionHeaderInfo.CompressionType != CompressionAlgorithmEnum.None)
                                return false;
                            readIndex += 40;
                        }

                        // HandleReadLegacyLogData is passed as the block-reader callback, so
                        // DeviceLogs pulls data from the device starting at readIndex.
                        result = logs.CheckForNewLogs(HandleReadLegacyLogData, readIndex, out _);
                    }
                    catch
                    {
                        // Any exception on the legacy path, including a date parse failure, turns
                        // into false.
                        result = false;
                    }
                }
                else
                {
                    // Non-legacy targets need both a target and commissioning info. If either is
                    // missing, the result is false without contacting the target.
                    result = CurrentTarget != null && CurrentCommissioningInfo != null && CurrentTarget.CheckForLogUpdates(CurrentCommissioningInfo);
                }
            }
            catch { }
            finally
            {
                if (stopMonitoring)
                    StartMonitoring();
            }

            // This runs after finally for every path that does not return inside the try block,
            // including the one where the outer catch swallowed an exception.
            LogsChecked = true;
            return result;
        }

        /// <summary>
        /// Unlike CheckForNewLogs, monitoring is left running by default. Any exception from either
        /// retrieval path is swallowed.
        /// </summary>
        public void RetrieveLogsFromDevice(LoadingOperation operation, bool stopMonitoring = false)
        {
            try
            {
                if (stopMonitoring)
                    StopMonitoring();

                if (LegacyTarget)
                    RetrieveLogsFromLegacy(operation);
                else
                    RetrieveLogsFromTarget(operation);
            }
            catch { }
            finally
            {
                if (stopMonitoring)
                    StartMonitoring();
            }
        }

        /// <summary>
        /// Does nothing unless commissioning info, workspace data and the slave ID response are all
        /// present, because the device date, the log layout and the caching below need them.
        /// </summary>
        public void RetrieveLogsFromLegacy(LoadingOperation operation)
        {
            if (CurrentCommissioningInfo == null || CurrentWorkspaceData == null || CurrentSlaveIdResponse == null)
                return;

            ModbusDateTimeResponse response = LegacyManager.GetDeviceDateTime(CurrentSlaveIdResponse.SlaveAddress);
            DeviceLogs logs = new DeviceLogs(CurrentCommissioningInfo, response != null ? DateTime.Parse(new string(response.MessageFrame.Slice(3, (int)response.ByteCount).Select(b => (char)b).ToArray())).ToUniversalTime() : DateTime.UtcNow);

            // warnings and errors
            string result = null;
            // result stays null or empty on success and otherwise holds an error message.
            // errorsContent holds the matching stack trace for the error file.
            string errorsContent = null;

            // The header logic matches CheckForNewLogs. Its early returns skip both the caching
            // step and the shadow-log output.
            try
            {
                // cpco needs compression header
                uint readIndex = 0;
                if (ConnectedDeviceType != DeviceType.PJ)
                {
                    // read compression header
                    var (ErrorResult, Buffer) = HandleReadLegacyLogData(readIndex, 40);
                    if (!string.IsNullOrWhiteSpace(ErrorResult))
                        return;

                    // if compression not found, stop log retrieval
                    CompressionHeader compressionHeaderInfo = CompressionHeader.Parse(Buffer);
                    if (compressionHeaderInfo == null || compressionHeaderInfo.CompressionType != CompressionAlgorithmEnum.None)
                        return;
                    readIndex += 40;
                }

                // read datalog
                result = logs.RetrieveLogs(HandleReadLegacyLogData, readIndex, true, GetLastManagedTargetLogDate(), operation);
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred, so a wrapped failure reports its
                // underlying cause, while the stack trace comes from the outer exception.
                Exception innerException = ex.InnerException ?? ex;
                result = innerException.Message;
                errorsContent = ex.StackTrace;
            }

            // cache logs
            if (string.IsNullOrWhiteSpace(result) && logs != null)
            {
                // Geolocation is marked unknown before caching. Caching and periodic storage run
                // only when retrieval produced no error text.
                logs.Geolocation = GeolocationPosition.Unknown;
                logs.CacheCloudLogsInfo(CurrentCommissioningInfo, CurrentWorkspaceData.Languages, null, CurrentSerialNumber, BleDeviceName);
                StorePeriodicLogsOnLocalCache(CurrentCommissioningInfo, logs, CurrentSerialNumber);
            }

            // show errors
            if (!string.IsNullOrWhiteSpace(ApplicationSettings.LegacyShadowLogsPath))
            {
                // The error file is written for any non-null result, so it is produced only when
                // the shadow-log path is configured.
                if (result != null)
                {
                    // The file name uses local time and the serial number, for example
                    // "2024-01-31-14.05.09_ABC_LogsErrors.txt". An existing file of that name is
                    // deleted, and the folder is created before writing.
                    string path = PathUtils.Combine(CommissioningConstants.ApplicationDataDir, ApplicationSettings.LegacyShadowLogsPath, $"{DateTime.Now.ToString("yyyy-MM-dd-HH.mm.ss")}_{DeviceInfo.SerialNumber}_LogsErrors.txt");
                    if (File.Exists(path))
                        File.Delete(path);
                    Directory.CreateDirectory(PathUtils.Combine(CommissioningConstants.ApplicationDataDir, ApplicationSettings.LegacyShadowLogsPath));
                    File.WriteAllText(path, $"{result}{Environment.NewLine}{Environment.NewLine}{errorsContent}");
                }

                // With a shadow path configured, a copy of the logs is cached there whether or not
                // retrieval succeeded.
                logs.CacheCloudLogsInfo(CurrentCommissioningInfo, CurrentWorkspaceData.Languages, ApplicationSettings.LegacyShadowLogsPath, CurrentSerialNumber, BleDeviceName);
            }
        }

        /// <summary>
        /// Returns the paths of the written export files, or null after logging and showing a
        /// message when there is no serial number or no samples. Samples are grouped by LogName.
        /// Each group gets one CSV, plus an XLSX when the group is small enough.
        /// </summary>
        public IEnumerable<string> GenerateLogsFiles(string fileName, IEnumerable<LogItem> samples, bool isLive)
        {
            if (string.IsNullOrWhiteSpace(DeviceInfo?.SerialNumber) || samples == null || samples.Count() <= 0)
            {
                DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.NoLogsToExport}");
                IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.NoLogsToExport, null, DialogMessageType.Information, DialogButton.OK));
                return null;
            }

            List<string> attachments = new List<string>();
            // The base name is the given fileName, else the settings subtitle, else "DataExport".
            string fileNameSubtitle = !string.IsNullOrWhiteSpace(fileName) ? fileName : LogSettingsViewModel.GetAttachmentSubtitle();
            // This path is later combined with CachePath. Path.Combine drops earlier parts when a
            // later one is rooted, so with a rooted DatabasesDir, fileName "Run1" and log "Temp"
            // give "{DatabasesDir}/Run1_Temp.csv".
            string partialFilePath = Path.Combine(CommissioningConstants.DatabasesDir, string.IsNullOrWhiteSpace(fileNameSubtitle) ? "DataExport" : fileNameSubtitle);

            samples.GroupBy(s => s.LogName).ForEach(groupByLog =>
            {
                // store on CSV
                string fileFullPath = Path.Combine(CommissioningConstants.CachePath, $"{partialFilePath}_{groupByLog.Key}.csv");
                // StreamWriter with append set to false overwrites any earlier export of the same
                // name.
                using (TextWriter sw = new StreamWriter(fileFullPath, false))
                {
                    CsvHelper.CsvWriter csv = new CsvHelper.CsvWriter(sw);
                    csv.WriteRecords(groupByLog);
                }
                // The return leaves only this group's lambda, so later groups are still exported.
                if (!File.Exists(fileFullPath))
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.NoLogsToExport}");
                    IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.NoLogsToExport, null, DialogMessageType.Information, DialogButton.OK));
                    return;
                }
                attachments.Add(fileFullPath);

                // store on XLSX
                if (groupByLog.Count() < ApplicationSettings.ExcelExportMaxItemsCount)
                {
                    bool excelExportResult = ExcelManager.GenerateFileForLog(new ExcelLogData()
                    {
                        LogInfo = groupByLog.ToList(),
                        DeviceInfo = DeviceInfo
                    }, Path.Combine(CommissioningConstants.CachePath, $"{partialFilePath}_{groupByLog.Key}.xlsx"));
                    if (excelExportResult)
                    {
                        // The XLSX path is added only when the generator reports success.
                        attachments.Add(Path.Combine(CommissioningConstants.CachePath, $"{partialFilePath}_{groupByLog.Key}.xlsx"));
                    }
                }
            });
            return attachments;
        }

        /// <summary>
        /// Runs only when both registry flags are true, and each defaults to false. The work is
        /// queued with Task.Run, so the method returns at once. The queued work loads stored logs,
        /// asks the user, filters, builds files and then opens a mail.
        /// </summary>
        public void SendPeriodicLogs(DateTime? startTimeUtc = null, DateTime? endTimeUtc = null)
        {
            RegistryService.TryGetValue("LogMgmtDownloadOnConnection", out bool downloadActive, false);
            RegistryService.TryGetValue("LogMgmtAskSendLogsOnConnection", out bool sendLogsOnDownload, false);

            if (!downloadActive || !sendLogsOnDownload)
                return;

            Task.Run(async () =>
            {
                IEnumerable<string> attachments = null;
                LoadingOperation operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                await LoadingService.ExecuteOperationAsync(operation, async () =>
                {
                    try
                    {
                        // retrieve stored logs
                        List<LogItem> storedList = await RetrieveStoredLogsForDeviceForPeriodAsync(DeviceInfo?.SerialNumber, startTimeUtc, endTimeUtc);
                        // With no stored logs in the period, no question is asked and no mail is
                        // composed.
                        if (storedList == null || storedList.Count <= 0)
                            return;

                        // ask send logs
                        if (DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.LogFeatureAskToSendExport, DialogMessageType.Question, DialogButton.YesNo)) != DialogResult.Yes)
                            return;

                        // filter logs
                        IniDataFilter autoSend = IoC.Instance.Resolve<LogManagementViewModel>().LoadFiltersFromPath(Paths.DataPresentationFolder).FirstOrDefault(filter => filter.VisualizationType == VisualizationType.AUTO_SEND);
                        // Only the first AUTO_SEND filter is used. Logs are kept only when their
                        // LogName appears in its data associations. Without such a filter, every
                        // stored log is exported.
                        if (autoSend != null)
                            storedList = storedList.Where(l => autoSend.DataAssociation.Select(assoc => assoc.LogName).Contains(l.LogName)).ToList();

                        // This may return null, for example when the device has no serial number.
                        attachments = GenerateLogsFiles(null, storedList, false);
                    }
                    catch (Exception) { }
                });
                // Checked after the loading operation ends. An exception inside it was swallowed
                // and leaves attachments null, so no mail is sent.
                if (attachments == null || attachments.Count() == 0)
                    return;
                await Task.Delay(500);
                // The subject reads, for example, "{DataExportMailSubject} Dev1 [MC1 v2.3]",
                // taking the OV machine code and the workspace version.
                string machineCode = TargetOemInfo.OV_MachineCode;
                string fwVersion = Workspace.Info?.Version;
                string subject = $"{ApplicaStrings.DataExportMailSubject} {BleDeviceName} [{machineCode} v{fwVersion}]";
                string recipientsEmails = LogSettingsViewModel.GetDefaultMails();
                // Default recipients are stored as one comma-separated string. When there are
                // none, null is passed.
                SendAttachmentsViaMail(subject, attachments, recipientsEmails?.Split(','));
            });
        }

        /// <summary>
        /// Removes the given preset sections from the personal data and description INI files only,
        /// not from the packaged ones. Both files are saved even when no section matched.
        /// </summary>
        public void ResetLogPresets(IEnumerable<string> presetKeys)
        {
            if (presetKeys == null || presetKeys.Count() <= 0 || !Directory.Exists(PersonalPaths.DataPresentationFolder))
                return;

            INIFile personalDataIniFile = new INIFile(PathUtils.Combine(PersonalPaths.DataPresentationFolder, Constants.DATA_INI_FILE_NAME)) { Encoding = Encoding.UTF8 };
            INIFile personalDescIniFile = new INIFile(PathUtils.Combine(PersonalPaths.DataPresentationFolder, Constants.DESCR_INI_FILE_NAME)) { Encoding = Encoding.UTF8 };

            presetKeys.ForEach(k =>
            {
                if (personalDataIniFile.SectionExists(k))
                    personalDataIniFile.Remove(k);
                if (personalDescIniFile.SectionExists(k))
                    personalDescIniFile.Remove(k);
            });
            personalDataIniFile.Save();
            personalDescIniFile.Save();
        }

        /// <summary>
        /// Returns null for a blank ID or for a device with no logs in the database. Otherwise it
        /// queries the period, passing null bounds through unchanged.
        /// </summary>
        public async Task<List<LogItem>> RetrieveStoredLogsForDeviceForPeriodAsync(string deviceUUID, DateTime? startTimeUtc, DateTime? endTimeUtc)
        {
            if (string.IsNullOrWhiteSpace(deviceUUID))
                return null;
            if (!IoC.Instance.Resolve<ILogsDbService>().HasLogsForDevice(deviceUUID))
                return null;
            return await IoC.Instance.Resolve<ILogsDbService>().GetItemsForDeviceForPeriodAsync(deviceUUID, startTimeUtc, endTimeUtc);
        }

        /// <summary>
        /// Gets the logs stored for the connected device
        /// </summary>
        public List<LogItem> LogItems => RetrieveStoredLogsForDeviceAsync(DeviceInfo?.SerialNumber).Result ?? new List<LogItem>();

        /// <summary>
        /// Same as the period query but without bounds, so every stored item for the device is
        /// returned.
        /// </summary>
        public async Task<List<LogItem>> RetrieveStoredLogsForDeviceAsync(string deviceUUID)
        {
            if (string.IsNullOrWhiteSpace(deviceUUID))
                return null;
            if (!IoC.Instance.Resolve<ILogsDbService>().HasLogsForDevice(deviceUUID))
                return null;
            return await IoC.Instance.Resolve<ILogsDbService>().GetItemsForDeviceAsync(deviceUUID);
        }

        /// <summary>
        /// Runs in the background after the user confirms. It removes every registry key starting
        /// with "DataLog-", then cleans the logs database. The success message is shown without
        /// being awaited.
        /// </summary>
        public void ClearDataLogs()
        {
            Task.Run(async () =>
            {
                if (DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.LogFeatureLogsWillBeDeletedDescription, ApplicaStrings.LogFeatureLogsWillBeDeletedQuestion, DialogMessageType.Question, DialogButton.YesNo)) != DialogResult.Yes)
                    return;

                // delete
                List<string> allRegistries = RegistryService.GetKeys().Where(k => k.StartsWith("DataLog-")).ToList();
                RegistryService.RemoveMultiple(allRegistries);
                await IoC.Instance.Resolve<ILogsDbService>().CleanDBAsync();

                IoC.Instance.Resolve<IDialogService>().ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.OperationComplete, DialogMessageType.Success, DialogButton.OK), 2000);
            });
        }

        /// <summary>
        /// An alarm counts as active only when its name parameter's BOOL value is true, and a null
        /// value union counts as inactive. The code falls back to "0" without a code parameter, and
        /// the name falls back to the code value. The list is sorted by name.
        /// </summary>
        public List<AlarmInfoModel> LoadAlarmsDataActive()
        {
            List<AlarmInfoModel> alarmsActive = new List<AlarmInfoModel>();
            foreach (var association in GetAlarmsParameterAssociationList())
            {
                if (association.ParamName.ValueUnion?.BOOL ?? false)
                    alarmsActive.Add(new AlarmInfoModel()
                    {
                        AlarmCode = association.ParamCode?.Value ?? 0.ToString(),
                        AlarmName = association.ParamName.Name ?? association.ParamCode.Value,
                        Description = association.ParamName.Description ?? string.Empty,
                        IsActive = true,
                        DateTimeEnd = null
                    });
            }
            return alarmsActive.OrderBy(a => a.AlarmName).ToList();
        }

        /// <summary>
        /// Combines workspace alarm history, when the workspace defines alarms, with legacy alarm
        /// history, when legacy alarm names are loaded. The combined list is sorted by start time,
        /// newest first.
        /// </summary>
        public List<AlarmInfoModel> LoadAlarmsDataHistory()
        {
            List<AlarmInfoModel> reuslt = new List<AlarmInfoModel>();

            // CV alarms history
            if (Workspace.Alarms?.Count > 0)
            {
                List<ParamNameCode> associations = GetAlarmsParameterAssociationList();
                // History entries are grouped by code value. Each group becomes one model holding
                // all its entries, and groups with no matching association or a null value union
                // are skipped.
                GetAlarmsHistory().GroupBy(a => a.Code.Value).ToList().ForEach(gr =>
                  {
                      // NameCodeCap param name
                      ParamNameCode paramNameCode = associations.FirstOrDefault(a => a.ParamCode?.Value == gr.Key);
                      if (paramNameCode == null)
                          return;

                      // active alarm
                      if (paramNameCode.ParamName.ValueUnion == null)
                          return;

                      AlarmInfoModel infoModel = new AlarmInfoModel()
                      {
                          AlarmCode = gr.Key.ToString(),
                          AlarmName = paramNameCode.ParamName.ValueUnion != null ? (paramNameCode.ParamName.Name ?? paramNameCode.ParamCode.Value) : null,
                          Description = paramNameCode.ParamName.Description ?? string.Empty,
                          AlarmsList = gr.ToList()
                      };
                      reuslt.Add(infoModel);
                  });
            }

            // legacy alarms history
            if (LegacyAlarmsName?.Count > 0)
            {
                AlarmDataLog alarmsInfo = RetrieveLegacyAlarmsHistory();
                // Legacy history entries are grouped by alarm ID. A missing alarm log or data list
                // yields nothing.
                alarmsInfo?.Datas?.GroupBy(a => a.ID).ToList()?.ForEach(gr =>
                {
                    // get param name
                    string paramName = string.Empty;
                    if (ConnectedDeviceType.IsCHP())
                    {
                        // For these device types, adjacent IDs are swapped in pairs: an odd ID
                        // maps to ID+1, a nonzero even ID maps to ID-1, and 0 stays 0. So 1→2,
                        // 2→1, 3→4 and 4→3.
                        string chpRelatedIndex = (gr.Key > 0x00 && (gr.Key - 1) % 2 == 0 ? (gr.Key + 1) : (gr.Key != 0 ? gr.Key - 1 : gr.Key)).ToString();
                        // The lookup key prefixes the device index, so index 2 and ID 3 give "24".
                        // A missing key shows the raw ID, for example "(3)".
                        paramName = LegacyAlarmsName.ContainsKey(ConnectedDeviceType.IndexCHP().ToString() + chpRelatedIndex) ? LegacyAlarmsName[ConnectedDeviceType.IndexCHP().ToString() + chpRelatedIndex] : $"({gr.Key})";
                    }
                    else
                    {
                        paramName = LegacyAlarmsName.ContainsKey(gr.Key.ToString()) ? LegacyAlarmsName[gr.Key.ToString()] : $"({gr.Key})";
                    }

                    // active alarm
                    if (LegacyManager?.GetDeviceAlarms() != null && LegacyManager.GetDeviceAlarms()[gr.Key])
                    {
                        // An alarm still active on the device is reduced to a single synthetic
                        // entry dated at the group's first record, using compensated time or else
                        // local time.
                        DateTime? dtInit = gr.First().DateTimeCompensated ?? gr.First().DateTimeLocal;
                        AlarmInfoModel infoModel = new AlarmInfoModel()
                        {
                            AlarmCode = $"{ConnectedDeviceType.TargetToString()}_{gr.Key}",
                            AlarmName = paramName,
                            Description = String.Empty,
                            IsActive = true,
                            DateTimeEnd = null,
                            AlarmsList = new List<AlarmDataLog.AlarmData>() { new AlarmDataLog.AlarmData() {
                                ID = gr.Key,
                                Activated = true,
                                DateTimeCompensated = dtInit,
                                DateTimeLocal = dtInit
                            } }
                        };
                        reuslt.Add(infoModel);
                        // The return skips adding the inactive model for this group, so an active
                        // alarm appears once.
                        return;
                    }

                    // normal alarm
                    reuslt.Add(new AlarmInfoModel()
                    {
                        AlarmCode = $"{ConnectedDeviceType.TargetToString()}_{gr.Key}",
                        AlarmName = paramName,
                        Description = String.Empty,
                        IsActive = false,
                        AlarmsList = gr.ToList()
                    });
                });
            }

            // result
            return reuslt.OrderByDescending(a => a.DateTimeStart).ToList();
        }
        #endregion
    }
}
