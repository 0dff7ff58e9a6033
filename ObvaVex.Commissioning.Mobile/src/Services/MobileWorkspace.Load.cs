/*
 * Connects an identified device to a commissioning workspace. Load reads the optional sections of
 * the report-slave-id response to set the serial number, OEM info, project version and product
 * paths. It then finds commissioning info on the device or in local memory-layout files, gathers
 * languages and profiles, loads the workspace, attaches a Modbus watch to each matched parameter
 * and starts monitoring. Most failure paths show a dialog, start Close(true) and return, and the
 * finally block detaches the handlers on every exit. Two small handlers track connection status
 * and the first finished monitoring cycle.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.InternalErrors;
using ObvaVex.Modbus.Device;
using ObvaVex.Modbus.IO;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Extensions;
using System.Threading;
using ObvaVex.Commissioning.Mobile.DataModels;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
		/// <summary>
		/// The cancellation source is used only for its token when the profile is applied;
		/// useCustomModbus rewrites byte order, useDefaultProfile adds an unnamed reserved profile,
		/// and useDelay picks the monitoring priorities.
		/// </summary>
		public async Task Load(CancellationTokenSource cts, LoadingOperation operation, bool useCustomModbus, bool useDefaultProfile, ModbusReportSlaveResponse slaveIDResponse, bool useDelay)
		{
            // Records whether the transport write handler was attached, so the finally block
            // detaches it only in that case; the boot-mode return leaves before attaching.
            bool writeHandlerSubscribed = false;
            try
            {
                // A device in boot mode gets a firmware update instead of a workspace, and none of
                // the steps below run.
                if (LegacyManager.IsInBootMode)
                {
                    UpdateFirmware();
                    return;
                }

                // The write handler is attached only for the length of the load; it is detached
                // again after OnLoadCompleted and in the finally block.
                IsKeepAliveActive = true;
                ((ModbusDevice)LegacyManager.ModbusMaster).Transport.WriteExecuted += Transport_WriteExecuted;
                writeHandlerSubscribed = true;
                // Serial number and firmware/bootloader versions start blank, so values from an
                // earlier device cannot leak into this one when no section sets them.
                CurrentSerialNumber = 0;
                DeviceInfo = new DataModels.DeviceInfoData() { FirmwareVersion = string.Empty, BootloaderVersion = string.Empty };
                // Provisional version from the slave-id data, joined with dots: HWCode 3,
                // MachineType 12, FWRelease 5 give "3.12.5". An Applica section or the device
                // commissioning info may replace it further down.
                ProjectVersion = string.Format("{0}.{1}.{2}", slaveIDResponse.Data.HWCode, slaveIDResponse.Data.MachineType, slaveIDResponse.Data.FWRelease);

                // Without a legacy PJ firmware section or an Applica section, no OEM info or
                // product path can be derived, so loading stops here.
                if (!slaveIDResponse.Data.OptionalSections.Any(section => section.SectionType == OptionalSectionType.v2_Legacy_PJ_Firmware || section.SectionType == OptionalSectionType.v3_Applica))
                {
                    // Verbose mode names the missing section; otherwise the user sees the generic
                    // cannot-load message.
                    if (IsVerboseEnabled)
                    {
                        string invalidSectionMessage = $"Unable to find a valid section type with cmd17";
                        DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{invalidSectionMessage}");
                        DialogService.ShowMessage(new DialogMessageSettings(invalidSectionMessage, DialogMessageType.Error, DialogButton.OK));
                    }
                    else
                    {
                        DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.UnableToLoadWorkspace}");
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error, DialogButton.OK));
                    }
                    // Close is started without being awaited, so Load returns while closing goes
                    // on; every later abort uses the same pattern.
                    Close(true).ConfigureAwait(false);
                    return;

                }

                // The three section lookups run in a fixed order and each later one overrides the
                // earlier: legacy sets serial and paths, standard replaces the serial, Applica
                // replaces version, OEM info and paths.
                OptionalSection option = slaveIDResponse.Data.OptionalSections.FirstOrDefault(section => section.SectionType == OptionalSectionType.v2_Legacy_PJ_Firmware);
                if (option != null)
                {
                    var legacyOption = (LegacyPJFirmwareOptionalSection)option;
                    CurrentSerialNumber = legacyOption.UUIDPribero;
                    TargetOemInfo = new ObvaVex.Communication.CommMasterTypes.OemInfo()
                    {
                        MachineCode = legacyOption.MachineCode,
                        OemId = legacyOption.OemID,
                        OV_MachineCode = string.Empty,
                        OV_OemID = Guid.Empty
                    };
                    // Paths and PersonalPaths are always set with the same four values, so the
                    // shared and per-user folders point at the same product.
                    Paths.SetProductPath(TargetOemInfo.OemId, legacyOption.ProjectID, ProjectVersion, TargetOemInfo.MachineCode);
                    PersonalPaths.SetProductPath(TargetOemInfo.OemId, legacyOption.ProjectID, ProjectVersion, TargetOemInfo.MachineCode);
                }

                option = slaveIDResponse.Data.OptionalSections.FirstOrDefault(section => section.SectionType == OptionalSectionType.v3_Standard);
                if (option != null)
                {
                    var standardOption = (StandardOptionalSection)option;
                    // When both a legacy and a standard section are present, the standard
                    // section's serial number wins.
                    CurrentSerialNumber = standardOption.UUIDPribero;
                }

                option = slaveIDResponse.Data.OptionalSections.FirstOrDefault(section => section.SectionType == OptionalSectionType.v3_Applica);
                if (option != null)
                {
                    var applicaOption = (ApplicaOptionalSection)option;
                    // The Applica project release replaces the version built from the slave-id
                    // data.
                    ProjectVersion = applicaOption.ProjectRelease;
                    TargetOemInfo = new ObvaVex.Communication.CommMasterTypes.OemInfo()
                    {
                        MachineCode = applicaOption.MachineCode,
                        OV_MachineCode = applicaOption.OvMachineCode,
                        OemId = applicaOption.OemID,
                        OV_OemID = applicaOption.OvOemID
                    };

                    // A valid OV OEM id switches both OEM id and machine code to the OV pair; the
                    // pair is never mixed, so an OV id is not combined with the plain machine
                    // code.
                    var oemId = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_OemID : TargetOemInfo.OemId;
                    var machineCode = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_MachineCode : TargetOemInfo.MachineCode;

                    Paths.SetProductPath(oemId, applicaOption.ProjectID, ProjectVersion, machineCode);
                    PersonalPaths.SetProductPath(oemId, applicaOption.ProjectID, ProjectVersion, machineCode);
                }

                // X16 gives sixteen uppercase hex digits, zero-padded: a serial of 0x1A2B becomes
                // "0000000000001A2B"; a serial left at 0 becomes sixteen zeros.
                DeviceInfo.SerialNumber = $"{CurrentSerialNumber:X16}";

                // The connection is rechecked between slow steps so a lost link ends the load
                // early instead of failing in a later Modbus call.
                if (Channel?.Connected != true)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return;
                }

                // Asks the device itself for commissioning info; the result may be null, in which
                // case local files are tried after the package download.
                LegacyManager.GetCommissioningInfo(out var commissioningInfo, slaveIDResponse.SlaveAddress, operation);
                CurrentCommissioningInfo = commissioningInfo;
                if (CurrentCommissioningInfo != null)
                {
                    // Only the version changes; the OEM id, product id and machine code already
                    // stored in each path object are passed back unchanged.
                    ProjectVersion = CurrentCommissioningInfo.Info.Version;
                    Paths.SetProductPath(Paths.OemId, Paths.ProductId, ProjectVersion, Paths.MachineCode);
                    PersonalPaths.SetProductPath(PersonalPaths.OemId, PersonalPaths.ProductId, ProjectVersion, PersonalPaths.MachineCode);
                }

                if (Channel?.Connected != true)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return;
                }

                // The progress title reports step 2 of 4; steps 3 and 4 are set before log
                // download and workspace opening.
                operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 2, 4);
                operation.Message = CommissioningStrings.CheckingCloudContent;

                // Makes sure the workspace package for this product is present locally. A
                // non-empty result is only reported as an alert; loading goes on with whatever is
                // on disk.
                string errorMessage = WorkspacePackageProvider.EnsureWorkspacePackage(Paths, operation, false,
                    GetDeviceIdiom(),
                    GetCategoryTargetToDownload(),
                    GetCategoriesToDownload(),
                    GetLanguagesToDownload(),
                    GetEnvironment(),
                    GetTenant(),
                    await GetToken());
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ObvaVex.Components.Resources.ComponentsStrings.Error}:{errorMessage}");
                    DialogService.ShowMessage(new DialogMessageSettings(errorMessage, ObvaVex.Components.Resources.ComponentsStrings.Error, DialogMessageType.Alert, DialogButton.OK));
                }

                // The manifest is read from the product path set above, so it belongs to the OEM,
                // project and version chosen earlier.
                ProductManifest = ProductManifest.Load(Paths.ManifestFilePath);
                if (IsVerboseEnabled && ProductManifest != null)
                    ShowDebugInfo(ProductManifest);

                // Fallback used only when the device gave no commissioning info. The three local
                // sources are tried in turn and each later one that applies replaces the result of
                // an earlier one: .stc file, then ISAI XML, then 2CF.
                if (CurrentCommissioningInfo == null)
                {
                    if (System.IO.Directory.Exists(Paths.MemoryLayoutFolder))
                    {
                        //Try to retrieve the commissioning info from .stc file 
                        string stcFile = System.IO.Directory.GetFiles(Paths.MemoryLayoutFolder, "*.stc").FirstOrDefault();
                        // The first .stc file found in the memory-layout folder is used; other
                        // .stc files are ignored.
                        if (stcFile != null)
                        {
                            CurrentCommissioningInfo = CommissioningInfo.Load(stcFile);
                        }

                        // Try to retrieve the commissioning info from ISAI file, using the memory layout sections retrieved from device
                        var applicaSection = slaveIDResponse.Data.OptionalSections.FirstOrDefault(section => section.SectionType == OptionalSectionType.v3_Applica) as ApplicaOptionalSection;

                        // The first top-level file whose name ends in .xml, compared in lower
                        // case, counts as the ISAI file; it also needs the Applica section from
                        // the device.
                        string isaiFile = System.IO.Directory.GetFiles(Paths.MemoryLayoutFolder, "*", System.IO.SearchOption.TopDirectoryOnly)
                            .FirstOrDefault(f => f.ToLower().EndsWith(".xml"));
                        if (isaiFile != null && applicaSection != null)
                        {
                            CurrentCommissioningInfo = LoadCommissioningInfoFromIsaiXml(isaiFile, applicaSection);
                        }

                        // Try to retrieve the commissioning info from 2CF file, using the memory layout sections retrieved from device
                        string cfFile = System.IO.Directory.GetFiles(Paths.MemoryLayoutFolder, "*", System.IO.SearchOption.TopDirectoryOnly)
                            .FirstOrDefault(f => f.ToLower().EndsWith(".2cf"));
                        var pcoSection = slaveIDResponse.Data.OptionalSections.FirstOrDefault(section => section.SectionType == OptionalSectionType.v3_pCO) as PcoOptionalSection;
                        // The 2CF route needs both the Applica and the pCO sections from the
                        // device besides the .2cf file.
                        if (cfFile != null && applicaSection != null && pcoSection != null)
                        {
                            CurrentCommissioningInfo = LoadCommissioningInfoFrom2CF(cfFile, applicaSection, pcoSection);
                        }
                    }

                    // None of the device or local sources produced commissioning info, so there is
                    // nothing to build a workspace from.
                    if (CurrentCommissioningInfo == null)
                    {
                        DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.UnableToLoadWorkspace}");
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error, DialogButton.OK));
                        Close(true).ConfigureAwait(false);
                        return;
                    }
                }

                //Change endianness building the .stc from ISAI
                if (useCustomModbus) 
                {
                    // Only the first Parameter layout is rewritten. Two-register values get
                    // ReverseBytes and all others get None, replacing whatever byte order the
                    // layout had.
                    var commissioningLayout = CurrentCommissioningInfo.Layouts.FirstOrDefault(l => l.Type ==  CommissioningLayoutType.Parameter);
                    var parameters = commissioningLayout?.Parameters;
                    if (parameters != null)
                    {
                        parameters.ForEach(p => p.Endianness = p.Dimension == 2 ? Endianness.ReverseBytes : Endianness.None);
                    }
                }

                if (Channel?.Connected != true)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return;
                }

                //Check if the parameters from .stc file contain invalid parameters
                if (CurrentCommissioningInfo.Parameters.Any(p => string.IsNullOrWhiteSpace(p.Name)))
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.GetParametersMetadataError}");
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.GetParametersMetadataError, DialogMessageType.Error, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return;
                }

                // Builds the workspace data from the commissioning info; a null result means the
                // package content could not be turned into a workspace.
                CurrentWorkspaceData = TryGetWorkspaceData(CurrentCommissioningInfo);
                if (CurrentWorkspaceData == null)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.UnableToLoadWorkspace}");
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return;
                }
                // Application info is taken from the commissioning info only after the workspace
                // data exists.
                ApplicationInfo = CurrentCommissioningInfo.Info;

                //Retrieve localized language file
                var languageDatas = new List<LanguageData>(CurrentWorkspaceData.Languages);
                // Language sources in priority order: workspace package, then languages embedded
                // in the device, then the .2ct file. A language is added only if no earlier source
                // already supplied its name, so the first source wins.
                if (languageDatas.Count == 0)
                {
                    //use language embedded in the device
                    LegacyManager.GetLanguageData(out LanguageData[] embeddedLanguages, slaveIDResponse.SlaveAddress, operation);
                    // A null array from the device is treated as no languages.
                    foreach (var embeddedLanguage in embeddedLanguages ?? new LanguageData[0])
                    {
                        if (!languageDatas.Any(item => item.Name == embeddedLanguage.Name)) languageDatas.Add(embeddedLanguage);
                    }
                }

                //Retrieve .2ct file
                if (System.IO.Directory.Exists(Paths.LocalizationsFolder))
                {
                    // Only the first .2ct file in the localizations folder is read.
                    var ct2File = System.IO.Directory.GetFiles(Paths.LocalizationsFolder, "*.2ct").FirstOrDefault();
                    if (ct2File != null)
                    {
                        var ct2 = new File2CFHelper.HighLevel.File2CT();
                        ct2.Load(ct2File);
                        // Each .2ct language becomes one LanguageData named by its ISO name, with
                        // one value per key taken from that key's first translation; a key with no
                        // translations makes First throw, and the outer catch then reports the
                        // load as failed.
                        foreach (var file2ctLanguage in ct2.LanguagesDefinition.Languages.Select(ld => new LanguageData()
                        {
                            Name = ld.Value.ISOName,
                            Values = ld.Value.Keys.Select(l => new LanguageValue(l.Value.Name, l.Value.Translations.First().Value.Description)).ToArray()
                        }))
                        {
                            if (!languageDatas.Any(item => item.Name == file2ctLanguage.Name)) languageDatas.Add(file2ctLanguage);
                        }
                    }
                }

                // As a last resort, the ISAI extension entries become a single language named
                // "default", pairing each entry's n and d; no entries give an empty value list.
                if (languageDatas.Count == 0)
                {
                    //Retrieve .xml file (isai)
                    if (System.IO.Directory.Exists(Paths.MemoryLayoutFolder))
                    {
                        var isaiFile = System.IO.Directory.GetFiles(Paths.MemoryLayoutFolder, "*", System.IO.SearchOption.TopDirectoryOnly).FirstOrDefault(f => f.ToLower().EndsWith(".xml"));
                        if (isaiFile != null)
                        {
                            var isaiSections = Pribero.Compiler.Helpers.ISAIHelper.Load(isaiFile);
                            languageDatas.Add(new LanguageData()
                            {
                                Name = "default",
                                Values = isaiSections?.isai_ext?.e?.Select(e => new LanguageValue(e.n, e.d))?.ToArray() ?? new LanguageValue[0]
                            });
                        }
                    }
                }
                // The merged list replaces the workspace languages.
                CurrentWorkspaceData.Languages = languageDatas.ToArray();

                //Retrieve profiles
                var profiles = new List<ProfileData>(CurrentWorkspaceData.Profiles);
                // A profile is fetched from elsewhere only if the package has none and the caller
                // did not ask for the default profile.
                if (profiles.Count == 0 && useDefaultProfile == false)
                {
                    var profile = RetrieveProfile();
                    if (profile != null)
                    {
                        // A non-empty text means the profile does not fit this application, and
                        // the load stops with that text.
                        var profileError = ProfileMatch(profile, CurrentCommissioningInfo.Info);
                        if (!string.IsNullOrEmpty(profileError))
                        {
                            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {profileError}");
                            DialogService.ShowMessage(new DialogMessageSettings(profileError, DialogMessageType.Error, DialogButton.OK));
                            Close(true).ConfigureAwait(false);
                            return; //Invalid profile
                        }
                        profiles.Add(profile);
                    }
                }

                // Pribero users and callers asking for the default profile get an extra profile
                // holding every workspace parameter; it is unnamed for the default case and named
                // "ReservedPriberoProfile" otherwise.
                if (((WorkspaceManagerViewModel)this).IsPriberoUser || useDefaultProfile) //Add reserved profile
                {
                    var defaultProfile = new ProfileData(useDefaultProfile ? string.Empty : "ReservedPriberoProfile")
                    {
                        Parameters = CurrentWorkspaceData.Parameters
                    };

                    // Deferred query, re-run on each Contains below; appending the new attribute
                    // does not change its result, since it tests only UserLevelReadOnly and
                    // ReadOnly.
                    var editableReadOnlyParameters = CurrentWorkspaceData.Parameters.Where(item => item.Attributes != null && item.Attributes.Contains(ParameterAttributes.UserLevelReadOnly) && !item.ReadOnly);
                    foreach (var p in defaultProfile.Parameters)
                    {
                        // Parameters read-only at user level but writable on the device also get
                        // UserLevelEditableReadOnly; the attributes array is replaced, not changed
                        // in place.
                        if (editableReadOnlyParameters.Contains(p)) p.Attributes = p.Attributes.Concat(new[] { ParameterAttributes.UserLevelEditableReadOnly }).ToArray();
                    }
                    profiles.Add(defaultProfile);
                }

                // With no profile from the package, the retrieved profile or the reserved one, the
                // workspace cannot be shown.
                if (profiles.Count <= 0)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.MissingProfiles}");
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MissingProfiles, DialogMessageType.Error, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return;
                }

                CurrentWorkspaceData.Profiles = profiles.ToArray();

                if (Channel?.Connected != true)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return;
                }

                // Logs are read on connection only when this registry flag is set; it defaults to
                // false when absent.
                RegistryService.TryGetValue<bool>("LogMgmtDownloadOnConnection", out var autoRetrieveDeviceLogs, false);
                if (autoRetrieveDeviceLogs)
                {
                    // A log download also needs at least one Log layout; otherwise step 3 is
                    // skipped silently.
                    var canDownloadLog = CurrentCommissioningInfo?.Layouts?.Any(l => l.Type == CommissioningLayoutType.Log) == true;
                    if (canDownloadLog)
                    {
                        operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 3, 4);
                        operation.Message = CommissioningStrings.RetrievingDeviceLogs;
                        RetrieveLogsFromDevice(operation, false);
                    }
                }

                if (Channel?.Connected != true)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ConnectionLost, DialogMessageType.Error, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return;
                }

                operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 4, 4);
                operation.Message = CommissioningStrings.OpeningWorkspace;

                // Opens the workspace; a failing result shows details only in verbose mode, then
                // closes.
                Errs err = LoadWorkspace(CurrentWorkspaceData);
                if (err.NotOk())
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{err.ToString()}");
                    if (IsVerboseEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(err.ToString(), CommissioningStrings.DiagnosisInfo, DialogMessageType.Alert, DialogButton.OK));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error, DialogButton.OK));
                    }
                    Close(true).ConfigureAwait(false);
                    return;
                }

                // The Modbus manager receives the workspace command table and slave address before
                // any watch is built on it.
                LegacyManager.Load(CurrentWorkspaceData.ModbusCommandsInfo, slaveIDResponse.SlaveAddress, useDelay);
                CommissioningLayoutInfo parameterLayout = CurrentWorkspaceData.Layouts.FirstOrDefault(layout => layout.Type == CommissioningLayoutType.Parameter);

                // A watch is created only when a parameter name is found both in the Parameter
                // layout and in the workspace data; parameters missing from either are not
                // monitored.
                foreach (var parameter in ((WorkspaceManagerViewModel)this).Workspace.Parameters)
                {
                    var bitParameter = parameterLayout?.GetParameter(parameter.Name);
                    var colParameter = CurrentWorkspaceData?.Parameters?.Where(p => p.Name == parameter.Name)?.FirstOrDefault()?.ConvertParameter();
                    if (bitParameter != null && colParameter != null)
                    {
                        // With useDelay, parameters and variables get their own monitoring
                        // priorities; without it every watch uses the highest priority.
                        parameter.Watch = new ModbusWatch(LegacyManager.ModbusManager, colParameter, bitParameter, useDelay ? (parameter.DataKind == DataKind.Parameter ? ModbusParameterPriority.ParameterInMonitoring : ModbusParameterPriority.VariableInMonitoring) : ModbusParameterPriority.Highest)
                        {
                            IsMonitored = true
                        };
                    }
                }

                // Attached before monitoring starts so the first cycle cannot finish unseen; the
                // handler detaches itself.
                LegacyManager.ModbusManager.FirstMonitoringCompleted += ModbusManager_FirstMonitoringCompleted;

                // Checks the profiles of the loaded workspace, not the list built earlier, since
                // LoadWorkspace produced the final set.
                var profiles1 = ((WorkspaceManagerViewModel)this).Workspace.Profiles?.Select(p => p.Name)?.ToArray();
                if (profiles1 == null || profiles1.Length == 0)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.MissingProfiles}");
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MissingProfiles, DialogMessageType.Error, DialogButton.OK));
                    Close(true).ConfigureAwait(false);
                    return;
                }

                // A profile error closes the workspace without a dialog here.
                string errorProfileMessage = SetProfile(cts.Token);
                if (!string.IsNullOrEmpty(errorProfileMessage))
                {
                    Close(true).ConfigureAwait(false);
                    return;
                }

                // The wizard is loaded and validated; a wizard error is stored alongside the
                // result and does not stop the load.
                var (errorWizard, wizardResult) = Pribero.Compiler.Helpers.WizardHelper.LoadAndValidate(Paths.WizardPath);
                this.ErrorWizard = errorWizard;
                this.Wizard = wizardResult;

                // The write handler is detached and the write time reset before monitoring starts,
                // so the time measures from the end of loading.
                OnLoadCompleted();
                ((ModbusDevice)LegacyManager.ModbusMaster).Transport.WriteExecuted -= Transport_WriteExecuted;
                LastModbusWriteExecutedTime = DateTime.Now;

                LegacyManager.ModbusManager.StartMonitoring();
            }
            catch (Exception ex)
            {
                // Any exception, including ones from the awaited token or file parsing, ends here:
                // logged with stack trace, shown in full only in verbose mode, then the workspace
                // closes.
                DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.UnableToLoadWorkspace}:{ex.Message}{Environment.NewLine}{ex.StackTrace}");
                if (IsVerboseEnabled)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ex.Message + Environment.NewLine + ex.StackTrace, ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Alert, DialogButton.OK));
                }
                else
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error, DialogButton.OK));
                }
                Close(true).ConfigureAwait(false);
            }
            finally
            {
                // Runs on every exit, including early returns; the write handler is removed only
                // if attached, the connection-status handler whenever a channel exists.
                if (writeHandlerSubscribed)
                {
                    ((ModbusDevice)LegacyManager.ModbusMaster).Transport.WriteExecuted -= Transport_WriteExecuted;
                }
                if (Channel != null)
                {
                    Channel.ConnectionStatusChanged -= Channel_ConnectionStatusChanged;
                }
            }
		}

        private void Channel_ConnectionStatusChanged(object sender, ObvaVex.Communication.ConnectionStatus e)
        {
            // Any status other than Off counts as a live connection.
            IsConnectionAlive = e != ObvaVex.Communication.ConnectionStatus.Off;
        }

        private void ModbusManager_FirstMonitoringCompleted(object sender, EventArgs e)
        {
            // Sets the flag once and detaches, so later monitoring cycles do not raise this
            // handler again.
            FirstMonitoringCompleted = true;
            LegacyManager.ModbusManager.FirstMonitoringCompleted -= ModbusManager_FirstMonitoringCompleted;
        }
    }
}
