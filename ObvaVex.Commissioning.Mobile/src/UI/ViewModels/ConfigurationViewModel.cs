using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Step without a page that saves the values of the connected device as a configuration, under the name the user gives.
    /// </summary>
    public class ConfigurationViewModel : InteractionCommandsViewModel
    {
        #region Methods
        /// <summary>Asks the name of the configuration and saves it.</summary>
        public void Configuration() => CreateConfiguration.Execute(null);
        #endregion
    }
}
