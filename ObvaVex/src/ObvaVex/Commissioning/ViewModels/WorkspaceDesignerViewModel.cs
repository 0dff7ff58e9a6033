/*
 * Turns a connected runtime target into an open commissioning workspace and keeps that workspace
 * in step with the target afterwards. On connection, LoadWorkspaceFromTargetAsync runs a four-step
 * loading operation. It reads the commissioning info, embedded profiles and OEM data from the
 * target, points both path providers at the product, makes sure the cloud package is present, and
 * merges downloaded, embedded, personal and reserved profiles and languages into one
 * WorkspaceData. It then loads that data through LoadWorkspace, asks for profile access and starts
 * monitoring. Paths holds read-only cloud content, while PersonalPaths holds the configurations
 * and user settings that SaveWorkspace, LoadConfigurations and the user-settings methods write and
 * read. CloseWorkspace resets every piece of per-target state and runs at the start of each load,
 * so two targets never share state. Alarm views are built from profile parameters carrying log
 * attributes and kept in an id-keyed map.
 */
using Pribero.Compiler.DataModel;
using Pribero.Compiler.Helpers;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Extensions;
using ObvaVex.Commissioning.Mobile.Cpco;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Communication;
using static ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Components;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.DataLogs;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ObvaVex.Commissioning.ViewModels
{
    /// <summary>
    /// Provides a <see cref="WorkspaceManagerViewModel"/> so that any <see cref="ObvaVex.Targeting.CommissioningInfo"/> 
    /// could be managed based on a set of <see cref="ObvaVex.Commissioning.BusinessModels.Profile"/> linked to it.
    /// </summary>
    public class WorkspaceDesignerViewModel : WorkspaceManagerViewModel
    {
        #region Constants

        /// <summary>
        /// Default category to download
        /// </summary>
        private const string CATEGORY_TARGET = "applica";

        /// <summary>
        /// Vars file name without extension that contains association between variables and its types 
        /// </summary>
        private const string ASSOCIATION_FILE_NAME = "vars";
        /// <summary>
        /// Enums file name without extension that contains variables descriptions
        /// </summary>
        private const string DEFINITION_FILE_NAME = "enums";
        /// <summary>
        /// Pattern of file names that contains names of localized parameters and contains informations about labels(categories)
        /// </summary>
        private const string LABEL_FILES_SEARCH_PATTERN = "descr*.csv";

        private const string DEFAULT_LANGUAGE = "en-US";

        /// <summary>
        /// Category for desktop idiom
        /// </summary>
        private const string DESKTOP_IDIOM = "desktop";

        #endregion

        #region Fields

        /// <summary>
        /// Parameters referenced from visibility tags of other parameters
        /// </summary>
        private readonly List<ObvaVex.Commissioning.BusinessModels.Parameter> visibilityParameters = new();

        /// <summary>
        /// Runtime target on which workspace is currently connected
        /// </summary>
        private RuntimeTarget currentTarget;

        /// <summary>
        /// Flag that indicate if monitoring of target already retrieves all data
        /// <br></br>It is used to be sure that UI is ready to handle monitoring events
        /// </summary>
        private bool firstMonitoringCompleted;

        /// <summary>
        /// Filled by InitializeAlarms with ids 0, 1, 2… in the order of Workspace.Alarms, so an id
        /// is only meaningful until the next rebuild or CloseWorkspace clears the map.
        /// </summary>
        private IDictionary<int, Alarm> alarmsLogMap = new Dictionary<int, Alarm>();
        /// <summary>
        /// Configurations removed since the workspace opened. SaveWorkspace deletes their files
        /// before writing the current ones, so a configuration re-added under a removed name is
        /// still written. SaveWorkspace does not clear this list; only CloseWorkspace does, so
        /// every later save repeats those deletions.
        /// </summary>
        private List<Configuration> removedConfigurations = new List<Configuration>();
        #endregion

        #region Properties

        /// <summary>
        /// Paths to content downloaded from cloud
        /// </summary>
        public WorkspacePathsProvider Paths { get; } = new WorkspacePathsProvider { AppFolder = CommissioningConstants.CloudCacheDir };

        /// <summary>
        /// Personal paths (document and configurations)
        /// </summary>
        public WorkspacePathsProvider PersonalPaths { get; } = new WorkspacePathsProvider { AppFolder = CommissioningConstants.PersonalDir };

        /// <summary>
        /// Manuals relative to the oem
        /// </summary>
        public List<Manual> Manuals { get; } = new List<Manual>();

        /// <summary>
        /// Cleared in CloseWorkspace so that values gathered for one target do not carry over to
        /// the next.
        /// </summary>
        public Dictionary<string, object> AtviseVars { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Number of parallel requests that read the initial values of the parameters
        /// </summary>
        public int InitParametersValuesThreadPoolCount { get; set; } = 1;

        /// <summary>
        /// Indicates whether the last load of the workspace ended with the workspace loaded
        /// </summary>
        public bool LoadingComplete { get; set; }

        /// <summary>
        /// Indicates whether the first monitoring of target has retrieved all data
        /// </summary>
        public bool FirstMonitoringCompleted
        {
            get => this.firstMonitoringCompleted;
            // SetProperty raises the change notification, so the UI learns when the first
            // monitoring pass has finished. OnWorkspaceInitialized sets it to true, and
            // CloseWorkspace puts it back to false.
            set
            {
                this.SetProperty(ref this.firstMonitoringCompleted, value);
            }
        }

        /// <summary>
        /// Indicates whether <see cref="ObvaVex.Communication.CommMasterBase"/> has an active connection with target.
        /// </summary>
        public override bool IsConnectionAlive { get; set; }

        /// <summary>
        /// Indicates whether target device has a dynamic UI
        /// </summary>
        public bool IsDynamicUIAvailable { get; set; }

        /// <summary>
        /// Indicates whether target device has manuals
        /// </summary>
        public bool IsManualAvailable { get; set; }

        /// <summary>
        /// Indicates whether the current profile contains configuration parameters
        /// </summary>
        public bool IsConfigurationAvailable { get; set; }

        /// <summary>
        /// Indicates whether the current profile contains parameters to be cloned
        /// </summary>
        public bool IsCloneAvailable { get; set; }

        /// <summary>
        /// Gets or sets a project's version.
        /// <br></br>Relative to <see cref="ObvaVex.Targeting.CommissioningInfo.Version"/>
        /// </summary>
        public string ProjectVersion { get; set; }

        /// <summary>
        /// Current <see cref="OemInfo"/> entity retrieved by target.
        /// <br></br>It contains <see cref="Guid"/>s used to retrieve data from cloud; empty while no target is connected.
        /// </summary>
        public OemInfo TargetOemInfo { get; set; } = new OemInfo();

        /// <summary>
        /// Current <see cref="ObvaVex.Targeting.CommissioningInfo"/> retrieved by target.
        /// </summary>
        public CommissioningInfo CurrentCommissioningInfo { get; protected set; }

        /// <summary>
        /// Current <see cref="WorkspaceData"/> consists of <see cref="CommissioningInfo"/> and additional information relative to layout, tags, etc.
        /// </summary>
        public WorkspaceData CurrentWorkspaceData { get; protected set; }

        /// <summary>
        /// Current <see cref="ApplicationInfo"/> related to loaded <see cref="WorkspaceData"/>.
        /// <br></br>It can be retrieved directly by <see cref="CurrentCommissioningInfo"/> too.
        /// </summary>
        public ApplicationInfo ApplicationInfo { get; protected set; }

        /// <summary>
        /// Current <see cref="ProductManifest"/> relative to cloud content.
        /// </summary>
        public ProductManifest ProductManifest { get; set; }

        /// <summary>
        /// Set at the end of a successful target load from the wizard file under Paths.WizardPath.
        /// ErrorWizard receives the validation message from the same LoadAndValidate call, so both
        /// always describe the same file.
        /// </summary>
        public Wizard Wizard { get; set; }

        public string ErrorWizard { get; set; }

        /// <summary>
        /// Looked up in the registry service on every read rather than cached, so changing the
        /// "VerboseDebug" value affects the next check. It decides whether the manifest debug popup
        /// appears and whether load errors show their full stack trace.
        /// </summary>
        public bool IsVerboseEnabled
        {
            get
            {
                IoC.Instance.Resolve<IRegistryService>().TryGetValue("VerboseDebug", out bool verboseEnabled);
                return verboseEnabled;
            }
        }
        #endregion
        #region Commands

        private ICommand cmdOpenDocumentFolder = null;

        /// <summary>
        /// Command to open documents folder
        /// </summary>
        public ICommand CmdOpenDocumentFolder
        {
            // Created on first access and reused after that, so every binding gets the same
            // command instance.
            get
            {
                if (this.cmdOpenDocumentFolder == null)
                {
                    this.cmdOpenDocumentFolder = new DelegateCommand(this.OpenDocumentFolder);
                }

                return this.cmdOpenDocumentFolder;
            }
        }

        #endregion

        /// <summary>
        /// All state comes from the field and property initializers, so the constructor has nothing
        /// left to set.
        /// </summary>
        public WorkspaceDesignerViewModel()        {        }


        /// <summary>
        /// Only parameters that have a non-empty DefaultValue and the CONFIGURATION attribute are
        /// touched. Each default is copied into ConfigurationValue first, and SetConfigurationValue
        /// then stores that value into the given configuration. All of this runs inside
        /// ProcessParametersOperation with no workspace context.
        /// </summary>
        protected override void ApplyDefaultValuesToConfiguration(Configuration configuration)
        {
            ProcessParametersOperation(() =>
            {
                var defaultValueParameters = ActiveProfile.Parameters.Where(item => !string.IsNullOrEmpty(item.DefaultValue) && item.HasAttribute(ParameterAttributes.CONFIGURATION));

                foreach (var parameter in defaultValueParameters)
                {
                    parameter.ConfigurationValue = parameter.DefaultValue;
                    this.SetConfigurationValue(configuration, parameter);
                }
            }, WorkspaceContext.None);
        }
        /// <summary>
        /// Cloned configurations are refused outright here and never reach the base apply logic;
        /// every other type is handled by the base.
        /// </summary>
        protected override bool ApplyConfiguration(Configuration configuration)
        {
            if (configuration.Type == ConfigurationType.Cloned)
            {
                return false;
            }

            return base.ApplyConfiguration(configuration);
        }

        protected override void ExportConfiguration(ConfigurationData configurationData, string filePath)
        {
            // filter parameters supported by profile
            configurationData.Parameters = configurationData.Parameters.Where(p => this.ActiveProfile.GetParameter(p.Name) != null).ToArray();

            base.ExportConfiguration(configurationData, filePath);
        }

        /// <summary>
        /// Changing ConfigurationValue is blocked while the active configuration is read only,
        /// meaning a product definition or whatever the base treats as read only. All other
        /// properties, or the case with no active configuration, fall through to the base rule.
        /// </summary>
        protected override bool CanEditParameter(Parameter parameter, string propertyName)
        {
            if (propertyName is nameof(Parameter.ConfigurationValue) && this.ActiveConfiguration != null && this.IsConfigurationReadOnly(this.ActiveConfiguration))
            {
                return false;
            }

            return base.CanEditParameter(parameter, propertyName);
        }

        public override void CloseWorkspace()
        {
            // The save prompt comes before the base close, while the workspace is still open and
            // its modified state can still be checked.
            this.AskSaveWorkspace();
            this.CanClone = false;

            base.CloseWorkspace();

            // These collections and flags are cleared after the base close, so no per-target state
            // remains for the next connection.
            removedConfigurations.Clear();
            this.alarmsLogMap.Clear();

            this.IsDynamicUIAvailable = false;
            this.IsManualAvailable = false;
            this.IsConfigurationAvailable = false;
            this.IsCloneAvailable = false;
            this.Manuals.Clear();
            this.IsSetTimeAvailable = false;
            this.IsConnectionAlive = false;

            this.ProductManifest = null;
            this.ProjectVersion = null;
            // A fresh empty instance rather than null, matching the property initializer, so
            // readers of TargetOemInfo do not meet null after a close.
            this.TargetOemInfo = new OemInfo();
            this.ApplicationInfo = null;
            this.FirstMonitoringCompleted = false;
            this.currentTarget = null;
            this.CurrentCommissioningInfo = null;
            this.CurrentWorkspaceData = null;
            this.AtviseVars.Clear();
        }

        protected override void CopyConfiguration(Configuration configurationToCopy)
        {
            // The suggested name is the source name followed by "_" and the localized copy word. A
            // null answer means the user cancelled, and nothing is added.
            var configurationName = this.RequestConfigurationName($"{configurationToCopy.Name}_{ComponentsStrings.Copy}");
            if (configurationName == null)
            {
                return;
            }

            // The copy starts from the saved data of the source. Only parameters the active
            // profile defines are kept, and the result is always added as a Personal
            // configuration, whatever the source type was, so SaveWorkspace will write it.
            var configurationData = configurationToCopy.Save();
            // filter parameters supported by profile
            var parameters = new List<Commissioning.DataModels.ParameterData>();
            foreach (var parameter in configurationData.Parameters)
            {
                if (this.ActiveProfile.GetParameter(parameter.Name) is null)
                {
                    continue;
                }

                parameters.Add(parameter);
            }

            this.AddConfiguration(configurationName, parameters, configurationToCopy.Info, ConfigurationType.Personal);
        }

        protected override void CopyValuesToConfiguration()
        {
            // Takes values from the active profile's parameters only, not from every workspace
            // parameter.
            this.CopyValuesToConfiguration(this.ActiveProfile.Parameters);
        }

        protected override IEnumerable<Parameter> FilterVisibleParameters(IEnumerable<Parameter> parameters)
        {
            // Visibility subscriptions are rebuilt on every call. Old ValueChanged handlers are
            // detached first so that repeated filtering does not stack them, and the list is
            // refilled from the current parameters.
            var visibleParameters = new List<Parameter>();

            // for each watch parameter remove event handler
            foreach (var visibilityParameter in this.visibilityParameters)
            {
                if (visibilityParameter?.Watch != null)
                {
                    visibilityParameter.Watch.ValueChanged -= this.OnVisibilityParameterChanged;
                }
            }

            this.visibilityParameters.Clear();
            foreach (var parameter in parameters)
            {
                // Because && binds tighter than ||, the last two tests form one clause: a value
                // exists and its BOOL is true. So a parameter is visible when it has no visibility
                // parameter, when that parameter is passive, or when it holds true. A visibility
                // parameter that reads false hides it.
                if (parameter.VisibilityParameter == null // parameter is a simple parameter the visibility is always true
                    || parameter.VisibilityParameter.Watch == null // parameter is passive the visibility is always true
                    || parameter.VisibilityParameter.ValueUnion != null // the visibility parameter has a value
                        && parameter.VisibilityParameter.ValueUnion.Value.BOOL) // value is true
                {
                    // it is visible
                    visibleParameters.Add(parameter);
                }

                // The entry is chosen by Visibility but the stored item is VisibilityParameter,
                // which can be null; the ?. checks in both loops skip such entries. A visibility
                // parameter shared by several parameters is added once per reference, and
                // detaching also runs once per entry, so the two loops stay balanced.
                if (parameter.Visibility != null)
                {
                    this.visibilityParameters.Add(parameter.VisibilityParameter);
                }
            }

            // remove parameters in passive mode
            visibleParameters = visibleParameters.Where(item => item.Watch != null).ToList();

            // for each watch parameter add event handler
            foreach (var visibilityParameter in this.visibilityParameters)
            {
                // Subscribing to each live visibility parameter means any change in a controlling
                // value triggers OnVisibilityParameterChanged and a new parameter refresh.
                if (visibilityParameter?.Watch != null)
                {
                    visibilityParameter.Watch.ValueChanged += this.OnVisibilityParameterChanged;
                }
            }

            // The list passed on has already lost passive parameters (no Watch), so the base
            // filter only ever sees watched ones.
            return base.FilterVisibleParameters(visibleParameters);
        }

        protected override ConfigurationType GetDefaultConfigurationType()
        {
            // New configurations default to Personal, one of the two types SaveWorkspace writes to
            // disk.
            return ConfigurationType.Personal;
        }

        protected override void LoadTags()
        {
            // The "none" tag is created before any parameter tag, so it always exists even when no
            // parameter has tags.
            this.GetOrAddTag(NoneText);
            // Tags are gathered by parameter name across all profiles. The HashSet merges
            // duplicates, so P tagged {a} in one profile and {a, b} in another ends up with a and
            // b, each once.
            var varsToTags = new Dictionary<string, HashSet<string>>();
            foreach (var profile in this.Workspace.Profiles)
            {
                foreach (var parameter in profile.Parameters)
                {
                    foreach (var tagName in parameter.Data.Tags)
                    {
                        if (!varsToTags.Keys.Contains(parameter.Name))
                        {
                            varsToTags[parameter.Name] = new HashSet<string>();
                        }
                        varsToTags[parameter.Name].Add(tagName);
                    }
                }
            }
            foreach (var key in varsToTags.Keys)
            {
                // Names the workspace cannot resolve are skipped, and tags a parameter already has
                // are not attached a second time.
                var parameter = this.Workspace.GetParameter(key);
                if (parameter == null)
                {
                    continue;
                }

                foreach (var tagName in varsToTags[key])
                {
                    if (!parameter.HasTag(tagName))
                    {
                        var tag = this.GetOrAddTag(tagName);
                        parameter.Tags.Add(tag);
                    }
                }
            }
        }

        /// <summary>
        /// Load workspace with the specified <paramref name="workspaceData"/>
        /// </summary>
        protected override ObvaVex.InternalErrors.Errs LoadWorkspace(WorkspaceData workspaceData)
        {
            // create the workspace
            var result = base.LoadWorkspace(workspaceData);
            // A base failure is returned unchanged, and the multistate data, dynamic UI, manuals
            // and language are only set up once the workspace really exists.
            if (result.NotOk())
            {
                return result;
            }

            // The multistate folder depends on the product path set during target load, so this
            // must run after SetProductPath.
            IoC.Instance.Resolve<MultistateService>().Load(Paths.MultistateFolder);

            InitializeDynamicUi();
            InitializeManuals();

            InitializeLanguages();

            return InternalErrors.Errs.OK;
        }

        protected override bool OnTargetConnected(RuntimeTarget target, LoadingOperation operation)
        {
            // Returns true as soon as the base accepts the target. The workspace load itself runs
            // in the background through the loading service and finishes later.
            if (base.OnTargetConnected(target, operation))
            {
                this.LoadWorkspaceFromTargetAsync(target);
                return true;
            }

            return false;
        }

        protected override void OnTargetDisconnected(RuntimeTarget target, LoadingOperation operation)
        {
            // OEM info and project version are reset before the workspace closes, so nothing that
            // runs during the close sees the old target's data.
            this.TargetOemInfo = new OemInfo();
            this.ProjectVersion = null;

            if (this.Workspace.IsOpen)
            {
                this.CloseWorkspace();
            }

            this.IsConnectionAlive = false;

            base.OnTargetDisconnected(target, operation);
        }

        public override void SaveWorkspace()
        {
            // Nothing is written unless a workspace is open and marked as modified.
            if (!this.Workspace.IsOpen || !this.Workspace.IsModified)
            {
                return;
            }

            // retrieve only local configurations
            var configurations = this.Workspace.Save().Configurations.Where(item => item.Type == ConfigurationType.Personal || item.Type == ConfigurationType.Cloned);
            // Only Personal and Cloned configurations are written here; product definitions and
            // the other types stay out of the personal folder.
            var configurationsFolder = this.PersonalPaths.ConfigurationsFolder;

            // verify destination folder
            if (!Directory.Exists(configurationsFolder))
            {
                Directory.CreateDirectory(configurationsFolder);
            }

            foreach (var removedConfiguration in this.removedConfigurations)
            {
                // The extension rule matches the one used when writing below, so the file deleted
                // is the one that was saved. For example, a cloned configuration "Test" maps to
                // "Test.stclone" and a personal one to "Test.stconfiguration".
                var configurationName = $"{removedConfiguration.Name}" + (removedConfiguration.Type == ConfigurationType.Cloned ? ".stclone" : ".stconfiguration");
                FileUtils.DeleteSafe(ObvaVex.Utils.PathUtils.Combine(this.PersonalPaths.ConfigurationsFolder, configurationName));
            }

            foreach (var configurationData in configurations)
            {
                // Each configuration's file path is built from its name plus the type-based
                // extension, so configurations that share a name and type write to the same file.
                var configurationPath = ObvaVex.Utils.PathUtils.Combine(configurationsFolder, configurationData.Name + (configurationData.Type == ConfigurationType.Cloned ? ".stclone" : ".stconfiguration"));
                // save personal configurations
                configurationData.Save(configurationPath, true);
            }
        }

        public override bool SetCurrentTime()
        {
            // Sends the current UTC time together with the local time zone, and relies on the
            // active profile's RTC parameters; InitializeSetTime decides whether the command is
            // offered at all.
            return this.SetTime(DateTime.UtcNow, TimeZoneInfo.Local, this.ActiveProfile);
        }

        protected override void LoadUserSettings()
        {
            // The settings file lives in the personal version folder, so its location depends on
            // the product path of the connected target.
            string userSettingsPath = ObvaVex.Utils.PathUtils.Combine(this.PersonalPaths.VersionFolder, "settings.user");
            this.LoadUserSettings(userSettingsPath);
        }
        protected override void SaveUserSettings()
        {
            // Skipped when no workspace is open, since there would be no settings to store and the
            // product path might not be set.
            if (this.Workspace == null || !this.Workspace.IsOpen)
            {
                return;
            }

            var userSettings = this.StoreUserSettings(null);
            var userSettingsPath = ObvaVex.Utils.PathUtils.Combine(this.PersonalPaths.VersionFolder, "settings.user");

            if (!string.IsNullOrEmpty(userSettingsPath))
            {
                // The directory is created if needed before the XML is written, because the
                // version folder may not exist yet for a new product version.
                ObvaVex.Utils.DirectoryUtils.CreateDirIfNeeded(Path.GetDirectoryName(userSettingsPath));
                ObvaVex.Utils.XmlUtils.ToXml(userSettings).Save(userSettingsPath);
            }
        }

        protected override bool IsConfigurationReadOnly(Configuration cfg)
        {
            // Product definition configurations are always read only here, in addition to anything
            // the base already treats as read only.
            return cfg.Type == ConfigurationType.ProductDefinition || base.IsConfigurationReadOnly(cfg);
        }

        /// <summary>
        /// Runs the same sequence as OnTargetConnected but is a separate protected entry point. It
        /// calls the base handler directly, so any subclass override of OnTargetConnected is not
        /// invoked on this path.
        /// </summary>
        protected bool OnTestaTargetConnected(RuntimeTarget target, LoadingOperation operation)
        {
            if (base.OnTargetConnected(target, operation))
            {
                this.LoadWorkspaceFromTargetAsync(target);
                return true;
            }

            return false;
        }

        public virtual void OnLoadCompleted()
        {
            // Virtual hook called near the end of a successful target load, just before monitoring
            // starts.
            this.LoadingComplete = true;
        }

        #region Properties changed
        protected override void OnActiveProfileChanged(Profile profile)
        {
            base.OnActiveProfileChanged(profile);

            // The availability flags are recomputed only for a real profile; for null or NoProfile
            // they keep their current values.
            if (profile != null && profile != NoProfile)
            {

                this.InitializeSetTime();

                // Configuration and clone features are offered as soon as one parameter in the
                // profile carries the matching attribute.
                this.IsConfigurationAvailable = profile.Parameters.Any(p => p.HasAttribute(ParameterAttributes.CONFIGURATION));
                this.IsCloneAvailable = profile.Parameters.Any(p => p.HasAttribute(ParameterAttributes.CLONEABLE));
            }
        }

        protected override void OnActiveConfigurationChanged(Configuration configuration)
        {
            // Copying is allowed only for a real configuration that is neither a product
            // definition nor a clone. The flag is set before the base call, so anything the base
            // raises already sees the new value.
            this.CanCopyConfiguration = configuration != NoConfiguration && configuration.Type != ConfigurationType.ProductDefinition && configuration.Type != ConfigurationType.Cloned;

            base.OnActiveConfigurationChanged(configuration);
        }

        protected virtual ProfileData RetrieveProfile(CancellationToken? token = null)
        {
            // Opens a file picker in the "Profiles" folder of the platform documents directory,
            // filtered to .stprofile files. A cancelled or empty selection returns null.
            var profilesPath = ObvaVex.Utils.PathUtils.Combine(this.PlatformService.DocumentsDirectory, "Profiles");
            var fileSettings = new DialogFileSettings(CommissioningStrings.OpenProfile, null, ".stprofile", CommissioningStrings.Profile, profilesPath, false);
            var fileNames = this.DialogService.BrowseFile(fileSettings);
            if (fileNames == null || fileNames.Length == 0 || string.IsNullOrEmpty(fileNames[0]))
            {
                return null;
            }

            // Only the first selected file is read, through the SecuredData loader.
            return SecuredData<ProfileData>.Load(fileNames[0]);
        }

        protected override void RemoveConfiguration(Configuration configuration)
        {
            // The removal is recorded after the base removes it, so SaveWorkspace can delete the
            // matching file later.
            base.RemoveConfiguration(configuration);
            this.removedConfigurations.Add(configuration);
        }

        protected virtual Profile SelectProfile(out string password, CancellationToken? token = null)
        {
            password = null;

            // Fast path: with at most one profile, and that profile (if any) having no password,
            // it is returned without a dialog. An empty profile list therefore returns null.
            var selectedProfile = this.Workspace.Profiles.FirstOrDefault();
            if (this.Workspace.Profiles.Count <= 1 && selectedProfile?.Password == null)
            {
                return selectedProfile;
            }

            var profileLoginVM = new Commissioning.ViewModels.ProfileLoginViewModel
            {
                Profiles = this.Workspace.Profiles.ToArray(),
                Title = CommissioningStrings.ProfileSelection,
                SelectedProfile = selectedProfile
            };

            // Any result other than Ok counts as a cancelled login. It is logged, shown to the
            // user, and reported as null with no password.
            if (profileLoginVM.AppearDialog() != Components.Services.DialogResult.Ok)
            {
                DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, CommissioningStrings.AccessDenied, CommissioningStrings.LoginCanceled));

                this.DialogService.ShowMessage(new Components.Services.DialogMessageSettings(CommissioningStrings.LoginCanceled, CommissioningStrings.AccessDenied, DialogMessageType.Error, DialogButton.Ok, token));
                return null;
            }

            selectedProfile = profileLoginVM.SelectedProfile;
            // The password is passed back only when the chosen profile is protected; otherwise the
            // out value stays null.
            if (selectedProfile.Password != null)
            {
                password = profileLoginVM.Password;
            }

            return selectedProfile;
        }

        protected virtual void UpdateFirmware()
        {
            // Only logs and shows a critical message; callers end the load themselves right after
            // calling it.
            DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, CommissioningStrings.AccessDenied, CommissioningStrings.UpdateFirmwareMandatory));
            this.DialogService.ShowMessage(new Components.Services.DialogMessageSettings(CommissioningStrings.UpdateFirmwareMandatory, CommissioningStrings.AccessDenied, DialogMessageType.Critical));
        }

        /// <summary>
        /// Gets languages that should be downloaded from cloud
        /// </summary>
        public virtual string[] GetLanguagesToDownload()
        {
            // retrieve language that should be downloaded
            return ApplicationOptions.AvailableLanguages.Values.Select(lang => lang.Split('-').First()).ToArray();
        }

        /// <summary>
        /// Gets categories that should be downloaded from cloud
        /// </summary>
        public virtual string[] GetCategoriesToDownload()
        {
            // retrieve category that should be downloaded
            return new string[]
            {
                WorkspacePackageProvider.CATEGORY_CLONING,
                WorkspacePackageProvider.CATEGORY_CONFIGURATIONS,
                WorkspacePackageProvider.CATEGORY_I18N,
                WorkspacePackageProvider.CATEGORY_PROFILES,
                WorkspacePackageProvider.CATEGORY_VARIABLES_MODEL,
            };
        }

        /// <summary>
        /// Gets target category that should be downloaded from cloud
        /// </summary>
        public virtual string GetCategoryTargetToDownload()
        {
            // retrieve category target that should be downloaded
            return ViewModels.WorkspaceDesignerViewModel.CATEGORY_TARGET;
        }

        /// <summary>
        /// Gets the device idiom
        /// </summary>
        public virtual string GetDeviceIdiom()
        {
            // retrieve device idiom
            return ViewModels.WorkspaceDesignerViewModel.DESKTOP_IDIOM;
        }

        /// <summary>
        /// Gets the environment to be used to download content from
        /// </summary>
        public virtual string GetEnvironment()
        {
            // retrieve environment
            return null;
        }

        /// <summary>
        /// Gets the tenant to be used to download content from
        /// </summary>
        public virtual string GetTenant()
        {
            // retrieve tenant
            return null;
        }

        /// <summary>
        /// Gets the token to download content from cloud
        /// </summary>
        public virtual Task<string> GetToken()
        {
            // retrieve token
            return Task.FromResult<string>(null);
        }

        /// <summary>
        /// Returning false means a missing product manifest does not stop the load. An override
        /// returning true makes a missing manifest fatal, with a disconnect.
        /// </summary>
        public virtual bool CheckPackageValidity()
        {
            return false;
        }

        /// <summary>
        /// The value is handed to RetrieveLogs as the last managed log date, so by default no date
        /// limit is applied from this side.
        /// </summary>
        public virtual uint GetLastManagedTargetLogDate()
        {
            return 0;
        }

        /// <summary>
        /// Empty hook, called after retrieved logs have been cached with the device serial number
        /// parsed as hexadecimal.
        /// </summary>
        public virtual void StorePeriodicLogsOnLocalCache(CommissioningInfo commissioningInfo, DeviceLogs deviceLogs, ulong serialNumber)
        {

        }

        public virtual void ClearOldCachedLogs()
        {

        }

        /// <summary>
        /// Empty by default; overrides supply a name.
        /// </summary>
        public virtual string GenerateDefaultConfigurationName()
        {
            return string.Empty;
        }

        public virtual string GetMissingContentMessage()
        {
            // The same message is used both when the manifest is missing under a package-validity
            // check and when no profile is available at all.
            return CommissioningStrings.MissingDataForTargetCommunication;
        }

        /// <summary>
        /// Load configurations from download folder
        /// </summary>
        protected virtual ConfigurationData[] LoadConfigurations()
        {
            // Cloud configurations are read first and personal ones second, each from both
            // .stconfiguration and .stclone files. No merging by name happens here, so one name
            // can appear twice, once from each folder.
            var configurationsData = new List<ConfigurationData>();

            if (Directory.Exists(this.Paths.ConfigurationsFolder))
            {
                // Union removes duplicate paths between the two file lists. A folder that does not
                // exist is skipped rather than treated as an error.
                var files = Directory.GetFiles(this.Paths.ConfigurationsFolder, "*.stconfiguration").Union(Directory.GetFiles(this.Paths.ConfigurationsFolder, "*.stclone"));
                foreach (var path in files)
                {
                    // read configurations
                    configurationsData.Add(SecuredData<ConfigurationData>.Load(path));
                }
            }

            // add personal configurations
            if (Directory.Exists(this.PersonalPaths.ConfigurationsFolder))
            {
                var files = Directory.GetFiles(this.PersonalPaths.ConfigurationsFolder, "*.stconfiguration").Union(Directory.GetFiles(this.PersonalPaths.ConfigurationsFolder, "*.stclone"));
                foreach (var path in files)
                {
                    var configData = SecuredData<ConfigurationData>.Load(path);
                    // read configurations
                    configurationsData.Add(configData);
                }
            }

            return configurationsData.ToArray();
        }

        /// <summary>
        /// Load profiles from download folder
        /// </summary>
        protected virtual ProfileData[] LoadProfiles(CommissioningInfo commissioningInfo)
        {
            // Only downloaded profiles bound to this application are kept. ProfileMatch returns
            // null or empty when the profile's Guid equals the application Guid.
            var profilesData = new List<ProfileData>();

            if (Directory.Exists(this.Paths.ProfilesFolder))
            {
                foreach (var path in Directory.GetFiles(this.Paths.ProfilesFolder, "*.stprofile"))
                {
                    // read profile
                    var profile = SecuredData<ProfileData>.Load(path);

                    if (string.IsNullOrEmpty(this.ProfileMatch(profile, commissioningInfo.Info)))
                    {
                        profilesData.Add(profile);
                    }
                }
            }

            return profilesData.ToArray();
        }

        /// <summary>
        /// Load languages from download folder
        /// </summary>
        protected virtual LanguageData[] LoadLanguages()
        {
            var languagesData = new List<LanguageData>();
            if (Directory.Exists(this.Paths.LocalizationsFolder))
            {
                // Only one .sti18n file is used. If several exist, the first one the directory
                // listing returns supplies every language.
                var i18nFile = Directory.GetFiles(this.Paths.LocalizationsFolder, "*.sti18n").FirstOrDefault();

                if (i18nFile != null)
                {
                    var i18n = InternationalizationData.Load(i18nFile);

                    foreach (var lang in i18n.Languages)
                    {
                        languagesData.Add(lang);
                    }
                }
            }
            return languagesData.ToArray();

        }

        protected override void ToggleCfgComparingMode()
        {
            // Comparison mode always works against the active profile.
            this.ToggleCfgComparingMode(this.ActiveProfile);
        }

        protected override void InitializeSetTime()
        {
            // Availability is cleared first, so a missing profile or a missing RTC parameter
            // always leaves the command disabled.
            this.IsSetTimeAvailable = false;
            if (this.ActiveProfile == null || this.ActiveProfile == NoProfile)
            {
                return;
            }

            // SetTime is available if profile has RTCDate, RTCHour and RTCCommand parameters
            var parameterAttributes = this.ActiveProfile.Parameters.Where(p => p.Watch != null).SelectMany(p => p.Attributes);
            // Only watched parameters count, and the three RTC attributes may sit on different
            // parameters. A profile with RTC_DATE and RTC_HOUR but no RTC_COMMAND gets no set-time
            // command.
            this.IsSetTimeAvailable = parameterAttributes.Contains(ParameterAttributes.RTC_COMMAND)
                        && parameterAttributes.Contains(ParameterAttributes.RTC_HOUR)
                        && parameterAttributes.Contains(ParameterAttributes.RTC_DATE);
        }

        public void SetParameterValue(Parameter parameter, string newValue)
        {
            // A null parameter or value is ignored without any effect. The rest runs through
            // TaskUtils.DoAction.
            if (parameter == null || newValue == null)
            {
                return;
            }

            TaskUtils.DoAction(() =>
            {
                // Profile parameters use the private overload below; all other parameters are
                // handled inline.
                if (parameter is ProfileParameter profileParameter)
                {
                    this.SetParameterValue(profileParameter, newValue);
                }
                else
                {
                    // The new text is applied first so validation can judge it. If
                    // GetPropertyError reports anything, the old value is restored. For example,
                    // "abc" on a numeric parameter is rolled back and no command runs.
                    var oldValue = parameter.Value;
                    parameter.Value = newValue;

                    // check changes
                    if (!string.IsNullOrWhiteSpace(parameter.GetPropertyError(nameof(Parameter.Value))))
                    {
                        parameter.Value = oldValue;
                    }

                    // The command only runs when the stored value really changed. The selection is
                    // left pointing at this parameter afterwards, unlike the profile path.
                    if (parameter.Value != oldValue)
                    {
                        this.SelectedParameter = parameter;
                        this.CmdParameterChanged?.Execute(nameof(Parameter.Value));
                    }
                }
            }, nameof(SetParameterValue));
        }

        private void SetParameterValue(ProfileParameter parameter, string newValue)
        {
            // Unlike the general path, a valid value always runs the command, even if it equals
            // the old one. The selection is cleared again afterwards so the command only briefly
            // targets this parameter.
            var oldValue = parameter.Value;
            parameter.Value = newValue;

            // check changes
            if (!string.IsNullOrWhiteSpace(parameter.GetPropertyError(nameof(Parameter.Value))))
            {
                parameter.Value = oldValue;
                return;
            }

            this.SelectedParameter = parameter;
            this.CmdParameterChanged?.Execute(nameof(Parameter.Value));
            this.SelectedParameter = null;
        }

        protected string ProfileMatch(ProfileData profile, ApplicationInfo info)
        {
            // Returns an error text when the profile has no Info or belongs to another application
            // Guid, and null when it matches; callers check the result with IsNullOrEmpty.
            if (profile.Info == null || !profile.Info.Guid.Equals(info.Guid))
            {
                return CommissioningStrings.ProfileInvalidForApplication;
            }

            return null;
        }

        /// <summary>
        /// Request password to access profile if needed
        /// </summary>
        protected Profile TryAccessToProfile(CancellationToken? token = null)
        {
            // Loops until access is granted or given up. A cancelled selection returns null. A
            // protected profile chosen without a password is retried when more than one profile
            // exists; otherwise the method gives up with null.
            Profile selectedProfile = null;
            while (selectedProfile == null)
            {
                //select profile if there is more than one else return only available profile
                selectedProfile = this.SelectProfile(out var password, token);

                if (selectedProfile == null) // user has canceled login
                {
                    break;
                }

                if (selectedProfile.Password != null && password == null)
                {
                    selectedProfile = null;
                    if (this.Workspace.Profiles.Count > 1) // more than one profile password could be wrong or unset
                    {
                        continue;
                    }

                    break;
                }

                // check password
                if (selectedProfile.Password != null)
                {
                    // The typed password is converted to the password parameter's own value type
                    // and compared with the value currently read from the target. If parsing
                    // fails, reading fails, or the two differ, an error is shown and the loop asks
                    // again. For example, a stored value of 1234 accepts the text "1234".
                    var expectedUnion = new ValueUnion();
                    var error = selectedProfile.Password.ParseAndConvertValue(password, out expectedUnion);
                    var value = this.TryReadParameterValue(selectedProfile.Password);

                    if (!string.IsNullOrEmpty(error) || value == null || !value.Equals(expectedUnion))
                    {
                        DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, CommissioningStrings.AccessDenied, CommissioningStrings.WrongPassword));
                        this.DialogService.ShowMessage(new Components.Services.DialogMessageSettings(CommissioningStrings.WrongPassword, CommissioningStrings.AccessDenied, DialogMessageType.Error, DialogButton.Ok, token));
                        selectedProfile = null;
                    }
                }
            }

            return selectedProfile;
        }

        /// <summary>
        /// Load workspace data from content downloaded from cloud
        /// </summary>
        protected WorkspaceData TryGetWorkspaceData(CommissioningInfo commissioningInfo)
        {
            if (commissioningInfo == null)
            {
                // Without commissioning info there is nothing to convert, so null is returned.
                return null;
            }

            // ------------------------------------------CLONING-------------------------------------------
            var clonePath = ObvaVex.Utils.PathUtils.Combine(this.Paths.CloningFolder, "Parameters.xml");
            // When the cloning folder contains Parameters.xml, cloning is enabled and each listed
            // name found in the commissioning info gets the CLONEABLE bit OR-ed into its
            // attributes. Names the info lacks are ignored. The flag is set before conversion so
            // it carries into the workspace data.
            if (Directory.Exists(this.Paths.CloningFolder) && File.Exists(clonePath))
            {
                // ENABLE CLONING
                this.CanClone = true;
                var cloned = SecuredData<ProfileData>.Load(clonePath);
                foreach (var parameter in cloned.Parameters)
                {
                    var applicationParameter = commissioningInfo.GetParameter(parameter.Name);
                    if (applicationParameter != null)
                    {
                        applicationParameter.Attributes |= (uint)ParameterAttributes.CLONEABLE;
                    }
                }
            }

            // The package name comes from the manifest and is null when no manifest was loaded.
            // Languages, matching profiles and configurations are all read from disk at this
            // point.
            return WorkspaceConverter.ToWorkspaceData(commissioningInfo, this.ProductManifest?.PackageMeaningufulName, this.LoadLanguages(), this.LoadProfiles(commissioningInfo), this.LoadConfigurations());
        }

        /// <summary>
        /// Opens the workspace of a device read from its ISAI file: the parameters of its devices, its memory layouts and its alarms
        /// </summary>
        protected Task LoadDesignerAsync(CommissioningLayout layout, DiagnosticUnitsConverter converter)
        {
            // Builds fresh commissioning info that keeps the current Info and DeviceInfo, or empty
            // ones, flattens the parameters of every device in the layout, and copies its memory
            // layouts. It then loads the workspace with alarm names taken from the converter. A
            // failed load throws InvalidDataException, which faults the returned task.
            return Task.Run(() =>
            {
                var current = this.CurrentCommissioningInfo ?? new CommissioningInfo();
                this.CurrentCommissioningInfo = new CommissioningInfo
                {
                    Info = current.Info,
                    DeviceInfo = current.DeviceInfo,
                    Parameters = layout.Devices.SelectMany(device => device.Parameters).ToArray(),
                    Layouts = layout.Layout.ToArray()
                };
                this.CurrentWorkspaceData = this.TryGetWorkspaceData(this.CurrentCommissioningInfo);
                this.CurrentWorkspaceData.Alarms = converter.AlarmNames.Select(alarm => alarm.Name).ToArray();
                var result = this.LoadWorkspace(this.CurrentWorkspaceData);
                if (result.NotOk())
                {
                    throw new InvalidDataException(result.ToString());
                }
            });
        }

        /// <summary>
        /// Read the current value of specified parameter
        /// </summary>
        /// <remarks>Returns null if <paramref name="parameter"/> is passive</remarks>
        protected ValueUnion? TryReadParameterValue(Parameter parameter)
        {
            // Passive parameters and failed reads both give null, so callers cannot tell the two
            // cases apart.
            if (parameter.Watch == null)
            {
                return null;
            }

            if (parameter.Watch.Read(out var value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Load workspace from target retrieving layout of parameters and specific cloud data
        /// </summary>
        /// <param name="target">target on which workspace is connected</param>
        protected virtual void LoadWorkspaceFromTargetAsync(RuntimeTarget target)
        {
            // The operation is shown as step 1 of 4; the title is updated to steps 2, 3 and 4 as
            // the load moves on.
            var operation = new LoadingOperation(CommissioningStrings.RetrieveDevInfo, string.Format(CommissioningStrings.LoadWorkspaceTitle, 1, 4));

            this.LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                // The token is cancelled when the connection closes or is lost. It is passed to
                // the personal profile picker and the login checks so those dialogs can react to a
                // lost target. The handlers are removed again in the finally block.
                var ctSource = new CancellationTokenSource();

                EventHandler disconnectedEventHandler = delegate
                {
                    ctSource.Cancel();
                };

                try
                {
                    if (target?.Master != null)
                    {
                        target.Master.OnConnectionClose += disconnectedEventHandler;
                        target.Master.OnConnectionLost += disconnectedEventHandler;
                    }

                    // The previous workspace is closed, with its save prompt, before any new
                    // target state is assigned, so the resets in CloseWorkspace cannot wipe the
                    // new values.
                    this.CloseWorkspace();

                    this.IsConnectionAlive = true;
                    this.currentTarget = target;

                    // check update firmware
                    target.Master.GetRTOption(RTOptions.master, out var object_retval);

                    // A non-zero byte in the master option means a firmware update is required.
                    // The user is told and the load stops without a disconnect.
                    if (object_retval is byte updateFlag && updateFlag != 0)
                    {
                        this.UpdateFirmware();
                        return;
                    }

                    // retrieve data from target
                    this.CurrentCommissioningInfo = this.RetrieveCommissioningInfo(this.currentTarget, operation);

                    // No commissioning info from the target is also treated as a firmware update
                    // case.
                    if (this.CurrentCommissioningInfo == null)
                    {
                        // update firmware if device is a production device and there is no commissioning
                        this.UpdateFirmware();
                        return;
                    }

                    this.ApplicationInfo = this.CurrentCommissioningInfo.Info;

                    // retrieve profiles
                    var embeddedProfiles = this.RetrieveProfiles(this.currentTarget, operation).Where(profile => string.IsNullOrEmpty(this.ProfileMatch(profile, this.CurrentCommissioningInfo.Info))).ToArray();

                    // retrieve oem from target
                    var target_CurrentError = target.Master.GetRTOption(RTOptions.oemData, out var output_object_retval);

                    // Failing to read OEM data ends the session at once by disconnecting.
                    if (!string.IsNullOrEmpty(target_CurrentError))
                    {
                        target.Disconnect();
                        return;
                    }

                    // oem data
                    operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 2, 4);
                    operation.Message = CommissioningStrings.CheckingCloudContent;

                    // remember OEMInfo
                    this.TargetOemInfo = (OemInfo)output_object_retval;

                    // remember last downloaded version
                    this.ProjectVersion = this.CurrentCommissioningInfo.Info.Version;

                    // set path of already downloaded contents
                    var oemID = this.TargetOemInfo.OV_OemID.IsValid() ? this.TargetOemInfo.OV_OemID : this.TargetOemInfo.OemId;
                    // When the OV OEM id is valid, both the id and the machine code come from the
                    // OV fields; otherwise both come from the plain fields, so the pair always
                    // comes from one source.
                    var machineCode = this.TargetOemInfo.OV_OemID.IsValid() ? this.TargetOemInfo.OV_MachineCode : this.TargetOemInfo.MachineCode;

                    // Both providers get the same product coordinates, so cloud content and
                    // personal files for one product and version sit under parallel folders.
                    this.Paths.SetProductPath(oemID, this.CurrentCommissioningInfo.Info.Guid, this.CurrentCommissioningInfo.Info.Version, machineCode);
                    this.PersonalPaths.SetProductPath(oemID, this.CurrentCommissioningInfo.Info.Guid, this.CurrentCommissioningInfo.Info.Version, machineCode);

                    // retrieve current content from cloud
                    // if content is already completed it means that data of current version has been downloaded
                    // Instead if content could not be completed it means different situations:
                    // 1 - there is no connection and does not exist content for current version
                    // 2 - a newer version of pack must be downloaded
                    // ---> In both cases use older pack if it is possible
                    var paths = this.Paths;
                    var op = operation;
                    // The download inputs come from virtual getters. By default these are the
                    // desktop idiom, the CATEGORY_TARGET category, five content categories and the
                    // language prefixes of the available languages ("en-US" becomes "en"), with
                    // null environment, tenant and token.
                    var deviceIdiom = this.GetDeviceIdiom();
                    var category = this.GetCategoryTargetToDownload();
                    var categories = this.GetCategoriesToDownload();
                    var languages = this.GetLanguagesToDownload();
                    var environment = this.GetEnvironment();
                    var tenant = this.GetTenant();
                    var accessToken = await this.GetToken();

                    // A package error is shown but does not stop the load; whether enough content
                    // exists is decided by the manifest check below.
                    var error = WorkspacePackageProvider.EnsureWorkspacePackage(paths, op, false, deviceIdiom, category, categories, languages, environment, tenant, accessToken);
                    if (!string.IsNullOrEmpty(error))
                    {
                        DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, CommissioningStrings.Error, error));
                        this.DialogService.ShowMessage(new Components.Services.DialogMessageSettings(error, ComponentsStrings.Error, DialogMessageType.Error));
                    }

                    // The manifest may be null when no package is on disk. The debug popup only
                    // appears in verbose mode with a manifest present.
                    this.ProductManifest = ProductManifest.Load(this.Paths.ManifestFilePath);
                    if (this.IsVerboseEnabled && this.ProductManifest != null)
                    {
                        this.ShowDebugInfo(ProductManifest);
                    }

                    // A missing manifest is fatal only when CheckPackageValidity says so; in that
                    // case the user is told and the target is disconnected.
                    if (this.CheckPackageValidity() && this.ProductManifest == null)
                    {
                        DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, CommissioningStrings.Error, this.GetMissingContentMessage()));
                        this.DialogService.ShowMessage(new DialogMessageSettings(this.GetMissingContentMessage(), CommissioningStrings.Error, DialogMessageType.Error, DialogButton.Ok));

                        target.Disconnect();
                        return;
                    }

                    // some files could be retrieved and added to workspace 
                    this.CurrentWorkspaceData = this.TryGetWorkspaceData(this.CurrentCommissioningInfo);
                    // With no workspace data, the user is informed and the target is disconnected.
                    if (this.CurrentWorkspaceData == null)
                    {
                        DebugLogsUtils.WriteLine(string.Format("[{0}] {1}", DateTime.UtcNow, CommissioningStrings.DownloadFailed));
                        var message = CommissioningStrings.DownloadFailed;
                        this.DialogService.ShowMessage(new Components.Services.DialogMessageSettings(message, DialogMessageType.Information));

                        target.Disconnect();
                        return;
                    }

                    // check if connection is still alive
                    if (!target.Master.IsConnected())
                    {
                        // The download can take long, so the connection is checked again. If it is
                        // gone, the load stops without calling Disconnect.
                        return;
                    }

                    // -----------------------------------------------------------------------------------
                    // --------------------------------LANGUAGES------------------------------------------
                    // -----------------------------------------------------------------------------------

                    //load embedded languages if not downloaded and available
                    if (this.CurrentWorkspaceData.Languages == null || this.CurrentWorkspaceData.Languages.Length == 0)
                    {
                        // Languages embedded in the target are used only when the download
                        // supplied none.
                        var embeddedLanguages = this.RetrieveLanguages(this.currentTarget, operation);

                        var languagesToCheck = new List<LanguageData>(this.CurrentWorkspaceData.Languages);

                        foreach (var embeddedLanguage in embeddedLanguages)
                        {
                            // languages already present prevail over embedded ones
                            if (!languagesToCheck.Any(item => item.Name == embeddedLanguage.Name))
                            {
                                languagesToCheck.Add(embeddedLanguage);
                            }
                        }

                        // When names clash, languages already in the workspace win and embedded
                        // ones are skipped.
                        this.CurrentWorkspaceData.Languages = languagesToCheck.ToArray();
                    }

                    //---------------------FIRST PROFILE LIST-----------------------
                    var profilesToCheck = new List<ProfileData>(this.CurrentWorkspaceData.Profiles);
                    // Downloaded profiles win on a name clash. For example, downloaded "Service"
                    // plus embedded "Service" and "User" gives the downloaded Service and the
                    // embedded User.
                    foreach (var embeddedProfile in embeddedProfiles)
                    {
                        if (!profilesToCheck.Any(item => item.Name == embeddedProfile.Name))
                        {
                            profilesToCheck.Add(embeddedProfile);
                        }
                    }

                    // -----------------------------------------------------------------------------
                    // --------------------------------PERSONAL PROFILE-----------------------------
                    // -----------------------------------------------------------------------------
                    if (profilesToCheck.Count == 0)
                    {
                        // retrieve personal profile
                        var personalProfile = RetrieveProfile(ctSource.Token);

                        // A personal profile file is asked for only when neither the download nor
                        // the target gave any profile. A mismatch disconnects; a cancelled dialog
                        // leaves the list empty for the check below.
                        if (personalProfile != null)
                        {
                            // check loaded profile
                            error = this.ProfileMatch(personalProfile, CurrentCommissioningInfo.Info);
                            if (!string.IsNullOrEmpty(error))
                            {
                                DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, CommissioningStrings.Error, error));
                                this.DialogService.ShowMessage(new Components.Services.DialogMessageSettings(error, CommissioningStrings.Error, DialogMessageType.Error));

                                target.Disconnect();
                                return;
                            }

                            profilesToCheck.Add(personalProfile);
                        }
                    }

                    //------------------------CARELUSER--------------------------
                    // inject pribero user with employee attribute and reserved security level profile
                    if (this.IsPriberoUser)
                    {
                        // For the privileged user, a reserved profile is built over all workspace
                        // parameters. Parameters with the SECURITY_LEVEL attribute that are not
                        // read only also get the CONFIGURATION attribute, so they show up among
                        // configuration parameters.
                        var priberoUserProfile = new ProfileData("ReservedPriberoProfile")
                        {
                            Parameters = this.CurrentWorkspaceData.Parameters
                        };

                        // add pribero parameters
                        var priberoParameters = this.CurrentWorkspaceData.Parameters.Where(item => item.Attributes != null && item.Attributes.Contains(ParameterAttributes.SECURITY_LEVEL) && !item.ReadOnly);

                        foreach (var priberoParameter in priberoUserProfile.Parameters)
                        {
                            if (priberoParameters.Contains(priberoParameter))
                            {
                                priberoParameter.Attributes = priberoParameter.Attributes.Concat(new[] { ParameterAttributes.CONFIGURATION }).ToArray();
                            }
                        }

                        profilesToCheck.Add(priberoUserProfile);
                    }

                    // With still no profile from any source, the missing-content message is shown
                    // and the target is disconnected.
                    if (profilesToCheck.Count == 0)
                    {
                        DebugLogsUtils.WriteLine(string.Format("[{0}] {1}:{2}", DateTime.UtcNow, CommissioningStrings.Error, this.GetMissingContentMessage()));
                        this.DialogService.ShowMessage(new DialogMessageSettings(this.GetMissingContentMessage(), CommissioningStrings.Error, DialogMessageType.Error, DialogButton.Ok));

                        target.Disconnect();
                        return;
                    }

                    this.CurrentWorkspaceData.Profiles = profilesToCheck.ToArray();

                    // -----------------------------------------------------------------------------------
                    // --------------------------------DEVICE LOGS----------------------------------------
                    // -----------------------------------------------------------------------------------
                    IoC.Instance.Resolve<IRegistryService>().TryGetValue("LogMgmtDownloadOnConnection", out bool downloadLogsOnConnection);
                    // Device logs are downloaded during connection only when the registry value
                    // "LogMgmtDownloadOnConnection" is true. Retrieval can be long, so the
                    // connection is checked again afterwards.
                    if (downloadLogsOnConnection)
                    {
                        operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 3, 4);
                        operation.Message = CommissioningStrings.RetrievingDeviceLogs;
                        this.RetrieveLogsFromTarget(operation);

                        // check if connection is still alive
                        if (!target.Master.IsConnected())
                        {
                            return;
                        }
                    }

                    // -----------------------------------------------------------------------------------
                    // -----------------------------------LOAD WORKSPACE----------------------------------
                    // -----------------------------------------------------------------------------------
                    operation.Title = string.Format(CommissioningStrings.LoadWorkspaceTitle, 4, 4);
                    operation.Message = CommissioningStrings.OpeningWorkspace;
                    // The workspace is loaded only after the profiles and languages above are
                    // final, since LoadWorkspace builds everything from CurrentWorkspaceData.
                    if (this.LoadWorkspace(this.CurrentWorkspaceData).NotOk())
                    {
                        target.Disconnect();
                        return;
                    }

                    // check if connection is still alive
                    if (!target.Master.IsConnected())
                    {
                        return;
                    }

                    // The parameter layout is loaded before profile access is checked, so the
                    // password parameter is already laid out when it is read.
                    this.LoadParametersLayout(target);

                    // A refused or cancelled login ends the session by disconnecting.
                    var profile = this.TryAccessToProfile(ctSource.Token);
                    if (profile == null)
                    {
                        target.Disconnect();
                        return;
                    }

                    // Setting the active profile runs OnActiveProfileChanged, which works out the
                    // set-time, configuration and clone availability.
                    this.ActiveProfile = profile;

                    // set parameters as monitored
                    foreach (var parameter in this.Workspace.Parameters)
                    {
                        // Every watched parameter is marked for monitoring; passive ones have no
                        // Watch and are skipped.
                        if (parameter.Watch != null)
                        {
                            parameter.Watch.IsMonitored = true;
                        }
                    }

                    // Subscribed before monitoring starts so the first completed pass is not
                    // missed. OnWorkspaceInitialized detaches itself after the first call.
                    this.currentTarget.Memory.FirstMonitoringCompleted += this.OnWorkspaceInitialized;

                    //check wizard file
                    var (wizardError, wizard) = WizardHelper.LoadAndValidate(this.Paths.WizardPath);
                    this.ErrorWizard = wizardError;
                    this.Wizard = wizard;

                    this.OnLoadCompleted();
                    this.Monitoring?.Start();
                }
                catch (Exception ex)
                {
                    // Any unexpected error is logged and reported, in full detail when verbose
                    // debugging is on and as a generic message otherwise, and the target is then
                    // disconnected.
                    DebugLogsUtils.WriteLine(string.Format("[{0}] Error on loading workspace:{1}{2}{3}", DateTime.UtcNow, ex.Message, Environment.NewLine, ex.StackTrace));
                    this.LoggerService.Error($"Error on loading workspace", ex);

                    if (this.IsVerboseEnabled)
                    {
                        this.DialogService.ShowMessage(new Components.Services.DialogMessageSettings($"Error on loading workspace:{ex.Message}{Environment.NewLine}{ex.StackTrace}", CommissioningStrings.Error, DialogMessageType.Error));
                    }
                    else
                    {
                        this.DialogService.ShowMessage(new Components.Services.DialogMessageSettings(CommissioningStrings.UnableToOpenWorkspace, CommissioningStrings.Error, DialogMessageType.Error));
                    }
                    target.Disconnect();
                }
                finally
                {
                    // Runs on every exit, including the early returns, so the cancellation
                    // handlers never outlive this load.
                    if (target?.Master != null)
                    {
                        target.Master.OnConnectionClose -= disconnectedEventHandler;
                        target.Master.OnConnectionLost -= disconnectedEventHandler;
                    }
                }
            });
        }

        private void OnVisibilityParameterChanged(object sender, WatchValue e)
        {
            // refresh parameters
            this.ProcessParametersOperation(null, WorkspaceContext.None);
        }

        private void OnWorkspaceInitialized(object sender, EventArgs eventArgs)
        {
            // One-shot handler: it flags the first completed monitoring pass, then detaches from
            // the memory that raised it.
            this.FirstMonitoringCompleted = true;
            // detach handler
            if (sender is CommMemory memory)
            {
                memory.FirstMonitoringCompleted -= this.OnWorkspaceInitialized;
            }
        }

        private void OpenDocumentFolder()
        {
            // Opens the documents folder of the cloud content for the connected product.
            TaskUtils.DoAction(() => this.PlatformService.OpenFilePath(this.Paths.DocumentsFolder), nameof(this.OpenDocumentFolder));
        }

        protected void InitializeAlarms()
        {
            // Needs an active profile. Only parameters with a log alarm, status or timestamp
            // attribute are considered as alarm parts.
            this.alarmsLogMap.Clear();
            var logAlarmsGroups = new List<Parameter>();
            foreach (var param in this.ActiveProfile.Parameters)
            {
                if (param.Attributes.Contains(ParameterAttributes.LOG_ALARM) ||
                    param.Attributes.Contains(ParameterAttributes.LOG_ALARM_STATUS) ||
                    param.Attributes.Contains(ParameterAttributes.LOG_ALARM_TIMESTAMP))
                {
                    logAlarmsGroups.Add(param);
                }
            }

            int ID = 0;
            foreach (var logAlarmGroupName in this.Workspace.Alarms)
            {
                // Each alarm group takes the first parameter of each kind whose name starts with
                // the group name, ignoring case. For "Alarm01", "ALARM01_Code" and "alarm01_time"
                // become code and timestamp, and with no status match Status stays null. A group
                // name that is a prefix of another one also matches that one's parameters.
                var alarm = new Alarm
                {
                    Code = logAlarmsGroups.FirstOrDefault((ObvaVex.Commissioning.BusinessModels.Parameter param) =>
                    param.Attributes.Contains(ParameterAttributes.LOG_ALARM) && param.Name.StartsWith(logAlarmGroupName, StringComparison.OrdinalIgnoreCase)),
                    TimeStamp = logAlarmsGroups.FirstOrDefault((ObvaVex.Commissioning.BusinessModels.Parameter param) =>
                    param.Attributes.Contains(ParameterAttributes.LOG_ALARM_TIMESTAMP) && param.Name.StartsWith(logAlarmGroupName, StringComparison.OrdinalIgnoreCase)),
                    Status = logAlarmsGroups.FirstOrDefault((ObvaVex.Commissioning.BusinessModels.Parameter param) =>
                    param.Attributes.Contains(ParameterAttributes.LOG_ALARM_STATUS) && param.Name.StartsWith(logAlarmGroupName, StringComparison.OrdinalIgnoreCase))
                };
                // Ids follow the position in Workspace.Alarms, starting at 0.
                alarm.Id = ID;
                this.alarmsLogMap.Add(alarm.Id, alarm);
                ID++;
            }
        }

        public IEnumerable<Alarm> GetAlarms()
        {
            return this.alarmsLogMap.Values;
        }

        public IEnumerable<Alarm> GetActiveAlarms()
        {
            // Keeps alarms whose code text is set and is not zero, sorts them newest first by
            // timestamp value and groups them by code. GroupBy keeps that order, so each group's
            // first entry is its latest. A code counts as active only when that latest entry has
            // status 0. For example, code 5 at t2 with status 0 and t1 with status 1 gives the t2
            // entry.
            return this.alarmsLogMap.Values.Where(alarm => alarm.Code?.Value != null
                                                            && !string.IsNullOrWhiteSpace(alarm.Code.Value)
                                                            && int.Parse(alarm.Code.Value) != 0)
                                            .OrderByDescending(alarm => alarm.TimeStamp?.Value)
                                            .GroupBy(alarm => alarm.Code.Value)
                                            .Select(g =>
                                            {
                                                // only the first alarm on date x and with index y is active
                                                if (g.FirstOrDefault().Status?.ValueUnion?.INT == 0)
                                                {
                                                    return g.FirstOrDefault();
                                                }
                                                return null;
                                            }).Where(alarm => alarm != null).ToList();
        }

        public IEnumerable<Alarm> GetAlarmsHistory()
        {
            // Same code filter as the active list, but every entry is kept, newest first, without
            // grouping or a status check.
            return this.alarmsLogMap.Values.Where(alarm => alarm.Code != null
                                                            && !string.IsNullOrWhiteSpace(alarm.Code.Value)
                                                            && int.Parse(alarm.Code.Value) != 0)
                                            .OrderByDescending(alarm => alarm.TimeStamp?.Value)
                                            .ToList();
        }

        public Alarm GetAlarmsLog(int alarmId)
        {
            // The dictionary indexer throws for an unknown id; TryGetAlarmsLog is the non-throwing
            // form.
            return this.alarmsLogMap[alarmId];
        }

        public bool TryGetAlarmsLog(int alarmId, out Alarm alarm)
        {
            return this.alarmsLogMap.TryGetValue(alarmId, out alarm);
        }

        public void ResetAlarms()
        {
            // Does nothing when the active profile has no RESET_ALARMS parameter. Otherwise it
            // writes true, formatted for that parameter's data kind, through the parameter-changed
            // command, then restores the previous selection.
            var resetAlarmParam = this.ActiveProfile.Parameters.FirstOrDefault(p => p.HasAttribute(ParameterAttributes.RESET_ALARMS));
            if (resetAlarmParam is null)
            {
                return;
            }

            var savedParam = this.SelectedParameter;
            this.SelectedParameter = resetAlarmParam;
            this.SelectedParameter.Value = new ValueUnion(true).ToText(this.SelectedParameter.DataKind);
            this.CmdParameterChanged?.Execute(nameof(Parameter.Value));
            this.SelectedParameter = savedParam;
        }

        public void ResetAlarm(int ID)
        {

        }

        public void WipeHistory()
        {
            // Same write pattern as ResetAlarms, aimed at the first LOG_ERASE parameter. The
            // selection is swapped only for the duration of the command.
            var wipeAlarmHistoryParam = this.ActiveProfile.Parameters.FirstOrDefault(p => p.HasAttribute(ParameterAttributes.LOG_ERASE));
            if (wipeAlarmHistoryParam is null)
            {
                return;
            }

            var savedParam = this.SelectedParameter;
            this.SelectedParameter = wipeAlarmHistoryParam;
            this.SelectedParameter.Value = new ValueUnion(true).ToText(this.SelectedParameter.DataKind);
            this.CmdParameterChanged?.Execute(nameof(Parameter.Value));
            this.SelectedParameter = savedParam;
        }

        public void RetrieveLogsFromTarget(LoadingOperation operation)
        {
            // Needs loaded commissioning info and workspace data; without them nothing is
            // retrieved.
            if (this.CurrentCommissioningInfo == null || this.CurrentWorkspaceData == null)
            {
                return;
            }

            var lastManagedLogDate = this.GetLastManagedTargetLogDate();
            // An empty error string together with non-null logs means success. Boot logs are
            // included, and the last managed date from GetLastManagedTargetLogDate is passed
            // along.
            if (string.IsNullOrWhiteSpace(this.currentTarget.RetrieveLogs(this.CurrentCommissioningInfo, retrieveBootLogs: true, lastManagedLogDate, operation, out var deviceLogs)) && deviceLogs != null)
            {
                deviceLogs.Geolocation = GeolocationPosition.Unknown;

                // save logs using cloudCache format
                deviceLogs.CacheCloudLogsInfo(this.CurrentCommissioningInfo, this.CurrentWorkspaceData.Languages, null, 0, this.currentTarget.Name);

                // The serial number text is parsed as hexadecimal, so "1A" becomes 26.
                // Convert.ToUInt64 returns 0 for a null string.
                this.StorePeriodicLogsOnLocalCache(this.CurrentCommissioningInfo, deviceLogs, Convert.ToUInt64(this.DeviceInfo?.SerialNumber, 16));
            }
        }

        /// <summary>
        /// Show a popup with useful information to the pribero user to download the correct pack.
        /// </summary>
        public void ShowDebugInfo(ProductManifest productManifest)
        {
            // Lists the manifest fields someone needs to locate the matching package.
            var manifestInfo =
                Environment.NewLine + Environment.NewLine + "CONTENT MANAGER COORDINATES"
                + Environment.NewLine + "MachineCode: " + productManifest.MachineCode
                + Environment.NewLine + "OemID: " + productManifest.OemID
                + Environment.NewLine + "PackageMeaningufulName: " + productManifest.PackageMeaningufulName
                + Environment.NewLine + "PackageRevision: " + productManifest.PackageRevision
                + Environment.NewLine + "ProjectID: " + productManifest.ProjectID
                + Environment.NewLine + "ProjectVersion: " + productManifest.ProjectVersion;

            var contentInfo = string.Empty;
            // The pack contents are listed only when both OemID and ProjectID are set. They are
            // the subfolder names of the first folder under the cache entry named OemID-ProjectID.
            if (!string.IsNullOrWhiteSpace(productManifest.OemID) && !string.IsNullOrWhiteSpace(productManifest.ProjectID))
            {
                var languages = Directory.GetDirectories(Directory.GetDirectories(CommissioningConstants.CloudCacheDir + "/" + productManifest.OemID + "-" + productManifest.ProjectID).FirstOrDefault()).Select(directory => new DirectoryInfo(directory).Name).ToList();
                contentInfo = Environment.NewLine + Environment.NewLine + "PACK CONTENTS"
                + Environment.NewLine + string.Join(Environment.NewLine, languages) + Environment.NewLine + Environment.NewLine;
            }

            var infoPacket = manifestInfo + contentInfo;

            DebugLogsUtils.WriteLine(string.Format("[{0}] Diagnosis: packet info:{1}", DateTime.UtcNow, infoPacket));

            IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(infoPacket, "Diagnosis: packet info", DialogMessageType.Information));
        }

        public void InitializeManuals()
        {
            if (!Directory.Exists(this.Paths.DocumentsFolder))
            {
                // When the folder or the documents are missing, only the flag is cleared; the
                // Manuals list is left as it was.
                this.IsManualAvailable = false;
                return;
            }
            var listDocuments_PDF = Directory.GetFiles(this.Paths.DocumentsFolder, "*.pdf", SearchOption.AllDirectories);
            // A pattern with a three-letter extension also matches longer extensions in .NET, so
            // index.html files are found too. Any name ending in "index" also matches the pattern.
            var listDocuments_HTML = Directory.GetFiles(this.Paths.DocumentsFolder, "*index.htm", SearchOption.AllDirectories);
            if (listDocuments_PDF.Count() == 0 && listDocuments_HTML.Count() == 0)
            {
                this.IsManualAvailable = false;
                return;
            }
            this.Manuals.Clear();

            foreach (var path in listDocuments_PDF)
            {
                var name = Path.GetFileNameWithoutExtension(path);

                this.Manuals.Add(new Manual
                {
                    Name = name,
                    Path = path,
                    Type = Manual.ManualType.PDF
                });
            }

            foreach (var path in listDocuments_HTML)
            {
                // An HTML manual is named after and points to the folder holding its index page.
                // For example, Docs/Guide/index.htm gives a manual called "Guide" with the path
                // Docs/Guide.
                var doc_dir = Path.GetDirectoryName(path);
                var name = Path.GetFileName(doc_dir);

                this.Manuals.Add(new Manual
                {
                    Name = name,
                    Path = doc_dir,
                    Type = Manual.ManualType.HTML
                });
            }

            // PDF manuals are named by their file name without extension, and the availability
            // flag is true once at least one manual was added.
            this.IsManualAvailable = this.Manuals.Count > 0;
        }

        protected void InitializeDynamicUi()
        {
            // Only ever sets the flag to true; CloseWorkspace is what clears it between targets.
            if (File.Exists(ObvaVex.Utils.PathUtils.Combine(GetCurrentUIFolderPath(), "index.htm")))
            {
                this.IsDynamicUIAvailable = true;
            }
        }

        public virtual string GetCurrentUIFolderPath()
        {
            // The desktop UI folder by default; overrides can point at another idiom's folder.
            return this.Paths.UIDesktopFolder;
        }

        /// <summary>
        /// Choose current language
        /// </summary>
        protected void InitializeLanguages()
        {
            // The two-letter code of the default thread UI culture is upper-cased for the lookup,
            // so "it" is looked up as "IT". If no language matches, the first workspace language
            // is used, or null if there are none.
            this.ActiveLanguage = this.Workspace.GetLanguage(CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant()) ?? this.Workspace.Languages.FirstOrDefault();
        }
        #endregion
    }
}
