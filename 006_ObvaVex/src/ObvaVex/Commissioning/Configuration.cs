using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning
{
    /// <summary>
    /// Named group of items that holds groups of the same kind (the parameters of a workspace and their categories)
    /// </summary>
    public class Configuration<T>
    {
        public string Name { get; set; }

        public List<T> Parameters { get; } = new List<T>();

        public List<Configuration<T>> Categories { get; } = new List<Configuration<T>>();
    }

    /// <summary>
    /// Values of parameters to apply to a device, for the parameters of the workspace it is opened in
    /// </summary>
    public class Configuration
    {
        private readonly Dictionary<string, string> values;

        public Configuration(ConfigurationData data, Workspace workspace)
        {
            this.Name = data.Name;
            this.Type = data.Type;
            this.Info = data.Info;
            this.values = data.Parameters.Where(p => workspace.GetParameter(p.Name) != null).GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.First().Value);
        }

        public string Name { get; }

        public ConfigurationType Type { get; }

        /// <summary>
        /// Application (and its firmware and bootloader) the configuration was made for
        /// </summary>
        public ApplicationInfo Info { get; }

        /// <summary>
        /// Values by parameter name
        /// </summary>
        public IReadOnlyDictionary<string, string> Parameters => this.values;

        public void SetValue(string name, string value)
        {
            this.values[name] = value;
        }

        public ConfigurationData Save()
        {
            return new ConfigurationData
            {
                Name = this.Name,
                Type = this.Type,
                Info = this.Info,
                Parameters = this.values.Select(v => new ParameterData(v.Key) { Value = v.Value }).ToArray()
            };
        }
    }
}
