using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.BusinessModels.Reports;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Compression;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.ViewModels;
using File = System.IO.File;
using Exception = System.Exception;
using ObvaVex.Modbus;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Mobile;
using DirectoryInfo = System.IO.DirectoryInfo;
using ObvaVex.Targeting.Services;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components.Services;
using CategoryParameter = ObvaVex.Commissioning.BusinessModels.CategoryParameter;
using Parameter = ObvaVex.Commissioning.BusinessModels.Parameter;
using static ObvaVex.Targeting.DataLogs.AlarmDataLog;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// <see cref="IWorkspaceDesignerViewModel"/> mobile implementation for <see cref="IWorkspaceDesignerViewModel"/>
    /// </summary>
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        #region Workspace

        /// <summary>
        /// Loads the actual workspace file
        /// </summary>
        protected override void LoadWorkspaceFile()
        {
            var workspaceData = LoadWorkspaceData(WorkspaceName);
            var parametersMergeList = new List<ParameterInfo>();

            foreach (var data in workspaceData.Parameters)
            {
                var param = this.CurrentCommissioningInfo.Parameters.FirstOrDefault(p => p.Name == data.Name);
                if (param != null)
                {
                    // Restore the values
                    SetParameterValue(data);
                    // Merge the parameters on the workspace
                    MergeWorkspaceParam(param, workspaceData);
                    parametersMergeList.Add(param);
                }
            }

            // Contains the name of essential parameters that should always be added to the parameter merge list
            var essentialParameters = new List<string>(new [] { "Diag_LCHIST_List" , "Diag_LCMES_List" , "Diag_LOGLIVE_List" , 
                                                                "Diag_LCLIVE_List" , "Diag_LCCFG_List", "Diag_DAQ1_TRENDS_List" , 
                                                                "DiagAnalyser_DAQ1_BITS_List" });
            void saveIfExists(string name)
            {
                var param = this.CurrentCommissioningInfo.Parameters.FirstOrDefault(param => param.Name == name);
                if (param != null) parametersMergeList.Add(param);
            }

            essentialParameters.ForEach(saveIfExists);
            // Force the update of the ProfileParameter Tag (some parameters tag was not been correctly updated in order to merge the parameters)
            WorkspaceFixForProfileParameterTag(parametersMergeList);
        }

        /// <summary>Loads the workspace data from the workspace name</summary>
        private WorkspaceData LoadWorkspaceData(string workspaceName)
        {
            // Restore legacy workspaces                
            // Delete files or directories with the same name as the zip
            string zipFilePath = PathUtils.Combine(PersonalPaths.PersonalRootFolder, "workspaces", workspaceName+".iecwks");
            this.DeleteWorkspaceOldFiles(zipFilePath);                

            // Decompress
            string tempFolder = FileManager.GetTempPath();
            try
            {                                  
                ObvaVex.Compression.ZipUtils.ExtractZipFile(File.OpenRead(zipFilePath), tempFolder);
                string basicFilePath = PathUtils.Combine(FileManager.GetTempPath(), this.WorkspaceName+Constants.WorkspaceBinaryFilesExtension);
                return XmlUtils.FromXml<WorkspaceData>(basicFilePath);
            }
            finally
            {                                
                // Delete workspace temp files
                ObvaVex.Utils.FileUtils.EraseFolder(tempFolder);
                ObvaVex.Utils.FileUtils.DeleteFolder(tempFolder);
            }
        }

        /// <summary>Sets the parameter value.</summary>
        private void SetParameterValue(ParameterData data)
        {
            var commInfoParam = CurrentCommissioningInfo.Parameters.FirstOrDefault(p => p.Name == data.Name);
            var param = Workspace.Parameters.FirstOrDefault(p => p.Name == data.Name);
            if (param is null) return;
            if (data.Value is null) return;

            // Currently there is no better way to check if a parameter is a diagnostic or analyser parameter
            if (param is CategoryParameter catParam &&                  ( catParam.Tag == ModelsConstants.DiagnosticsTag || 
                                                                        catParam.Tag == ModelsConstants.DiagnosticTempTag || 
                                                                        catParam.Tag == ModelsConstants.DiagnosticBinTag || 
                                                                        catParam.Tag == ModelsConstants.DiagnosticTimeTag || 
                                                                        catParam.Tag == ModelsConstants.AnalyserTag ))
            {
                param.DataValue.SetMobilizedValue(data.Value);
            }
            else if ((PresentationTypes)commInfoParam.PresentationType == PresentationTypes.BitMask)
            {
                try
                {
                    param.DataValue.SetValue(data.Value);
                }
                catch (System.OverflowException e)
                {
                    ExceptionManager.Trace(nameof(MobileWorkspace), nameof(LoadWorkspaceFile) + "# ignoring OverflowException e=" + e.Message);
                }
            }
            else // 'Standard non bitmask'
            {
                param.DataValue.SetValueAsInweb(data.Value, Workspace.WorkspaceTargetInformation, new NumericTypesTranslator());
            }
        }

        /// <summary>Merge the parameters on the workspace.</summary>
        private void MergeWorkspaceParam(ParameterInfo p, WorkspaceData dataContext)
        {
            // Merge on the workspace
            var parameterData = dataContext.Parameters.FirstOrDefault(data => data.Name == p.Name);
            var index = Workspace.Parameters.IndexOf(pp => pp.Name.Equals(p.Name));
            if (index >= 0)Workspace.Parameters[index] = MergeParameter(parameterData, p);
            else
            {
                // Inserted parameter
                ProfileData profileFile = ModelsManagerListFilter.TranslateList(ActiveProfile, ((DeviceInfo)this.DeviceInfo).IOLink);

                int insertionIndex = ActiveProfile.Parameters.IndexOf(pp => pp.Name == p.Name);
                int lowestIndex = 0;

                // We were not able to add the new parameter. We will simply append it at the end of the list
                void appendAtEnd() => Workspace.Parameters.Add(MergeParameter(parameterData, p));

                // Insert the parameter after the first correct parameter already contained in the project
                void insertAfterFirstCorrectParam()
                {
                    while (--insertionIndex >= lowestIndex)
                    {
                        if (ActiveProfile.Parameters[insertionIndex] is ProfileParameter pp)
                        {
                            Parameter prevPar = Workspace.GetParameter(pp.Name);
                            if (prevPar != null)
                            {
                                int correctIndex = Workspace.Parameters.IndexOf(prevPar) + 1;
                                if (correctIndex > 0)
                                {
                                    Workspace.Parameters.Insert(correctIndex, MergeParameter(parameterData, p));
                                    break;
                                }
                                else appendAtEnd();
                            }
                        }
                    }
                    if (insertionIndex < lowestIndex) appendAtEnd();
                }

                insertAfterFirstCorrectParam();
            }
        }

        /// <summary>Iterates through each parameter to fix invalid parameter Tag's.</summary>
        private void WorkspaceFixForProfileParameterTag(List<ParameterInfo> parametersMergeList)
        {
            foreach (Parameter p in Workspace.Parameters)
            {
                if (p is ProfileParameter pp && string.IsNullOrEmpty(pp.Tag))
                {
                    ParameterInfo info = parametersMergeList.FirstOrDefault(param => param.Name == p.Name);
                    if (info != null)
                    {
                        pp.Tag = info.Tag;
                    }
                }
            }
        }

        private Parameter MergeParameter(ParameterData dataContext, ParameterInfo p)
        {
            var result = new Parameter(p, dataContext.Ignore, dataContext.Visible, dataContext.LastAppliedValue, dataContext.LastSentValue);

            // Support previous ObvaVex.Mobile's workspace file type validation (0.8.6.0 or prior)
            // naming check between previous and new workspace file types to prevent conflicts.
            if (dataContext.Visible) result.Visible = true;
            if (dataContext.NoValue) result.NoValue = true;
            if (dataContext.Capture) result.Capture = true;

            // Backward compatible with previous format on 0.8.8.0 or prior
            string tag = string.IsNullOrEmpty(dataContext.Tag) ? dataContext.Profile : dataContext.Tag;
            result.Tag = tag;

            // To eliminate the migration from iec class to value unions during the first time the file is loaded
            result.DataValue.IecNumericType = null;

            // Unit translation
            // WARNING: Losing of time, we should deprecate this (workspace file will be in inweb format )
            if (p.PresentationType != PresentationTypes.String && p.DataType != DataTypes.Pw)
            {
                if (!string.IsNullOrEmpty(dataContext.Unit))
                {
                    if (dataContext.ProfileAtTimeOfSave == ((DeviceInfo)this.DeviceInfo).productCodeHigh)
                    {
                        result.ISAI_UoM = short.Parse(dataContext.Unit);
                    }
                    else
                    {
                        // Here we need to load original factory workspace products (foe example, worspace sema CT-FS r1 |r2 upgrade to CT-FS r3)
                        if (p.DataType == DataTypes.Float)
                        {
                            UnitOfMeasure unitFrom = TargetingEnumsTranslations.GetUnitTranslation(UnitOfMeasure.Parse(p.UoM), ((DeviceInfo)this.DeviceInfo).Category);
                            UnitOfMeasure unitTo = UnitScale.GetBaseUnitType(unitFrom, (((DeviceInfo)this.DeviceInfo).UnitScale));

                            if (float.TryParse(dataContext.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float savedValue))
                            {
                                DefaultConversions.TryConvert(unitFrom, savedValue, unitTo, out float valInTargetUnit);
                                result.DataValue.GetValue().FLOAT = valInTargetUnit;
                            }
                        }
                    }
                }
            }

            if (Workspace.WorkspaceTargetInformation.AdvLoggerSupport)
            {
                result.DataValue.Slot = dataContext.Slot;
                result.DataValue.Category = (DataCategory)dataContext.Category;
            }

            if (dataContext.Tag == "Diag_LCLIVE_List" || dataContext.Tag == "Diag_LOGLIVE_List" || dataContext.Tag == "Diag_DAQ1_TRENDS_List" || dataContext.Tag == "DiagAnalyser_DAQ1_BITS_List")
            {
                // Always show
                result.Visible = true;
            }

            // Custom name and description
            result.Custom = new CustomParameter(p.Name, p.Description, dataContext.CustomName, dataContext.CustomDescription, dataContext.CustomHelp);

            // Scalar correction
            result.Custom.ScalarCorrection = dataContext.ScalarCorrection;

            result.Changed = dataContext.Changed;

            return result;
        }

        /// <summary>
        /// Exports the available alarms
        /// </summary>
        /// <returns></returns>
        public string ExportActiveAlarms()
        {
            string path = CreateAlarmsCSV(LoadAlarmsDataActive(), $"{BleDeviceName}_{TargetOemInfo.OV_MachineCode}_{Workspace.Info.Version}_active_alarms_log_{ApplicationUtils.RemoveInvalidCharacters(DateTime.Now.ToString(DateUtils.DateTimeFormat))}.csv", false);
            return path;
        }

        /// <summary>
        /// Exports the alarms history
        /// </summary>
        /// <returns></returns>
        public string ExportAlarmHistory()
        {
            string path =  CreateAlarmsCSV(LoadAlarmsDataHistory(), $"{BleDeviceName}_{TargetOemInfo.OV_MachineCode}_{Workspace.Info.Version}_history_alarms_log_{ApplicationUtils.RemoveInvalidCharacters(DateTime.Now.ToString(DateUtils.DateTimeFormat))}.csv", true);
            return path;
        }

        /// <summary>
        /// Exports the logs
        /// </summary>
        public void ExportLogs()
        {
            // This updates the logs on the public (logs folder from shared folder of the app)
            this.RetrieveLogsFromDevice(new LoadingOperation(), true);

            var items = this.RetrieveStoredLogsForDeviceAsync(this.DeviceInfo?.SerialNumber).Result;
            if (items != null)
            {
                items.GroupBy(s => s.LogName).ForEach(group =>
                {
                    try
                    {
                        var excelWorkbookPath = System.IO.Path.Combine(Utils.ApplicationUtils.NotifyRoot(), this.BleDeviceName + "_" + this.TargetOemInfo.OV_MachineCode + "_" + this.Workspace.Info.Version + "_" + group.Key + "_" + ApplicationUtils.RemoveInvalidCharacters(DateTime.Now.ToString(DateUtils.DateTimeFormat)).Replace(":", ".") + ".xlsx");
                        var collectionByDate = group.GroupBy(log => log.Date).OrderBy(timeStampGroup => timeStampGroup.Key).Select(timestampGroup => new LogsForTimestamp()
                        {
                            TimestampString = timestampGroup.FirstOrDefault()?.TimeStampString,
                            AssociatedLogs = timestampGroup.OrderBy(log => log.VarName).ToList()
                        }).ToList();

                        var headers = collectionByDate.FirstOrDefault()?.AssociatedLogs?
                            .Select(l => new
                            {
                                Name = l.VarName,
                                UomSymbol = l.ISAI_UoM.HasValue ? ISAIConversionService.GetConvertedSymbol(l.ISAI_UoM) : BaseDataPresentationItem.ConversionService.GetSymbol(l.UoM),
                                Description = ActiveLanguage.GetValue(l.VarName)
                            })
                            .ToDictionary(
                                l => l.Name,
                                l => string.IsNullOrWhiteSpace(l.UomSymbol) ? l.Description : $"{l.Description} [{l.UomSymbol}]");
                        ExcelUtils.WriteTwoWayTable(excelWorkbookPath, collectionByDate, headers);
                    }
                    catch
                    {
                        ObvaVex.IoC.Instance.Resolve<IDialogService>().ShowMessage(
                            new ObvaVex.Components.Services.DialogMessageSettings(ApplicaStrings.Error));
                    }
                });
            }
        }

        /// <summary>
        /// Exports the device info
        /// </summary>
        /// <returns></returns>
        public async Task<string> ExportDeviceInfo()
        {
            var path = await ExportDeviceInfo(new InfoViewModel().DeviceInfos);
            return path;
        }

        /// <summary>
        /// Deletes all work files that might be on the personal folder
        /// </summary>
        public void DeleteAllWorkFiles()
        {
            try
            {
                // Remove the logs
                if (System.IO.Directory.Exists(PersonalPaths.LogsFolder))
                {
                    System.IO.Directory.Delete(PersonalPaths.LogsFolder, true);
                }

                // Remove the eventlogs
                if (System.IO.Directory.Exists(PersonalPaths.DevicesLogsFolder))
                {
                    System.IO.Directory.Delete(PersonalPaths.DevicesLogsFolder, true);
                }

                // Remove the software logs
                if (System.IO.Directory.Exists(PersonalPaths.SoftwareLogFolder))
                {
                    System.IO.Directory.Delete(PersonalPaths.SoftwareLogFolder, true);
                }
            }
            catch
            {
                // Used only in debug
            }
        }
        #region Mobius Serialization support

        /// <summary>
        /// Serializes the given workspace
        /// </summary>
        /// <param name="bleDeviceName">The device name</param>
        public void SerializeWorkspace(string bleDeviceName)
        {
            // Ignore parameters on this profile (if required)
            IgnoreChildParameters(this.Workspace);

            // Disable ignored
            IgnoreParameters(this.Workspace);

            // Serializes the workspace
            base.SerializeWorkspace(bleDeviceName);
        }

        /// <summary>
        /// Ignore the parameters that are not on the active profile, when a profile is active
        /// </summary>
        /// <param name="root">Root configuration to save on workspace</param>
        private void IgnoreChildParameters(Configuration<Parameter> root)
        {
            if (root == null || this.ActiveProfile == NoProfile)
                return;

            root.Parameters.Where(parameter => this.ActiveProfile.GetParameter(parameter.Name) == null).ForEach(parameter => parameter.Ignore = true);
        }

        /// <summary>
        /// Ignore parameters
        /// </summary>
        /// <param name="root">Root configuration to save on workspace</param>
        private void IgnoreParameters(Configuration<Parameter> root)
        {
            if (root == null)
                return;

            // Ignore child parameters
            root.Parameters.ForEach(parameter =>
            {
                switch (parameter)
                {
                    case CommandParameter _:
                    case DiagnosticsParameter _:
                    case AnalyserParameter _:
                    case TemperatureDiagnosticsParameter _:
                    case BackupSessionParameter _:
                    case PC20SettingsParameter _:
                        parameter.Ignore = true;
                        break;
                }
            });

            // Categories
            root.Categories.ForEach(IgnoreParameters);
        }
        #endregion

        #endregion
    }
}
