namespace Pribero.Compiler.Helpers
{
    using System;
    using System.Linq;
    using ObvaVex.Commissioning.DataModels;
    using ObvaVex.Targeting;

    /// <summary>
    /// Builds workspace data from the commissioning info of a device and the content of its package
    /// </summary>
    public static class WorkspaceConverter
    {
        /// <summary>
        /// Converts the parameters of the commissioning info (see <see cref="ToParameterData"/>), groups the alarm log parameters by the name before their last '_'
        /// and pairs each alarm parameter with the parameter of its code, named after it with a '_' suffix (e.g. HighPressure and HighPressure_Code)
        /// </summary>
        public static WorkspaceData ToWorkspaceData(CommissioningInfo commissioningInfo, string name, LanguageData[] languages, ProfileData[] profiles, ConfigurationData[] configurations)
        {
            var parameters = commissioningInfo.Parameters.Select(ToParameterData).ToArray();

            return new WorkspaceData
            {
                Name = name ?? commissioningInfo.Info.Name,
                Info = commissioningInfo.Info,
                Parameters = parameters,
                Alarms = parameters.Where(p => p.Attributes.Contains(ParameterAttributes.LOG_ALARM) && p.Name.Contains('_'))
                                   .Select(p => p.Name.Substring(0, p.Name.LastIndexOf('_'))).Distinct().ToArray(),
                AlarmsActive = parameters.Where(p => p.Attributes.Contains(ParameterAttributes.AlarmName))
                                         .Select(p => new AlarmActiveData { Name = p.Name, Code = parameters.FirstOrDefault(c => c.Attributes.Contains(ParameterAttributes.AlarmActiveCode) && c.Name.StartsWith(p.Name + "_"))?.Name }).ToArray(),
                Layouts = commissioningInfo.Layouts,
                Languages = languages,
                Profiles = profiles,
                Configurations = configurations
            };
        }

        /// <summary>
        /// Converts a parameter of the commissioning info: attribute flags to a list, categories split on ';', the unit by its id (its symbol when it has none)
        /// </summary>
        public static ParameterData ToParameterData(ParameterInfo p)
        {
            return new ParameterData(p.Name)
            {
                DataKind = p.DataKind,
                Description = p.Description,
                Attributes = Enum.GetValues<ParameterAttributes>().Distinct().Where(a => a != ParameterAttributes.None && (p.Attributes & (uint)a) == (uint)a).ToArray(),
                Tags = (p.TagsString ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
                DefaultValue = p.DefaultValue,
                Min = p.Min,
                Max = p.Max,
                Unit = p.UoM ?? p.UomSymbol,
                ReadOnly = p.ReadOnly,
                Visibility = p.Visibility
            };
        }
    }
}
