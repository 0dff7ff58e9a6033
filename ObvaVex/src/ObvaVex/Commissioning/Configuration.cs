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
        private readonly Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();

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

        /// <summary>
        /// Gets the parameter of the workspace as the configuration holds it: a parameter apart, not linked to the device, whose value
        /// is the value in the configuration (an edit of it is a change until it is set with <see cref="SetValue"/>; a valid one sets its
        /// <see cref="Parameter.ValueUnion"/> too, as no watch does)
        /// </summary>
        public Parameter GetParameter(Parameter parameter)
        {
            if (!this.parameters.TryGetValue(parameter.Name, out var copy))
            {
                parameter.ParseAndConvertValue(this.values[parameter.Name], false, out var value);
                copy = new Parameter(parameter.Data) { Description = parameter.Description, Min = parameter.Min, Max = parameter.Max, ValueUnion = value, Value = this.values[parameter.Name] };
                copy.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Parameter.Value) && copy.ParseAndConvertValue(copy.Value, false, out var edited) == null)
                    {
                        copy.ValueUnion = edited;
                    }
                };
                this.parameters.Add(parameter.Name, copy);
            }

            return copy;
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
