using System.Collections.Generic;

namespace ObvaVex.Components.Services
{
    /// <summary>Registries of the application as they are stored (one text value a key).</summary>
    public class RegistryData
    {
        /// <summary>Gets or sets the values by key, written in the invariant culture.</summary>
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
    }
}
