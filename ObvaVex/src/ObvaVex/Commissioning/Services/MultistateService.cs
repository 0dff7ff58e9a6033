using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Services
{
    /// <summary>
    /// Texts of the values of multistate parameters, read from the "*.csv" files of the multistate content
    /// (one "name;value;text" line a state)
    /// </summary>
    public class MultistateService
    {
        private readonly Dictionary<string, List<KeyValuePair<string, string>>> states = new Dictionary<string, List<KeyValuePair<string, string>>>();

        /// <summary>
        /// Loads the states of the folder, replacing the ones loaded before
        /// </summary>
        public void Load(string folder)
        {
            this.Unload();
            if (!Directory.Exists(folder))
            {
                return;
            }

            foreach (var fields in Directory.GetFiles(folder, "*.csv").SelectMany(File.ReadAllLines).Select(line => line.Split(';')).Where(fields => fields.Length >= 3))
            {
                if (!this.states.TryGetValue(fields[0], out var list))
                {
                    this.states[fields[0]] = list = new List<KeyValuePair<string, string>>();
                }

                list.Add(new KeyValuePair<string, string>(fields[1], fields[2]));
            }
        }

        /// <summary>
        /// Forgets the loaded states
        /// </summary>
        public void Unload()
        {
            this.states.Clear();
        }

        public bool HasMultistate(string name)
        {
            return name != null && this.states.ContainsKey(name);
        }

        /// <summary>
        /// Gets the texts of the states of the parameter
        /// </summary>
        public IEnumerable<string> GetEnumValues(Parameter parameter)
        {
            return this.HasMultistate(parameter.Name) ? this.states[parameter.Name].Select(state => state.Value) : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Gets the value of the state with the text indicated, or null
        /// </summary>
        public string GetValueFromEnum(string name, string text)
        {
            return this.HasMultistate(name) ? this.states[name].FirstOrDefault(state => state.Value == text).Key : null;
        }

        /// <summary>
        /// Gets the text of the state with the value indicated, or the value when it has no text
        /// </summary>
        public string GetEnumFromValue(string name, string value, DataKind dataKind)
        {
            var state = this.HasMultistate(name) ? this.states[name].FirstOrDefault(s => s.Key == value) : default;
            return state.Value ?? value;
        }
    }
}
