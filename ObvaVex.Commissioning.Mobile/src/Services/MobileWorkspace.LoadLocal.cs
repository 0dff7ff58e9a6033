/*
 * Loads a commissioning workspace from local data and starts live monitoring of its parameters.
 * Parameter and language inputs are de-duplicated first. The workspace package is then ensured and
 * the manifest read. Commissioning info comes from the supplied parameters or, failing that, from
 * an XML file narrowed by filterNames. The resulting WorkspaceData is filtered through an optional
 * CSV, given languages and a default profile, and loaded. Watches are then attached, the profile
 * is activated, the wizard is read and monitoring starts. Any abort logs, shows a dialog and calls
 * Close(true).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Pribero.Compiler.Helpers;
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components;
using ObvaVex.Components.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.InternalErrors;
using ObvaVex.Mobile.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Utils;
using ObvaVex.Commissioning.Resources;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        #region Private methods

        /// <summary>
        /// Builds the workspace either from parametersInfo, when it is non-null and non-empty, or
        /// from the memory layout XML. filterNames is read only on the XML path. createWatch may be
        /// null, in which case workspace parameters get a null Watch. version, oemID, projectGUID
        /// and machineCode are only used when parametersInfo is supplied.
        /// </summary>
        private async Task LoadLocal(
                                    LoadingOperation operation,
                                    ParameterInfo[] parametersInfo,
                                    LanguageData[] metricsLanguages,
                                    string version,
                                    string oemID,
                                    string projectGUID,
                                    string machineCode,
                                    Func<ParameterInfo, BaseHttpWatch> createWatch,
                                    string[] filterNames)
        {
            // Every exception thrown below, including from the awaited token request, ends in the
            // catch block, which reports it and closes the workspace.
            try
            {
                // The connection is flagged alive before any loading, and no later step in this
                // method resets it.
                this.IsConnectionAlive = true;

                // Filter data before setting
                metricsLanguages = metricsLanguages?.Select(langData => new LanguageData()
                {
                    Name = langData.Name,
                    Values = langData.Values.DistinctBy(val => val.Name).ToArray()
                }).ToArray();

                // DistinctBy keeps the first occurrence of each name, so parameters named A, B, A
                // become A, B. Language values are reduced the same way per language above.
                if (parametersInfo != null && parametersInfo.Length > 0)
                {
                    parametersInfo = parametersInfo.DistinctBy(param => param.Name).ToArray();

                    // ProjectVersion is assigned before the two SetProductPath calls because both
                    // read it back from the property.
                    this.ProjectVersion = version;
                    this.Paths.SetProductPath(oemID, projectGUID, this.ProjectVersion, machineCode);
                    this.PersonalPaths.SetProductPath(oemID, projectGUID, this.ProjectVersion, machineCode);


                    // The generated info has a single layout named "Parameters" listing every
                    // parameter in input order. Guid.Parse throws on a malformed projectGUID,
                    // which lands in the catch block.
                    this.CurrentCommissioningInfo = new CommissioningInfo()
                    {
                        Parameters = parametersInfo,
                        Info = new ApplicationInfo()
                        {
                            Guid = System.Guid.Parse(projectGUID),
                            Version = this.ProjectVersion
                        },
                        Layouts = new CommissioningLayoutInfo[]
                        {
                            new CommissioningLayoutInfo()
                            {
                                Name = "Parameters",
                                Parameters = parametersInfo.Select(p => new ParameterLayoutInfo() { Name = p.Name }).ToArray()
                            }
                        }
                    };
                }

                WorkspacePathsProvider paths = this.Paths;
                LoadingOperation operation1 = operation;
                string deviceIdiom = this.GetDeviceIdiom();
                string targetToDownload = this.GetCategoryTargetToDownload();
                string[] downloadableCategories = this.GetCategoriesToDownload();
                string[] downloadableLanguages = this.GetLanguagesToDownload();
                string environment = this.GetEnvironment();
                string tenant = this.GetTenant();
                string accessToken = await this.GetToken();

                // The call receives false, the device idiom, category and language selections, and
                // the awaited access token. The code treats any non-empty returned string as an
                // error message.
                var error = WorkspacePackageProvider.EnsureWorkspacePackage(paths, operation1, false, deviceIdiom, targetToDownload, downloadableCategories, downloadableLanguages,
                    environment, tenant, accessToken);

                // Free memory
                paths = null;
                operation1 = null;

                // Free memory
                deviceIdiom = null;

                // Free memory
                targetToDownload = null;

                // Free memory
                downloadableCategories = null;

                // Free memory
                downloadableLanguages = null;

                // Free memory
                environment = null;

                // Free memory
                tenant = null;

                // A package error is only surfaced in verbose mode, and loading continues either
                // way with whatever already exists under Paths.
                if (this.IsVerboseEnabled && !string.IsNullOrEmpty(error))
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {error}");
                    this.DialogService.ShowMessage(new DialogMessageSettings(error, ComponentsStrings.Error, DialogMessageType.Error));
                }

                // The manifest path depends on the product path set above, and a null result is
                // tolerated here.
                this.ProductManifest = ProductManifest.Load(this.Paths.ManifestFilePath);

                if (this.IsVerboseEnabled && this.ProductManifest != null)
                    this.ShowDebugInfo(this.ProductManifest);

                // Only reached when no parameters were supplied. It takes the first top-level file
                // whose lowercased name ends in ".xml". Directory.GetFiles throws if the folder is
                // missing.
                if (this.CurrentCommissioningInfo == null)
                {
                    string xmlPath = Directory.GetFiles(Paths.MemoryLayoutFolder, "*", SearchOption.TopDirectoryOnly)
                                             .FirstOrDefault(f => f.ToLower().EndsWith(".xml"));
                    if (!string.IsNullOrWhiteSpace(xmlPath))
                    {
                        this.CurrentCommissioningInfo = this.LoadCommissioningInfoFromIsaiXml(xmlPath, null);
                        // only parameters defined in path
                        if (this.CurrentCommissioningInfo != null)
                        {
                            // Keeps only XML parameters whose names appear in filterNames, in
                            // filterNames order, matching case-sensitively. The layout still lists
                            // every filter name. For example, with filterNames [X, Y] and XML
                            // parameters [Y, Z], Parameters becomes [Y] while the layout lists X
                            // and Y.
                            List<ParameterInfo> parametersMergeList = new List<ParameterInfo>();
                            filterNames.ForEach(name =>
                            {
                                var existing = this.CurrentCommissioningInfo.Parameters.FirstOrDefault(p => p.Name.Equals(name));
                                if (existing != null)
                                {
                                    parametersMergeList.Add(existing);
                                }
                            });
                            this.CurrentCommissioningInfo.Parameters = parametersMergeList.ToArray();
                            this.CurrentCommissioningInfo.Layouts = new CommissioningLayoutInfo[]
                            {
                                new CommissioningLayoutInfo()
                                {
                                    Name = "Parameters",
                                    Parameters = filterNames.Select(name => new ParameterLayoutInfo() { Name = name }).ToArray()
                                }
                            };
                        }

                    }
                }
                // Null here means neither the supplied parameters nor the XML produced
                // commissioning info.
                if (this.CurrentCommissioningInfo == null)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] Xml not found or invalid.");

                    if (this.IsVerboseEnabled)
                    {
                        this.DialogService.ShowMessage(new DialogMessageSettings("Xml not found or invalid.", CommissioningStrings.DiagnosisInfo, DialogMessageType.Error));
                    }

                    // Close is not awaited, so this method returns while closing may still be
                    // running. The same pattern is used at every abort below.
                    this.Close(true).ConfigureAwait(false);
                    return;
                }


                // A single blank parameter name aborts the whole load.
                if (this.CurrentCommissioningInfo.Parameters.Any(p => string.IsNullOrWhiteSpace(p.Name)))
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.GetParametersMetadataError}");
                    this.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.GetParametersMetadataError, DialogMessageType.Warning));
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                // A null result aborts with the generic unable-to-load warning, whatever the
                // verbose setting.
                WorkspaceData workspaceData = this.TryGetWorkspaceData(this.CurrentCommissioningInfo);

                if (workspaceData == null)
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{ApplicaStrings.UnableToLoadWorkspace}");
                    this.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Warning));
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                // The title format receives 2 and 2, followed by the opening message.
                operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 2, 2);
                operation.Message = CommissioningStrings.OpeningWorkspace;

                // Load filter.csv information
                string csvPath = new string[] {
                    PathUtils.Combine(this.GetCurrentUIFolderPath(), "filter.csv"),
                    PathUtils.Combine(this.GetCurrentUIFolderPath(), "filtro.csv")
                }.FirstOrDefault(path => File.Exists(path));
                // filter.csv is checked before filtro.csv in the current UI folder, and only the
                // first existing file is used.
                if (!string.IsNullOrWhiteSpace(csvPath))
                {
                    using (var f = File.OpenText(csvPath))
                    {
                        var read = new CsvReader(f);
                        // The file is parsed with a header row and semicolon delimiters into
                        // FilterRow records.
                        read.Configuration.HasHeaderRecord = true;
                        read.Configuration.Delimiter = ";";
                        // A parameter is kept only if some row has its exact name and Exists equal
                        // to "yes", compared case-sensitively. Kept parameters are then ordered by
                        // the position of the first row carrying their name. For example, rows [B
                        // yes, A yes, C no] turn parameters [A, B, C] into [B, A].
                        var records = read.GetRecords<FilterRow>().ToList();

                        // filter and reorder parameters
                        workspaceData.Parameters = workspaceData.Parameters
                                                                .Where(parameter => records.Any(row => row.Name == parameter.Name && row.Exists == "yes"))
                                                                .OrderBy(p => records.IndexOf(records.First(r => r.Name == p.Name))).ToArray();
                    }
                }

                // The size warning appears only in verbose mode and only at 100 or more
                // parameters, for example 100 but not 99.
                if (this.IsVerboseEnabled && workspaceData.Parameters.Length >= 100)
                {
                    this.DialogService.ShowMessage(new DialogMessageSettings(
                        string.Format(ApplicaStrings.WarningTooMuchParameters, workspaceData.Parameters.Length),
                        CommissioningStrings.DiagnosisInfo,
                        DialogMessageType.Attention));
                }

                // Languages already in the workspace data take priority. metricsLanguages are
                // merged only when none exist, skipping names that are already present.
                var langs = new List<LanguageData>(workspaceData.Languages);
                if (langs.Count == 0)
                {
                    // Embedd languages in commissioning info
                    if (metricsLanguages == null)
                    {
                        // A null metricsLanguages is treated as empty, so the loop below adds
                        // nothing.
                        metricsLanguages = Array.Empty<LanguageData>();
                    }
                    foreach (LanguageData metricLanguage in metricsLanguages)
                    {
                        if (!langs.Any(item => item.Name == metricLanguage.Name))
                        {
                            langs.Add(metricLanguage);
                        }
                    }

                    workspaceData.Languages = langs.ToArray();
                }

                // Still empty after the merge, the languages fall back to one named "default",
                // built from the first XML file's extension entries using each entry's n and d.
                // Any missing section yields an empty value array.
                if (langs.Count == 0 && Directory.Exists(Paths.MemoryLayoutFolder))
                {
                    // Embedd languages in commissioning info
                    string isaiFilePath = Directory.GetFiles(Paths.MemoryLayoutFolder, "*", SearchOption.TopDirectoryOnly)
                                                 .FirstOrDefault(f => f.ToLower().EndsWith(".xml"));
                    if (isaiFilePath != null)
                    {
                        var isaiSections = ISAIHelper.Load(isaiFilePath);
                        langs.Add(new LanguageData() { Name = "default", Values = isaiSections?.isai_ext?.e?.Select(e => new LanguageValue(e.n, e.d)).ToArray() ?? Array.Empty<LanguageValue>() });
                    }

                }

                // Assigned again so that a language added by the XML fallback is kept.
                workspaceData.Languages = langs.ToArray();

                var profiles = new List<ProfileData>(workspaceData.Profiles);
                // Without profiles, one unnamed profile is created that holds every parameter left
                // after the CSV filter.
                if (profiles.Count == 0)
                    profiles.Add(new ProfileData(String.Empty) { Parameters = workspaceData.Parameters });
                workspaceData.Profiles = profiles.ToArray();

                Errs result = this.LoadWorkspace(workspaceData);

                // Verbose mode shows the detailed Errs text, and otherwise the generic warning.
                // The details are logged in both cases.
                if (result.NotOk())
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {CommissioningStrings.DiagnosisInfo}:{result}");
                    if (this.IsVerboseEnabled)
                    {
                        this.DialogService.ShowMessage(new DialogMessageSettings(result.ToString(), CommissioningStrings.DiagnosisInfo, DialogMessageType.Error));
                    }
                    else
                    {
                        this.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Warning));
                    }
                    this.Close(true).ConfigureAwait(false);
                    return;
                }
                // Watches are matched to commissioning parameters by case-sensitive name.
                // Workspace parameters without a match keep whatever Watch they already have.
                foreach (var parameter in this.Workspace.Parameters)
                {
                    var parameterInfo = this.CurrentCommissioningInfo.Parameters.FirstOrDefault(p => p.Name.Equals(parameter.Name));
                    if (parameterInfo != null)
                        parameter.Watch = createWatch?.Invoke(parameterInfo);
                }

                // SetProfile reports failure as a string, and any non-blank value aborts.
                string profileError = this.SetProfile();
                if (!string.IsNullOrWhiteSpace(profileError))
                {
                    DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.UnableToLoadWorkspace}:{profileError}");
                    if (this.IsVerboseEnabled)
                    {
                        this.DialogService.ShowMessage(new DialogMessageSettings(profileError, ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error));
                    }
                    else
                    {
                        this.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Warning));
                    }
                    this.Close(true).ConfigureAwait(false);
                    return;
                }

                // Active profile watches are flagged for monitoring in ascending Order. Profile
                // parameters with no watch are skipped.
                foreach (ProfileParameter profileParameter in this.ActiveProfile.Parameters.OrderBy(p => p.Order).ToArray())
                {
                    if (profileParameter.Watch != null)
                        profileParameter.Watch.IsMonitored = true;
                }

                // The handler removes itself after running, so FirstMonitoringCompleted is set on
                // the first event only.
                void OnFirstMonitoringCompleted(object sender, EventArgs eventArgs)
                {
                    this.FirstMonitoringCompleted = true;
                    this.HttpManager.FirstMonitoringCompleted -= OnFirstMonitoringCompleted;
                }

                // Subscribing before StartMonitoring ensures the first completion event cannot be
                // missed.
                this.HttpManager.FirstMonitoringCompleted += OnFirstMonitoringCompleted;

                // Wizard problems do not abort loading. The error and the wizard are both stored
                // for later use.
                var result2 = Pribero.Compiler.Helpers.WizardHelper.LoadAndValidate(this.Paths.WizardPath);
                this.ErrorWizard = result2.Error; this.Wizard = result2.Wizard;

                // Load completion is signalled before monitoring starts, so handlers run before
                // any monitoring cycle is requested.
                this.OnLoadCompleted();
                this.HttpManager.StartMonitoring();
            }
            catch (System.Exception exc)
            {
                // The log keeps the message and stack trace, while the dialog shows them only in
                // verbose mode.
                DebugLogsUtils.WriteLine($"[{DateTime.UtcNow}] {ApplicaStrings.UnableToLoadWorkspace} {exc.Message}:{exc.StackTrace}");

                if (this.IsVerboseEnabled)
                {
                    this.DialogService.ShowMessage(new DialogMessageSettings(exc.Message + ":" + Environment.NewLine + exc.StackTrace, ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Error));
                }
                else
                {
                    this.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToLoadWorkspace, DialogMessageType.Warning));
                }
                this.Close(true).ConfigureAwait(false);
            }

        }

        #endregion
    }
}
