using ObvaVex.Components.Services;

using Acr.Settings;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Provides a specific component manage app settings serialization for mobile apps.
    /// </summary>
    public class MobileSettingsService : BaseRegistryService
    {
        //Constants
        private const string ValuesKey = "SettingsServiceValuesKey";

        /// <summary>
        /// Gets the data stored in a previous session or create a new (empty) set of settings.
        /// </summary>
        /// <returns>The settings.</returns>
        protected override RegistryData Deserialize()
        {
            return CrossSettings.Current?.Get<RegistryData>(ValuesKey, new RegistryData());
        }

        /// <summary>
        /// Stores the data in an app-dependent way such that it can be read in a subsequent session.
        /// </summary>
        /// <param name="data">Data to save.</param>
        protected override void Serialize(RegistryData data)
        {
            CrossSettings.Current?.Set(ValuesKey, data);
        }
    }
}
