using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.DataModels
{
    /// <summary>
    /// Kind of a configuration
    /// </summary>
    public enum ConfigurationType
    {
        Archives,
        Clone,
        Cloned,
        CommonApplication,
        Configuration,
        Factory,
        Personal,
        Personnal,
        ProductDefinition,
    }

    /// <summary>
    /// Saved configuration (*.stconfiguration, *.stclone): values of parameters to apply to a device
    /// </summary>
    public class ConfigurationData : SecuredData<ConfigurationData>
    {
        public ConfigurationData()
        {
        }

        public ConfigurationData(string name)
        {
            this.Name = name;
        }

        public string Name { get; set; }

        public ConfigurationType Type { get; set; }

        /// <summary>
        /// Application the configuration is for
        /// </summary>
        public ApplicationInfo Info { get; set; }

        public ParameterData[] Parameters { get; set; } = new ParameterData[0];
    }
}
