using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels.Reports;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.InternalErrors;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Open content of a device application: its parameters, profiles, languages and configurations
    /// </summary>
    public class Workspace : Configuration<Parameter>
    {
        #region Properties

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Indicates whether the configurations changed since the workspace was opened
        /// </summary>
        public bool IsModified { get; set; }

        public ApplicationInfo Info { get; private set; }

        public List<Profile> Profiles { get; } = new List<Profile>();

        public List<Language> Languages { get; } = new List<Language>();

        public List<Configuration> Configurations { get; } = new List<Configuration>();

        /// <summary>
        /// Name prefixes of the groups of alarm log parameters
        /// </summary>
        public List<string> Alarms { get; } = new List<string>();

        /// <summary>
        /// Active alarms: the parameter that shows each alarm and the one that holds its code
        /// </summary>
        public List<AlarmActiveData> AlarmsActive { get; } = new List<AlarmActiveData>();

        /// <summary>
        /// Memory layouts of the application on the device
        /// </summary>
        public List<CommissioningLayoutInfo> Layouts { get; } = new List<CommissioningLayoutInfo>();

        /// <summary>
        /// Features of the application: it supports the advanced logger when it has a log layout
        /// </summary>
        public WorkspaceTargetInformation WorkspaceTargetInformation => new WorkspaceTargetInformation { AdvLoggerSupport = this.Layouts.Any(l => l.Type == CommissioningLayoutType.Log) };

        #endregion

        #region Methods

        /// <summary>
        /// Opens the workspace: parameters first (with their visibility parameters), then profiles, languages and configurations
        /// </summary>
        public Errs Load(WorkspaceData data)
        {
            this.Close();
            this.Name = data.Name;
            this.Info = data.Info;
            this.Parameters.AddRange(data.Parameters.Select(CreateParameter));
            foreach (var category in this.Parameters.SelectMany(p => p.Data.Tags, (p, tag) => (Parameter: p, Tag: tag)).GroupBy(p => p.Tag))
            {
                var configuration = new Configuration<Parameter> { Name = category.Key };
                configuration.Parameters.AddRange(category.Select(p => p.Parameter));
                this.Categories.Add(configuration);
            }

            foreach (var parameter in this.Parameters)
            {
                parameter.Min = this.GetParameter(parameter.Data.Min) ?? parameter.Min;
                parameter.Max = this.GetParameter(parameter.Data.Max) ?? parameter.Max;
            }

            foreach (var parameter in this.Parameters.Where(p => p.Visibility != null))
            {
                parameter.VisibilityParameter = this.GetParameter(parameter.Visibility);
                if (parameter.VisibilityParameter == null)
                {
                    return new Errs($"Visibility parameter {parameter.Visibility} of {parameter.Name} not found");
                }
            }

            foreach (var profile in data.Profiles)
            {
                var parameters = profile.Parameters.Select(p => (Parameter: this.GetParameter(p.Name), Data: p)).Where(p => p.Parameter != null);
                this.Profiles.Add(new Profile(profile.Name, parameters.Select((p, i) => new ProfileParameter(p.Parameter, p.Data) { Order = i }), profile.Password == null ? null : this.GetParameter(profile.Password)));
            }

            this.Languages.AddRange(data.Languages.Select(l => new Language(l)));
            this.Configurations.AddRange(data.Configurations.Where(c => c != null).Select(c => new Configuration(c, this)));
            this.Alarms.AddRange(data.Alarms);
            this.AlarmsActive.AddRange(data.AlarmsActive);
            this.Layouts.AddRange(data.Layouts);
            this.IsOpen = true;
            return Errs.OK;
        }

        /// <summary>
        /// Creates the parameter of the kind its main category (first tag) indicates
        /// </summary>
        private static Parameter CreateParameter(ParameterData data)
        {
            switch (data.Tags.FirstOrDefault())
            {
                case ModelsConstants.DiagnosticsTag:
                case ModelsConstants.DiagnosticBinTag:
                case ModelsConstants.DiagnosticTimeTag:
                    return new DiagnosticsParameter(data);
                case ModelsConstants.DiagnosticTempTag:
                    return new TemperatureDiagnosticsParameter(data);
                case ModelsConstants.AnalyserTag:
                    return new AnalyserParameter(data);
                case ModelsConstants.CommandsTag:
                    return new CommandParameter(data);
                case ModelsConstants.BackupSessionTag:
                    return new BackupSessionParameter(data);
                case ModelsConstants.PC20SettingsTag:
                    return new PC20SettingsParameter(data);
                default:
                    return new Parameter(data);
            }
        }

        public void Close()
        {
            this.IsOpen = false;
            this.IsModified = false;
            this.Parameters.Clear();
            this.Categories.Clear();
            this.Layouts.Clear();
            this.Profiles.Clear();
            this.Languages.Clear();
            this.Configurations.Clear();
            this.Alarms.Clear();
            this.AlarmsActive.Clear();
        }

        /// <summary>
        /// Gets the data of the workspace, with its current configurations
        /// </summary>
        public WorkspaceData Save()
        {
            return new WorkspaceData
            {
                Name = this.Name,
                Info = this.Info,
                Parameters = this.Parameters.Where(p => !p.Ignore).Select(p => p.Data).ToArray(),
                Alarms = this.Alarms.ToArray(),
                AlarmsActive = this.AlarmsActive.ToArray(),
                Layouts = this.Layouts.ToArray(),
                Languages = this.Languages.Select(l => l.Data).ToArray(),
                Configurations = this.Configurations.Select(c => c.Save()).ToArray()
            };
        }

        /// <summary>
        /// Gets the data of the configuration to export, with the application of the workspace when it names none
        /// </summary>
        public ConfigurationData ExportConfiguration(Configuration configuration)
        {
            var data = configuration.Save();
            data.Info ??= this.Info;
            return data;
        }

        /// <summary>
        /// Gets a profile with every parameter of the workspace
        /// </summary>
        public ProfileData ToProfile()
        {
            return new ProfileData(this.Name) { Info = this.Info, Parameters = this.Parameters.Select(p => p.Data).ToArray() };
        }

        public Parameter GetParameter(string name)
        {
            return this.Parameters.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// Gets the language with the two letter name indicated, or null
        /// </summary>
        public Language GetLanguage(string name)
        {
            return this.Languages.FirstOrDefault(l => string.Equals(l.Name, name, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Shows the descriptions of the parameters in the language (the defined ones where it has no text)
        /// </summary>
        public void Localize(Language language)
        {
            foreach (var parameter in this.Parameters.Concat(this.Profiles.SelectMany(p => p.Parameters)))
            {
                parameter.Description = language?.GetValue(parameter.Name);
            }
        }

        /// <summary>
        /// Tells the views of the parameters that their values and units are to be shown in the new conversion zone
        /// </summary>
        public void OnConversionZoneChanged()
        {
            foreach (var parameter in this.Parameters)
            {
                parameter.OnPropertyChanged(nameof(Parameter.MultistateValue));
                parameter.OnPropertyChanged(nameof(Parameter.ConvertedUoMSymbol));
            }
        }

        #endregion
    }
}
