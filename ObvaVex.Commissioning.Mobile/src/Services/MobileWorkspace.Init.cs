/*
 * Initialises the mobile workspace for a connected device, either from an NFC tag header
 * (InitAsync) or from a Modbus report-slave response (CustomInitAsync). Both build OEM and device
 * info, choose the effective OEM ID and machine code, set product paths, ensure the workspace
 * package and load the manifest and the .stc commissioning info. They then assemble profiles, load
 * the workspace and give each parameter found in the variable-geometry layout a device watch. Each
 * finishes by checking the loaded project against the device and closes the workspace on any
 * failure, returning false. CustomInitAsync also calls GenerateCFFromTarget, which can fetch
 * commissioning info from the device and save it as an .stc file before loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components.Resources;
using ObvaVex.Components.Services;
using ObvaVex.InternalErrors;
using ObvaVex.Modbus;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using System.Diagnostics;
using static ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Commissioning.Mobile.DataModels.NFC;
using ObvaVex.Commissioning.Extensions;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Mobile.DataModels;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Services
{
    //-----------------------------------------------------------------------------------------------------
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        //-----------------------------------------------------------------------------------------------------
        private async Task<bool> InitAsync(NFCHeader nfcHeader, LoadingOperation operation)
        {
            // Any exception falls to the catch, which logs, shows the error (with details in
            // verbose mode), awaits Close(true) and returns false, like every other failure path
            // here.
            try
            {
                // The NFC path starts with the connection marked not alive, whereas
                // CustomInitAsync marks it alive.
                IsConnectionAlive = false;

                // When the tag's OV OEM ID is invalid, both OV fields fall back to the base OEM ID
                // and machine code.
                TargetOemInfo = new OemInfo()
                {
                    MachineCode = nfcHeader.OEMInfoHeader.MachineCode,
                    OV_MachineCode = (nfcHeader.OEMInfoHeader.OvOEMId.IsValid() ? nfcHeader.OEMInfoHeader.OvMachineCode : nfcHeader.OEMInfoHeader.MachineCode),
                    OemField1 = nfcHeader.OEMInfoHeader.OEMField1,
                    OemField2 = nfcHeader.OEMInfoHeader.OEMField2,
                    OemField3 = nfcHeader.OEMInfoHeader.OEMField3,
                    OemId = nfcHeader.OEMInfoHeader.OEMId,
                    OV_OemID = (nfcHeader.OEMInfoHeader.OvOEMId.IsValid() ? nfcHeader.OEMInfoHeader.OvOEMId : nfcHeader.OEMInfoHeader.OEMId),
                    ProductionDate = CommUtils.FromDeviceTime(nfcHeader.OEMInfoHeader.OEMProductionDate),
                };

                // The serial number is printed as 16 uppercase hex digits, so 0x1A becomes
                // "000000000000001A".
                DeviceInfo = new DeviceInfoData()
                {
                    FirmwareVersion = DevVer.Format(nfcHeader.DeviceInfoNfcHeader.FirmwareVersion),
                    BootloaderVersion = DevVer.Format(nfcHeader.DeviceInfoNfcHeader.BootloaderVersion),
                    SerialNumber = $"{nfcHeader.DeviceInfoNfcHeader.SerialNumber:X16}"
                };

                // OV_OemID already fell back to OemId above, so these choose the OV pair when it
                // is valid and otherwise the base pair.
                var oemID = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_OemID : TargetOemInfo.OemId;
                var machineCode = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_MachineCode : TargetOemInfo.MachineCode;

                ProjectVersion = nfcHeader.StoneNfcHeader.ProjectVersion;
                Paths.SetProductPath(oemID, nfcHeader.StoneNfcHeader.ProjectGuid, ProjectVersion, machineCode);
                PersonalPaths.SetProductPath(oemID, nfcHeader.StoneNfcHeader.ProjectGuid, ProjectVersion, machineCode);

                // A package error is shown, but loading continues from whatever is on disk. A
                // missing .stc stops it further down.
                string error = WorkspacePackageProvider.EnsureWorkspacePackage(Paths, operation, false, GetDeviceIdiom(), GetCategoryTargetToDownload(), GetCategoriesToDownload(),
                        GetLanguagesToDownload(), GetEnvironment(), GetTenant(), await GetToken());

                if (!string.IsNullOrEmpty(error))
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ComponentsStrings.Error}:{error}");
                    DialogService.ShowMessage(new DialogMessageSettings(error, ComponentsStrings.Error, DialogMessageType.Information));
                }

                //Carica il manifest del prodotto scaricato
                ProductManifest = ProductManifest.Load(Paths.ManifestFilePath);

                //Mostro il manifest
                if (IsVerboseEnabled && ProductManifest != null)
                    ShowDebugInfo(ProductManifest);

                CommissioningInfo info = null;

                // The first .stc file in the memory layout folder is used. With no folder or no
                // file, info stays null and the load is closed.
                if (Directory.Exists(Paths.MemoryLayoutFolder))
                {
                    var stcFile = Directory.GetFiles(Paths.MemoryLayoutFolder, "*.stc").FirstOrDefault();
                    if (stcFile != null)
                    {
                        info = CommissioningInfo.Load(stcFile);
                    }
                }

                if (info == null)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.UnableToLoadWorkspace}");
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Warning));
                    await Close(true);
                    return false;
                }

                // Workspace data that cannot be built from the commissioning info is reported as a
                // download failure.
                var data = TryGetWorkspaceData(info);

                if (data == null)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.DownloadFailed}");
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.DownloadFailed, DialogMessageType.Warning));
                    await Close(true);
                    return false;
                }

                ApplicationInfo = info.Info;

                var profiles = new List<ProfileData>(data.Profiles);

                // A stored profile is tried only when the package has none, and it is added only
                // when ProfileMatch returns no error.
                if (profiles.Count <= 0)
                {
                    var profile = RetrieveProfile();

                    if (profile != null)
                    {
                        error = ProfileMatch(profile, info.Info);
                        if (!string.IsNullOrEmpty(error))
                        {
                            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {error}");
                            DialogService.ShowMessage(new DialogMessageSettings(error, DialogMessageType.Warning));
                            await Close(true);
                            return false;
                        }

                        profiles.Add(profile);
                    }
                }

                // The reserved profile receives the same parameter array, so adding
                // BusinessSynchronized modifies the objects in data.Parameters as well.
                if (IsPriberoUser)
                {
                    var priberoProfile = new ProfileData(Profile.ReservedPriberoProfile);

                    priberoProfile.Parameters = data.Parameters;

                    // Writable means Attributes is non-null, contains WriteOnline and ReadOnly is
                    // false. Items with null Attributes therefore never reach the Concat below.
                    var writableParameters = data.Parameters.Where(item => item.Attributes != null && item.Attributes.Contains(ParameterAttributes.WriteOnline) && !item.ReadOnly);

                    foreach (var item in priberoProfile.Parameters)
                    {
                        if (writableParameters.Contains(item))
                            item.Attributes = item.Attributes.Concat(new[] { ParameterAttributes.BusinessSynchronized }).ToArray();
                    }

                    profiles.Add(priberoProfile);
                }

                // Neither package, stored nor reserved profiles were available.
                if (profiles.Count <= 0)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.MissingProfiles}");
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MissingProfiles, DialogMessageType.Warning));
                    await Close(true);
                    return false;
                }

                data.Profiles = profiles.ToArray();

                // Progress moves to step 2 of 2 before the workspace is opened.
                operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 2, 2);
                operation.Message = CommissioningStrings.OpeningWorkspace;

                //Apro l'area di lavoro
                Errs loadError = LoadWorkspace(data);

                // Verbose mode shows the detailed load errors, otherwise a generic message is
                // shown. Either way the workspace is closed.
                if (loadError.NotOk())
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{loadError.ToString()}");

                    if (IsVerboseEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(loadError.ToString(), CommissioningStrings.DiagnosisInfo, DialogMessageType.Information));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Warning));
                    }

                    await Close(true);
                    return false;
                }

                // A missing variable-geometry layout makes the Crc access throw, which ends in the
                // catch.
                var geomLayout = Workspace.Layouts.FirstOrDefault(l => l.Type == CommissioningLayoutType.VariableGeometry);
                var currentCrc = geomLayout.Crc;

                /*check if the 'STD' project matches with the variable on the device and sync the workspace*/
                foreach (var p in Workspace.Parameters)
                {
                    // Only parameters present in the geometry layout get a monitored NFCWatch. The
                    // rest keep their existing watch.
                    var paramInfo = geomLayout.GetParameter(p.Name);

                    if (paramInfo != null)
                    {
                        p.Watch = new NFCWatch(NfcManager, p.Data.ConvertParameter(), paramInfo)
                        {
                            IsMonitored = true
                        };
                    }
                }

                // the data read from the tag gives the parameters their values (the first monitoring of the session)
                NfcManager.FirstMonitoringCompleted += delegate { Workspace.Parameters.Where(p => p.Watch != null).ToList().ForEach(p => p.Watch.Read(out _)); };
                // Delegates run in subscription order, so the flag is set only after every watched
                // parameter has read its value from the tag.
                NfcManager.FirstMonitoringCompleted += delegate { FirstMonitoringCompleted = true; };
                NfcManager.SetNfcDataModel(geomLayout.Size, Workspace.Info, TargetOemInfo, nfcHeader.DeviceInfoNfcHeader.SerialNumber);

                // The project GUID on the tag must equal the loaded workspace's GUID. The watches
                // and NFC data model are already set up when this check closes a mismatch.
                if (!Workspace.Info.Guid.Equals(nfcHeader.StoneNfcHeader.ProjectGuid))
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.Error}:{ApplicaStrings.ProjectIDMatchError}");
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ProjectIDMatchError, DialogMessageType.Warning));
                    await Close(true);
                    return false;
                }

                // The geometry CRC of the loaded layout must equal the one on the tag. For
                // example, 0x1234 against 0x1235 closes the load.
                if (currentCrc != nfcHeader.StoneNfcHeader.VariablesGeometry)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.Error}:{ApplicaStrings.GeometryMatchError}");
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.GeometryMatchError, DialogMessageType.Warning));
                    await Close(true);
                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.UnableToLoadWorkspace}:{exception.Message}{Environment.NewLine}{exception.StackTrace}");

                if (IsVerboseEnabled)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, $"{exception.Message}{Environment.NewLine}{exception.StackTrace}", DialogMessageType.Information));
                }
                else
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Warning));
                }

                await Close(true);
                return false;
            }
        }

        //-----------------------------------------------------------------------------------------------------
        private async Task<bool> CustomInitAsync(CancellationTokenSource cts, LoadingOperation operation, bool useCustomModbus, bool useDefaultProfile, ModbusReportSlaveResponse slaveIDResponse,bool useDelay)
        {
            // Any exception goes to the catch. On this path, every failure starts Close(true)
            // without awaiting it and returns false.
            try
            {
                // The Modbus path starts with the connection marked alive.
                IsConnectionAlive = true;
                cts.Token.Register(() => { Debug.WriteLine("CancellationToken called - token cancelled"); });

                // With custom Modbus, a connection status of Off cancels cts. The watches created
                // below hold that cts, and GenerateCFFromTarget checks it.
                if (useCustomModbus)
                    LegacyManager.ConnectionStatusChanged += delegate (object sender, ConnectionStatus e) { if (e == ConnectionStatus.Off) { cts.Cancel(); } };

                // Null or empty OEM fields become empty strings. The OV fields fall back to the
                // base machine code and OEM ID when invalid.
                TargetOemInfo = new OemInfo()
                {
                    MachineCode = slaveIDResponse.MachineCode,
                    OV_MachineCode = slaveIDResponse.OVMachineCode.IsValid() ? slaveIDResponse.OVMachineCode: slaveIDResponse.MachineCode,
                    OemField1 = String.IsNullOrEmpty(slaveIDResponse.OEMField1) ? "" : slaveIDResponse.OEMField1,
                    OemField2 = string.IsNullOrEmpty(slaveIDResponse.OEMField2) ? "" : slaveIDResponse.OEMField2,
                    OemField3 = string.IsNullOrEmpty(slaveIDResponse.OEMField3) ? "" : slaveIDResponse.OEMField3,
                    OemId =  slaveIDResponse.OemId,
                    OV_OemID = slaveIDResponse.OVOemId.IsValid() ? slaveIDResponse.OVOemId : slaveIDResponse.OemId,
                };

                // SystemCode falls back to the OV OEM ID. It is used as the project key in the
                // paths and in the final project check.
                TargetOemInfo.SystemCode = slaveIDResponse.SystemCode.IsValid() ? slaveIDResponse.SystemCode : TargetOemInfo.OV_OemID;

                DeviceInfo = new DeviceInfoData()
                {
                    FirmwareVersion = $"{slaveIDResponse.FwVersion}",
                    BootloaderVersion = $"{slaveIDResponse.BlVersion}",
                    SerialNumber = string.IsNullOrEmpty(slaveIDResponse.SerialNumber) ? string.Empty : $"{slaveIDResponse.SerialNumber}",
                };

                DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] SinthesysLite.SLC3100 Found:\n" + $"FwVersion:{slaveIDResponse.FwVersion.ToString()}\n" +
                    $"BLVersion:{slaveIDResponse.BlVersion.ToString()}\n" + $"SerialNumber:{slaveIDResponse.SerialNumber}\n" +
                    $"Machine Code:{slaveIDResponse.MachineCode}\n" + $"OV_MachineCode:{slaveIDResponse.OVMachineCode}\n" + $"OEM_Name:{slaveIDResponse.OEM_Name}\n" +
                    $"OEM Code: {slaveIDResponse.OemId}\n" + $"OV_OMECode:{slaveIDResponse.OVOemId}\n" +
                    $"OEMDate:{slaveIDResponse.OEMDate.ToString()}\nOEMInfo:{slaveIDResponse.OEMInfo}\nOEMField1:{slaveIDResponse.OEMField1}\n" + $"OEMField2:{slaveIDResponse.OEMField2}\n" +
                    $"OEMField3: {slaveIDResponse.OEMField3}\n" + $"C3060 Built Info: {slaveIDResponse.BuildInfo}\n" + $"System Code: {slaveIDResponse.SystemCode}");

                var oemID = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_OemID : TargetOemInfo.OemId;

                //Find OEM that has the same uoi => ignored machineCode
                var rawMachineCode = TargetOemInfo.OV_OemID.IsValid() ? TargetOemInfo.OV_MachineCode : TargetOemInfo.MachineCode;
                // Traced through the fallbacks above, this is always the slave's OV machine code
                // when valid and otherwise its base machine code.
                var machineCode = slaveIDResponse.OVMachineCode.IsValid() ? slaveIDResponse.OVMachineCode : rawMachineCode;

                // The version comes from the slave response, as built in GetModbusProjectVersion.
                ProjectVersion = GetModbusProjectVersion(caller: "CustomInit");
                Paths.SetProductPath(oemID, TargetOemInfo.SystemCode, ProjectVersion, machineCode);
                PersonalPaths.SetProductPath(oemID, TargetOemInfo.SystemCode, ProjectVersion, machineCode);

                string error = WorkspacePackageProvider.EnsureWorkspacePackage(Paths, operation, false, GetDeviceIdiom(), GetCategoryTargetToDownload(), GetCategoriesToDownload(),
                    GetLanguagesToDownload(), GetEnvironment(), GetTenant(), await GetToken());

                if (!string.IsNullOrEmpty(error))
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ComponentsStrings.Error}:{error}");
                    DialogService.ShowMessage(new DialogMessageSettings(error, ComponentsStrings.Error, DialogMessageType.Error));
                }

                //Load manifest file from the packag downloaded
                ProductManifest = ProductManifest.Load(Paths.ManifestFilePath);

                //Show the manfiest
                if (IsVerboseEnabled && ProductManifest != null)
                    ShowDebugInfo(ProductManifest);

                #region Check target cf version

                // Fails when no .stc could be found or fetched, or when cts was cancelled. Cancel
                // then closes the workspace.
                var versionsChecked = GenerateCFFromTarget(cts, operation, useCustomModbus, useDefaultProfile, slaveIDResponse);

                if (!versionsChecked)
                {
                    Cancel();
                    return false;
                }

                #endregion

                CommissioningInfo info = null;

                if (Directory.Exists(Paths.MemoryLayoutFolder))
                {
                    var stcFile = Directory.GetFiles(Paths.MemoryLayoutFolder, "*.stc").FirstOrDefault();
                    if (stcFile != null)
                    {
                        info = CommissioningInfo.Load(stcFile);
                    }
                }

                if (info == null)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.UnableToLoadWorkspace}");
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Warning));
                    // ConfigureAwait does not wait here, so false is returned while the close is
                    // still running.
                    Close(true).ConfigureAwait(false);
                    return false;
                }

                var data = TryGetWorkspaceData(info);

                if (data == null)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.DownloadFailed}");
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.DownloadFailed, DialogMessageType.Warning));
                    Close(true).ConfigureAwait(false);
                    return false;
                }

                ApplicationInfo = info.Info;

                var profiles = new List<ProfileData>(data.Profiles);

                if (profiles.Count <= 0)
                {
                    var profile = RetrieveProfile();

                    if (profile != null)
                    {
                        error = ProfileMatch(profile, info.Info);
                        if (!string.IsNullOrEmpty(error))
                        {
                            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {error}");
                            DialogService.ShowMessage(new DialogMessageSettings(error, DialogMessageType.Warning));
                            Close(true).ConfigureAwait(false);
                            return false;
                        }

                        profiles.Add(profile);
                    }
                }

                if (IsPriberoUser)
                {
                    var priberoProfile = new ProfileData(Profile.ReservedPriberoProfile);

                    priberoProfile.Parameters = data.Parameters;

                    var writableParameters = data.Parameters.Where(item => item.Attributes != null && item.Attributes.Contains(ParameterAttributes.WriteOnline) && !item.ReadOnly);

                    foreach (var item in priberoProfile.Parameters)
                    {
                        if (writableParameters.Contains(item))
                            item.Attributes = item.Attributes.Concat(new[] { ParameterAttributes.BusinessSynchronized }).ToArray();
                    }

                    profiles.Add(priberoProfile);
                }

                if (profiles.Count <= 0)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.MissingProfiles}");
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MissingProfiles, DialogMessageType.Warning));
                    Close(true).ConfigureAwait(false);
                    return false;
                }

                data.Profiles = profiles.ToArray();

                operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 2, 2);
                operation.Message = CommissioningStrings.OpeningWorkspace;

                //Open the workspace
                Errs loadError = LoadWorkspace(data);

                if (loadError.NotOk())
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{loadError.ToString()}");

                    if (IsVerboseEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(loadError.ToString(), CommissioningStrings.DiagnosisInfo, DialogMessageType.Information));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Warning));
                    }

                    Close(true).ConfigureAwait(false);
                    return false;
                }

                var geomLayout = Workspace.Layouts.FirstOrDefault(l => l.Type == CommissioningLayoutType.VariableGeometry);
                var currentCrc = geomLayout.Crc;

                /*check if the 'STD' project matches with the variable on the device and sync the workspace*/
                foreach (var p in Workspace.Parameters)
                {
                    var paramInfo = geomLayout.GetParameter(p.Name);

                    if (paramInfo != null)
                    {
                        // Each parameter in the layout gets a monitored ModbusWatch over its group
                        // address and size, with the size cast to ushort. The watch shares cts.
                        p.Watch = new ModbusWatch(LegacyManager.ModbusManager, paramInfo.GroupAddress, (ushort)paramInfo.Size)
                        { IsMonitored = true, Cts = cts };
                    }
                }

                //These servers don't have a monitoring engine that happens when the user is in work mode
                if(useCustomModbus)
                LegacyManager.ModbusManager.FirstMonitoringCompleted += delegate { FirstMonitoringCompleted = true; };

                // Convert.ToUInt64 returns 0 for a null serial and throws FormatException for
                // non-numeric text, which leads to the catch.
                LegacyManager.ModbusManager.SetModbusDataModel(geomLayout.Size, Workspace.Info, TargetOemInfo, Convert.ToUInt64(slaveIDResponse.SerialNumber), useDelay);

                // On this path the workspace GUID must equal SystemCode, and the geometry CRC is
                // not compared.
                if (!Workspace.Info.Guid.Equals(TargetOemInfo.SystemCode))
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.Error}:{ApplicaStrings.ProjectIDMatchError}");
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ProjectIDMatchError, DialogMessageType.Warning));
                    Close(true).ConfigureAwait(false);
                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                // The failure handling matches InitAsync, except that Close is started without
                // awaiting.
                DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.UnableToLoadWorkspace}:{exception.Message}{Environment.NewLine}{exception.StackTrace}");

                if (IsVerboseEnabled)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, $"{exception.Message}{Environment.NewLine}{exception.StackTrace}", DialogMessageType.Information));
                }
                else
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Warning));
                }

                Close(true).ConfigureAwait(false);
                return false;
            }
        }

        //-----------------------------------------------------------------------------------------------------
        private string GetModbusProjectVersion(string caller)
        {
            // Uses the project release from the optional section when present. Otherwise it builds
            // "HWCode.MachineType.FWRelease", for example "3.12.105". The result is null when
            // there is no slave response.
            var applicaSection = CurrentSlaveIdResponse?.Data?.OptionalSections.OfType<ApplicaOptionalSection>().FirstOrDefault();
            var version = applicaSection?.ProjectRelease ?? (CurrentSlaveIdResponse == null ? null : $"{CurrentSlaveIdResponse.Data.HWCode}.{CurrentSlaveIdResponse.Data.MachineType}.{CurrentSlaveIdResponse.Data.FWRelease}");
            // The caller's name is logged together with the chosen version.
            DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {caller}: project version {version}");
            return version;
        }

        //-----------------------------------------------------------------------------------------------------
        private bool GenerateCFFromTarget(CancellationTokenSource cts, LoadingOperation operation, bool useCustomModbus, bool useDefaultProfile, ModbusReportSlaveResponse slaveIDResponse)
        {
            // The commissioning file of the package, else the one the device holds, saved beside the memory layout
            string stcFile = Directory.Exists(Paths.MemoryLayoutFolder) ? Directory.GetFiles(Paths.MemoryLayoutFolder, "*.stc").FirstOrDefault() : null;
            // Reading from the device is tried only without custom Modbus, so custom Modbus
            // targets rely on an .stc from the package.
            if (stcFile == null && !useCustomModbus)
            {
                LegacyManager.GetCommissioningInfo(out var commissioningInfo, slaveIDResponse.SlaveAddress, operation);
                if (commissioningInfo != null)
                {
                    Directory.CreateDirectory(Paths.MemoryLayoutFolder);
                    stcFile = Path.Combine(Paths.MemoryLayoutFolder, "Commissioning.stc");
                    // The info is written as Json.NET text to "Commissioning.stc", the file the
                    // caller then finds and loads with CommissioningInfo.Load.
                    File.WriteAllText(stcFile, Newtonsoft.Json.JsonConvert.SerializeObject(commissioningInfo));
                }
            }
            // Returns false when no .stc exists or cts was cancelled, for example after a custom
            // Modbus connection went Off.
            return stcFile != null && !cts.IsCancellationRequested;
        }

        //-----------------------------------------------------------------------------------------------------
        private void Cancel()
        {
            // The close is started without awaiting, so callers return before it finishes.
            Close(true).ConfigureAwait(false);
        }
    }
}
