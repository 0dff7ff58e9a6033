using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Serialization;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.DataModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Communication;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using ObvaVex.InternalErrors;
using ObvaVex.Modbus.Message;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Targeting.Services;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.ViewModels
{
    /// <summary>
    /// Context of an operation on the parameters
    /// </summary>
    public enum WorkspaceContext
    {
        /// <summary>
        /// The operation does not change the active configuration
        /// </summary>
        None,

        /// <summary>
        /// The operation changes the active configuration
        /// </summary>
        Configuration
    }

    /// <summary>
    /// Moment of a download of binaries to a target that is announced to the listeners of the target
    /// </summary>
    public enum TargetOperation
    {
        /// <summary>
        /// The binaries are about to be written
        /// </summary>
        BeforeFlash,

        /// <summary>
        /// The binaries were written
        /// </summary>
        AfterFlash
    }

    /// <summary>
    /// Settings of the user kept for a product version ("settings.user")
    /// </summary>
    public class UserSettings
    {
        public string Language { get; set; }

        public string Configuration { get; set; }
    }

    /// <summary>
    /// Manages a <see cref="BusinessModels.Workspace"/> opened on a runtime target: the active profile, configuration and language,
    /// the parameters shown, their writing to the target and its monitoring.
    /// </summary>
    public abstract class WorkspaceManagerViewModel : NotificableEntity, IDisposable
    {
        #region Constants

        /// <summary>
        /// Name of the empty profile, configuration and tag
        /// </summary>
        public const string NoneText = "(None)";

        /// <summary>
        /// Period of the monitoring of the parameters, in milliseconds
        /// </summary>
        private const int MONITORING_PERIOD = 1000;

        /// <summary>
        /// Extension of the saved workspaces (a zip holding the workspace data as XML)
        /// </summary>
        private const string WORKSPACE_EXTENSION = ".iecwks";

        #endregion

        #region Fields

        private readonly List<Tag> tags = new List<Tag>();
        private Profile activeProfile = NoProfile;
        private Configuration activeConfiguration = NoConfiguration;
        private Language activeLanguage;
        private Parameter selectedParameter;
        private DeviceInfoData deviceInfo;
        private bool canClone;
        private bool canCopyConfiguration;
        private bool isSetTimeAvailable;
        private bool isCfgComparingMode;
        private ICommand cmdParameterChanged;
        private CancellationTokenSource monitoring;

        #endregion

        protected WorkspaceManagerViewModel()
        {
            this.TargetsManager = IoC.Instance.Resolve<ITargetsManager>();
            if (this.TargetsManager != null)
            {
                this.TargetsManager.TargetConnected += (sender, target) => this.OnTargetConnected(target, new LoadingOperation());
                this.TargetsManager.TargetDisconnected += (sender, target) => this.OnTargetDisconnected(target, new LoadingOperation());
            }
        }

        #region Properties

        /// <summary>
        /// Profile shown when no profile is active
        /// </summary>
        public static Profile NoProfile { get; } = new Profile(NoneText, new ProfileParameter[0], null);

        /// <summary>
        /// Configuration active when none is chosen
        /// </summary>
        public static Configuration NoConfiguration { get; } = new Configuration(new ConfigurationData { Name = NoneText }, new Workspace());

        public Workspace Workspace { get; } = new Workspace();

        /// <summary>
        /// Name of the saved workspace (<see cref="SerializeWorkspace"/>, <see cref="LoadWorkspaceFile"/>)
        /// </summary>
        public string WorkspaceName { get; protected set; }

        public ITargetsManager TargetsManager { get; }

        public IDialogService DialogService => IoC.Instance.Resolve<IDialogService>();

        public ILoadingService LoadingService => IoC.Instance.Resolve<ILoadingService>();

        public IPlatformService PlatformService => IoC.Instance.Resolve<IPlatformService>();

        protected LoggerService LoggerService { get; } = new LoggerService();

        /// <summary>
        /// Monitoring of the target the workspace is opened on, null while no target is connected
        /// </summary>
        protected Task Monitoring { get; private set; }

        public Profile ActiveProfile
        {
            get => this.activeProfile;
            set
            {
                if (this.SetProperty(ref this.activeProfile, value ?? NoProfile))
                {
                    this.OnActiveProfileChanged(this.activeProfile);
                }
            }
        }

        public Configuration ActiveConfiguration
        {
            get => this.activeConfiguration;
            set
            {
                if (this.SetProperty(ref this.activeConfiguration, value ?? NoConfiguration))
                {
                    this.OnActiveConfigurationChanged(this.activeConfiguration);
                }
            }
        }

        /// <summary>
        /// Language of the descriptions of the parameters
        /// </summary>
        public Language ActiveLanguage
        {
            get => this.activeLanguage;
            set
            {
                this.SetProperty(ref this.activeLanguage, value);
                this.Workspace.Localize(value);
            }
        }

        /// <summary>
        /// Identity of the connected device, null while none is connected
        /// </summary>
        public DeviceInfoData DeviceInfo
        {
            get => this.deviceInfo;
            set => this.SetProperty(ref this.deviceInfo, value);
        }

        public Parameter SelectedParameter
        {
            get => this.selectedParameter;
            set => this.SetProperty(ref this.selectedParameter, value);
        }

        /// <summary>
        /// Parameters of the active profile that are shown
        /// </summary>
        public BindingList<Parameter> VisibleParameters { get; } = new BindingList<Parameter>();

        /// <summary>
        /// Categories of the parameters of the workspace
        /// </summary>
        public IEnumerable<Tag> AvailableTags => this.tags;

        public bool CanClone
        {
            get => this.canClone;
            set => this.SetProperty(ref this.canClone, value);
        }

        public bool CanCopyConfiguration
        {
            get => this.canCopyConfiguration;
            set => this.SetProperty(ref this.canCopyConfiguration, value);
        }

        public bool IsSetTimeAvailable
        {
            get => this.isSetTimeAvailable;
            set => this.SetProperty(ref this.isSetTimeAvailable, value);
        }

        /// <summary>
        /// Indicates whether only the parameters whose value differs from the active configuration are shown
        /// </summary>
        public bool IsCfgComparingMode
        {
            get => this.isCfgComparingMode;
            private set => this.SetProperty(ref this.isCfgComparingMode, value);
        }

        /// <summary>
        /// Indicates whether the user works for the manufacturer (sees every parameter)
        /// </summary>
        public virtual bool IsPriberoUser
        {
            get
            {
                bool enabled = false;
                IoC.Instance.Resolve<IRegistryService>()?.TryGetValue(RegistryKeys.PriberoUserEnabled, out enabled);
                return enabled;
            }
        }

        /// <summary>
        /// Indicates whether the user is signed in as a developer
        /// </summary>
        public virtual bool IsDeveloperUser
        {
            get
            {
                bool enabled = false;
                IoC.Instance.Resolve<IRegistryService>()?.TryGetValue(RegistryKeys.LoggedAsDeveloper, out enabled);
                return enabled;
            }
        }

        /// <summary>
        /// Indicates whether the target is connected; while it is not, a value written is kept as a change (<see cref="Parameter.IsModified"/>) to write later
        /// </summary>
        public abstract bool IsConnectionAlive { get; set; }

        /// <summary>
        /// Writes the property (parameter) of <see cref="SelectedParameter"/> named by the command parameter
        /// </summary>
        public ICommand CmdParameterChanged => this.cmdParameterChanged ??= new DelegateCommand<string>(this.OnParameterChanged);

        #endregion

        #region Workspace

        /// <summary>
        /// Opens the workspace with the data, then its tags and the user settings
        /// </summary>
        protected virtual Errs LoadWorkspace(WorkspaceData workspaceData)
        {
            var result = this.Workspace.Load(workspaceData);
            if (result.NotOk())
            {
                return result;
            }

            this.tags.Clear();
            this.LoadTags();
            this.ActiveProfile = NoProfile;
            this.ActiveConfiguration = NoConfiguration;
            this.LoadUserSettings();
            return Errs.OK;
        }

        /// <summary>
        /// Saves the user settings and closes the workspace (the monitoring of the target goes on until it disconnects)
        /// </summary>
        public virtual void CloseWorkspace()
        {
            this.SaveUserSettings();
            this.Workspace.Close();
            this.tags.Clear();
            this.SelectedParameter = null;
            this.ActiveProfile = NoProfile;
            this.ActiveConfiguration = NoConfiguration;
            this.ActiveLanguage = null;
        }

        /// <summary>
        /// Asks whether to save the changed configurations, and saves them
        /// </summary>
        protected virtual void AskSaveWorkspace()
        {
            if (this.Workspace.IsOpen && this.Workspace.IsModified
                && this.DialogService.ShowMessage(new DialogMessageSettings(CommissioningStrings.Configuration, CommissioningStrings.Configuration, DialogMessageType.Question, DialogButton.YesNo)) == DialogResult.Yes)
            {
                this.SaveWorkspace();
            }
        }

        public abstract void SaveWorkspace();

        protected abstract void LoadTags();

        protected abstract void LoadUserSettings();

        protected abstract void SaveUserSettings();

        /// <summary>
        /// Applies the user settings of the file (language, configuration), when it exists
        /// </summary>
        protected void LoadUserSettings(string path)
        {
            var settings = XmlUtils.FromXml<UserSettings>(path);
            if (settings == null)
            {
                return;
            }

            this.ActiveLanguage = this.Workspace.GetLanguage(settings.Language) ?? this.ActiveLanguage;
            this.ActiveConfiguration = this.Workspace.Configurations.FirstOrDefault(c => c.Name == settings.Configuration) ?? NoConfiguration;
        }

        /// <summary>
        /// Stores the current user settings
        /// </summary>
        /// <param name="settings">Settings to fill, a new one when null</param>
        protected UserSettings StoreUserSettings(UserSettings settings)
        {
            settings ??= new UserSettings();
            settings.Language = this.ActiveLanguage?.Name;
            settings.Configuration = this.ActiveConfiguration == NoConfiguration ? null : this.ActiveConfiguration.Name;
            return settings;
        }

        /// <summary>
        /// Gets the tag with the name, adding it to <see cref="AvailableTags"/> when new
        /// </summary>
        protected Tag GetOrAddTag(string name)
        {
            var tag = this.tags.FirstOrDefault(t => t.Name == name);
            if (tag == null)
            {
                this.tags.Add(tag = new Tag(name));
            }

            return tag;
        }

        /// <summary>
        /// Path of the saved workspace with the name
        /// </summary>
        protected static string GetWorkspaceFilePath(string workspaceName)
        {
            return PathUtils.Combine(CommissioningConstants.PersonalDir, "workspaces", workspaceName + WORKSPACE_EXTENSION);
        }

        /// <summary>
        /// Saves the workspace (its data as XML in a zip) under the name, which becomes <see cref="WorkspaceName"/>
        /// </summary>
        public void SerializeWorkspace(string workspaceName)
        {
            this.WorkspaceName = workspaceName;
            string path = GetWorkspaceFilePath(workspaceName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            this.DeleteWorkspaceOldFiles(path);
            FileUtils.DeleteSafe(path);
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var stream = archive.CreateEntry(workspaceName + ".xml").Open())
            {
                new XmlSerializer(typeof(WorkspaceData)).Serialize(stream, this.Workspace.Save());
            }

            this.Workspace.IsModified = false;
        }

        /// <summary>
        /// Opens the workspace saved under <see cref="WorkspaceName"/>
        /// </summary>
        protected virtual void LoadWorkspaceFile()
        {
            using (var archive = ZipFile.OpenRead(GetWorkspaceFilePath(this.WorkspaceName)))
            using (var stream = archive.GetEntry(this.WorkspaceName + ".xml").Open())
            {
                var result = this.LoadWorkspace((WorkspaceData)new XmlSerializer(typeof(WorkspaceData)).Deserialize(stream));
                if (result.NotOk())
                {
                    throw new InvalidDataException(result.ToString());
                }
            }
        }

        /// <summary>
        /// Deletes the file or folder of the older format named as the saved workspace file without extension
        /// </summary>
        protected void DeleteWorkspaceOldFiles(string workspaceFilePath)
        {
            string oldPath = Path.ChangeExtension(workspaceFilePath, null);
            FileUtils.DeleteFolder(oldPath);
            FileUtils.DeleteSafe(oldPath);
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Refreshes the shown parameters
        /// </summary>
        protected void ProcessParametersOperation()
        {
            this.ProcessParametersOperation(null, WorkspaceContext.None);
        }

        /// <summary>
        /// Runs the action on the parameters, then refreshes the shown ones (one refresh at a time: the monitoring refreshes them too, when a visibility parameter changes)
        /// </summary>
        protected void ProcessParametersOperation(Action action, WorkspaceContext context)
        {
            action?.Invoke();
            if (context == WorkspaceContext.Configuration)
            {
                this.Workspace.IsModified = true;
            }

            lock (this.VisibleParameters)
            {
                this.SetVisibleParameters(this.FilterVisibleParameters(this.ActiveProfile.Parameters));
            }
        }

        /// <summary>
        /// Runs the action on the parameters, then refreshes the shown ones
        /// </summary>
        public void ProcessParametersOperation(Action action)
        {
            this.ProcessParametersOperation(action, WorkspaceContext.None);
        }

        /// <summary>
        /// Replaces the shown parameters, notifying one reset of the list
        /// </summary>
        private void SetVisibleParameters(IEnumerable<Parameter> parameters)
        {
            var visible = parameters.ToList();
            this.VisibleParameters.RaiseListChangedEvents = false;
            this.VisibleParameters.Clear();
            visible.ForEach(this.VisibleParameters.Add);
            this.VisibleParameters.RaiseListChangedEvents = true;
            this.VisibleParameters.ResetBindings();
        }

        /// <summary>
        /// Keeps the parameters of the enabled tags and, in comparing mode, those differing from the active configuration
        /// </summary>
        protected virtual IEnumerable<Parameter> FilterVisibleParameters(IEnumerable<Parameter> parameters)
        {
            return parameters.Where(p => !this.tags.Any(t => t.Enabled) || p.Tags.Any(t => t.Enabled))
                             .Where(p => !this.IsCfgComparingMode || (p.ConfigurationValue != null && p.ConfigurationValue != p.Value));
        }

        protected virtual bool CanEditParameter(Parameter parameter, string propertyName)
        {
            return propertyName != nameof(Parameter.Value) || (!parameter.ReadOnly && parameter.Watch != null);
        }

        /// <summary>
        /// Writes the value of the parameter to the target (kept as a change while it is not connected), or its configuration value to the active configuration
        /// </summary>
        private void OnParameterChanged(string propertyName)
        {
            var parameter = this.SelectedParameter;
            if (parameter == null || !this.CanEditParameter(parameter, propertyName))
            {
                return;
            }

            if (propertyName == nameof(Parameter.ConfigurationValue))
            {
                this.ProcessParametersOperation(() => this.SetConfigurationValue(this.ActiveConfiguration, parameter), WorkspaceContext.Configuration);
            }
            else
            {
                // while the target is not connected, the change is marked before its value reaches the watch, so that SavedValue is the value before it
                var target = this.Workspace.GetParameter(parameter.Name);
                bool wasModified = target.IsModified;
                bool valid = parameter.ParseAndConvertValue(parameter.Value, out var value) == null;
                target.IsModified |= valid && !this.IsConnectionAlive;
                if (!valid || !parameter.Watch.Write(value))
                {
                    target.IsModified = wasModified;
                    this.DialogService.ShowMessage(new DialogMessageSettings(string.Format(CommissioningStrings.UnableToSetParameter_0, parameter.Name), CommissioningStrings.Error, DialogMessageType.Error));
                }
                else if (!this.IsConnectionAlive)
                {
                    parameter.ValueUnion = value;
                    target.UpdateWatchValue();
                }
            }
        }

        /// <summary>
        /// Sets the configuration value of the parameter in the configuration
        /// </summary>
        protected void SetConfigurationValue(Configuration configuration, Parameter parameter)
        {
            configuration.SetValue(parameter.Name, parameter.ConfigurationValue);
            this.Workspace.IsModified = true;
        }

        /// <summary>
        /// Sets the current values of the parameters as their configuration values
        /// </summary>
        protected void CopyValuesToConfiguration(IEnumerable<Parameter> parameters)
        {
            this.CopyValuesToConfiguration(this.ActiveConfiguration, parameters);
        }

        /// <summary>
        /// Sets the current values of the parameters as their values in the configuration
        /// </summary>
        protected void CopyValuesToConfiguration(Configuration configuration, IEnumerable<Parameter> parameters)
        {
            if (this.IsConfigurationReadOnly(configuration))
            {
                return;
            }

            this.ProcessParametersOperation(() =>
            {
                foreach (var parameter in parameters.Where(p => p.Value != null))
                {
                    if (configuration == this.ActiveConfiguration)
                    {
                        parameter.ConfigurationValue = parameter.Value;
                    }

                    configuration.SetValue(parameter.Name, parameter.Value);
                }
            }, WorkspaceContext.Configuration);
        }

        /// <summary>
        /// Converts hexadecimal text ("0x" prefix allowed) to its bytes, in the order written
        /// </summary>
        protected static byte[] ConvertFromHex(string hex)
        {
            hex = hex.Trim();
            if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                hex = hex.Substring(2);
            }

            return Convert.FromHexString(hex.Length % 2 == 0 ? hex : "0" + hex);
        }

        /// <summary>
        /// Gets the bytes of an IEEE 754 value written in hexadecimal (most significant byte first) in the order of <see cref="BitConverter"/>
        /// </summary>
        protected static byte[] GetIeeeBytes(string hex)
        {
            var bytes = ConvertFromHex(hex);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return bytes;
        }

        protected abstract void CopyValuesToConfiguration();

        protected abstract void ToggleCfgComparingMode();

        /// <summary>
        /// Shows only (or again all) the parameters of the profile whose value differs from the active configuration
        /// </summary>
        protected void ToggleCfgComparingMode(Profile profile)
        {
            this.IsCfgComparingMode = !this.IsCfgComparingMode;
            this.SetVisibleParameters(this.FilterVisibleParameters(profile.Parameters));
        }

        #endregion

        #region Profiles and configurations

        protected virtual void OnActiveProfileChanged(Profile profile)
        {
            this.SelectedParameter = null;
            this.OnActiveConfigurationChanged(this.ActiveConfiguration);
        }

        /// <summary>
        /// Shows the values of the configuration as configuration values of the parameters
        /// </summary>
        protected virtual void OnActiveConfigurationChanged(Configuration configuration)
        {
            this.ProcessParametersOperation(() =>
            {
                foreach (var parameter in this.ActiveProfile.Parameters)
                {
                    parameter.ConfigurationValue = configuration.Parameters.TryGetValue(parameter.Name, out string value) ? value : null;
                }
            }, WorkspaceContext.None);
        }

        protected virtual bool IsConfigurationReadOnly(Configuration cfg)
        {
            return cfg == NoConfiguration;
        }

        protected abstract ConfigurationType GetDefaultConfigurationType();

        protected abstract void ApplyDefaultValuesToConfiguration(Configuration configuration);

        protected abstract void CopyConfiguration(Configuration configurationToCopy);

        /// <summary>
        /// Writes the values of the configuration to the parameters of the active profile
        /// </summary>
        protected virtual bool ApplyConfiguration(Configuration configuration)
        {
            return ConfigurationManager.Apply(configuration, this.ActiveProfile.Parameters);
        }

        /// <summary>
        /// Writes the values of the configuration to the parameters of the active profile one by one, noting each value that could not be written
        /// </summary>
        /// <param name="configuration">Configuration to apply</param>
        /// <param name="diagnostics">The values not written and why</param>
        /// <param name="skipReadOnly">Passes over the read-only parameters instead of noting them</param>
        /// <param name="attempts">Times a value is written before it is noted as not written</param>
        /// <param name="stopOnError">Stops at the first value not written</param>
        /// <param name="skipUnchanged">Does not write the values the parameters already have</param>
        /// <param name="progress">Told the count of values done and the total</param>
        /// <returns>False when a value was not written</returns>
        protected bool GenerateAdvanced(Configuration configuration, out DiagnosticsContainer diagnostics, bool skipReadOnly, int attempts, bool stopOnError, bool skipUnchanged, Action<int, int> progress)
        {
            diagnostics = new DiagnosticsContainer();
            var values = this.ActiveProfile.Parameters.Where(p => configuration.Parameters.ContainsKey(p.Name)).ToList();
            for (int i = 0; i < values.Count; i++)
            {
                var parameter = values[i];
                string text = configuration.Parameters[parameter.Name];
                progress?.Invoke(i + 1, values.Count);
                if ((parameter.ReadOnly && skipReadOnly) || (skipUnchanged && parameter.Value == text))
                {
                    continue;
                }

                string error = "read only";
                for (int attempt = 0; !parameter.ReadOnly && error != null && attempt < Math.Max(1, attempts); attempt++)
                {
                    error = ConfigurationManager.ApplyValue(parameter, text);
                }

                if (error != null)
                {
                    diagnostics.Add($"{parameter.Name}: {error}");
                    if (stopOnError)
                    {
                        return false;
                    }
                }
            }

            return !diagnostics.Issues.Any();
        }

        protected virtual void ExportConfiguration(ConfigurationData configurationData, string filePath)
        {
            configurationData.Save(filePath, true);
        }

        /// <summary>
        /// Adds a configuration to the workspace and makes it active
        /// </summary>
        /// <param name="info">Application the configuration is made for; when null, a copy of the application of the workspace</param>
        protected void AddConfiguration(string name, IEnumerable<ParameterData> parameters, ApplicationInfo info, ConfigurationType type)
        {
            info ??= new ApplicationInfo { Guid = this.Workspace.Info.Guid, Version = this.Workspace.Info.Version, Crc = this.Workspace.Info.Crc, Name = this.Workspace.Info.Name };
            var configuration = new Configuration(new ConfigurationData { Name = name, Type = type, Info = info, Parameters = parameters.ToArray() }, this.Workspace);
            this.Workspace.Configurations.Add(configuration);
            this.Workspace.IsModified = true;
            this.ActiveConfiguration = configuration;
        }

        protected virtual void RemoveConfiguration(Configuration configuration)
        {
            this.Workspace.Configurations.Remove(configuration);
            this.Workspace.IsModified = true;
            if (this.ActiveConfiguration == configuration)
            {
                this.ActiveConfiguration = NoConfiguration;
            }
        }

        /// <summary>
        /// Asks the name of a new configuration
        /// </summary>
        /// <returns>The name, null when the user cancels or the name is taken</returns>
        protected string RequestConfigurationName(string defaultName)
        {
            string name = this.DialogService.RequestInput(new DialogInputSettings(CommissioningStrings.Configuration, CommissioningStrings.Configuration) { DefaultValue = defaultName });
            return string.IsNullOrWhiteSpace(name) || this.Workspace.Configurations.Any(c => c.Name == name) ? null : name;
        }

        #endregion

        #region Time

        protected abstract void InitializeSetTime();

        public abstract bool SetCurrentTime();

        /// <summary>
        /// Sets the clock of the target through the RTC parameters of the profile: the local date (yyyyMMdd) and
        /// hour (HHmmss), then the RTC command
        /// </summary>
        protected bool SetTime(DateTime utcTime, TimeZoneInfo timeZone, Profile profile)
        {
            var local = TimeZoneInfo.ConvertTimeFromUtc(utcTime, timeZone);
            return this.WriteAttributeParameter(profile, ParameterAttributes.RTC_DATE, local.ToString("yyyyMMdd"))
                && this.WriteAttributeParameter(profile, ParameterAttributes.RTC_HOUR, local.ToString("HHmmss"))
                && this.WriteAttributeParameter(profile, ParameterAttributes.RTC_COMMAND, "1");
        }

        /// <summary>
        /// Indicates whether the profile has the writable RTC parameters <see cref="SetTime"/> writes
        /// </summary>
        public bool CanSetTime(Profile profile)
        {
            return new[] { ParameterAttributes.RTC_DATE, ParameterAttributes.RTC_HOUR, ParameterAttributes.RTC_COMMAND }
                .All(attribute => profile.Parameters.Any(p => p.Watch != null && !p.ReadOnly && p.HasAttribute(attribute)));
        }

        /// <summary>
        /// Indicates whether the profile has the parameters the date (<see cref="ParameterAttributes.DateGet"/>) and hour of the target are read from
        /// </summary>
        public bool CanGetTime(Profile profile)
        {
            return GetClockParameter(profile, ParameterAttributes.DateGet) != null && GetClockParameter(profile, ParameterAttributes.RTC_HOUR) != null;
        }

        /// <summary>
        /// Reads the local date (yyyyMMdd) and hour (HHmmss) of the target
        /// </summary>
        /// <returns>The date, null when it cannot be read</returns>
        public DateTime? GetDate(Profile profile)
        {
            if (!this.CanGetTime(profile))
            {
                return null;
            }

            var date = GetClockParameter(profile, ParameterAttributes.DateGet);
            var hour = GetClockParameter(profile, ParameterAttributes.RTC_HOUR);
            return date.Watch.Read(out var dateValue) && hour.Watch.Read(out var hourValue)
                && DateTime.TryParseExact(dateValue.ToText(date.DataKind).PadLeft(8, '0') + hourValue.ToText(hour.DataKind).PadLeft(6, '0'), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)
                ? value : (DateTime?)null;
        }

        private static Parameter GetClockParameter(Profile profile, ParameterAttributes attribute)
        {
            return profile.Parameters.FirstOrDefault(p => p.Watch != null && p.HasAttribute(attribute));
        }

        /// <summary>
        /// Indicates whether the profile has parameters with a unit of measure (whose values the unit system converts)
        /// </summary>
        public bool CanChangeUoM(Profile profile)
        {
            return profile.Parameters.Any(p => !string.IsNullOrEmpty(p.Data.Unit));
        }

        private bool WriteAttributeParameter(Profile profile, ParameterAttributes attribute, string text)
        {
            var parameter = GetClockParameter(profile, attribute);
            return parameter != null && parameter.ParseAndConvertValue(text, out var value) == null && parameter.Watch.Write(value);
        }

        #endregion

        #region Target

        /// <summary>
        /// Prepares the monitoring of the connected target
        /// </summary>
        /// <returns>False when the target is not connected</returns>
        protected virtual bool OnTargetConnected(RuntimeTarget target, LoadingOperation operation)
        {
            if (target?.Master == null)
            {
                return false;
            }

            this.StopMonitoring();
            this.monitoring = new CancellationTokenSource();
            var token = this.monitoring.Token;
            this.Monitoring = new Task(() => this.Monitor(target, token));
            return true;
        }

        protected virtual void OnTargetDisconnected(RuntimeTarget target, LoadingOperation operation)
        {
            this.StopMonitoring();
        }

        /// <summary>
        /// Starts the monitoring prepared when the target connected, once
        /// </summary>
        public void StartMonitoring()
        {
            if (this.Monitoring?.Status == TaskStatus.Created)
            {
                this.Monitoring.Start();
            }
        }

        /// <summary>
        /// Stops the monitoring of the target
        /// </summary>
        public void StopMonitoring()
        {
            this.monitoring?.Cancel();
            this.monitoring = null;
            this.Monitoring = null;
        }

        /// <summary>
        /// Reads the monitored parameters until canceled; the memory of the target signals the first complete reading
        /// </summary>
        private void Monitor(RuntimeTarget target, CancellationToken token)
        {
            bool first = true;
            while (!token.IsCancellationRequested && target.Master != null)
            {
                foreach (var parameter in this.Workspace.Parameters.Where(p => p.Watch?.IsMonitored == true).ToList())
                {
                    parameter.Watch.Read(out _);
                }

                if (first)
                {
                    first = false;
                    target.Memory.OnFirstMonitoringCompleted();
                }

                token.WaitHandle.WaitOne(MONITORING_PERIOD);
            }
        }

        /// <summary>
        /// Reads the commissioning info of the target, or null when it has none
        /// </summary>
        protected CommissioningInfo RetrieveCommissioningInfo(RuntimeTarget target, LoadingOperation operation)
        {
            var data = ReadTargetFile(target, CommMaster.COMMISSIONING_FILE);
            return data == null ? null : CommissioningInfo.Load(data);
        }

        /// <summary>
        /// Reads the profiles embedded in the target
        /// </summary>
        protected IEnumerable<ProfileData> RetrieveProfiles(RuntimeTarget target, LoadingOperation operation)
        {
            var data = ReadTargetFile(target, CommMaster.PROFILES_FILE);
            return data == null ? new ProfileData[0] : (ProfileData[])new XmlSerializer(typeof(ProfileData[])).Deserialize(new MemoryStream(data));
        }

        /// <summary>
        /// Reads the languages embedded in the target
        /// </summary>
        protected IEnumerable<LanguageData> RetrieveLanguages(RuntimeTarget target, LoadingOperation operation)
        {
            var data = ReadTargetFile(target, CommMaster.LANGUAGES_FILE);
            return data == null ? new LanguageData[0] : ((InternationalizationData)new XmlSerializer(typeof(InternationalizationData)).Deserialize(new MemoryStream(data))).Languages;
        }

        /// <summary>
        /// Links the parameters of the workspace to the target through the parameter layout of the commissioning info
        /// </summary>
        protected void LoadParametersLayout(RuntimeTarget target)
        {
            var commissioningInfo = this.RetrieveCommissioningInfo(target, null);
            var layout = commissioningInfo?.Layouts.FirstOrDefault(l => l.Type == CommissioningLayoutType.Parameters);
            foreach (var parameterLayout in layout?.Parameters ?? new ParameterLayoutInfo[0])
            {
                var parameter = this.Workspace.GetParameter(parameterLayout.Name);
                if (parameter != null)
                {
                    parameter.Watch = new TargetWatch(target, parameterLayout, parameter.DataKind);
                }
            }
        }

        private static byte[] ReadTargetFile(RuntimeTarget target, ushort file)
        {
            try
            {
                return target.Master.ReadSizedFile(file);
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is SlaveException)
            {
                return null;
            }
        }

        #endregion

        public void Dispose()
        {
            this.StopMonitoring();
            this.Workspace.Close();
        }
    }
}
