using System.IO;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses
{
    /// <summary>
    /// Base of the pages that show the parameters of the device, with the commands of their toolbar: save the values as a
    /// configuration, clone the machine and open the alarms.
    /// </summary>
    public class InteractionCommandsViewModel : BaseMobileNavigableViewModel
    {
        #region Fields
        private ICommand createConfiguration;
        private ICommand cloneMachineCommand;
        private ICommand goToAlarms;
        #endregion

        #region Commands
        /// <summary>Gets the command that saves the values of the device as a configuration, under the name the user gives.</summary>
        public ICommand CreateConfiguration => createConfiguration ?? (createConfiguration = new DelegateCommand(() => TaskUtils.DoAction(() =>
        {
            string name = RequestName(CommissioningStrings.Configuration.ToLower());
            if (name != null)
                MobileWorkspace.SaveCloudConfigurationRequest(name);
        })));

        /// <summary>Gets the command that saves the cloneable parameters of the device as a clone, under the name the user gives.</summary>
        public ICommand CloneMachineCommand => cloneMachineCommand ?? (cloneMachineCommand = new DelegateCommand(() => TaskUtils.DoAction(() =>
        {
            string name = RequestName(ApplicaStrings.Clone.ToLower());
            if (name != null)
                MobileWorkspace.SaveCloneConfiguration(name);
        })));

        /// <summary>Gets the command that opens the list of the alarms.</summary>
        public ICommand GoToAlarms => goToAlarms ?? (goToAlarms = new DelegateCommand(() => IoC.Instance.Resolve<AlarmListViewModel>().Appear()));
        #endregion

        #region Construction
        ~InteractionCommandsViewModel()
        {
            OnFinalize();
        }
        #endregion

        #region Methods
        /// <summary>Runs when the view model is collected, after its page has gone.</summary>
        protected virtual void OnFinalize()
        {
        }

        /// <summary>
        /// Asks the name of the file to save, proposing the default name of the configuration; null when the user cancels
        /// or gives a name that is not a plain file name (the user is told so).
        /// </summary>
        /// <param name="kind">What is saved (configuration or clone), as shown to the user.</param>
        private string RequestName(string kind)
        {
            string name = DialogService.RequestInput(new DialogInputSettings(string.Format(ApplicaStrings.InsertConfigurationName, kind), string.Format(ApplicaStrings.SaveConfiguration, kind), DialogInputType.Normal, ApplicaStrings.Name, null)
            {
                DefaultValue = MobileWorkspace.GenerateDefaultConfigurationName(),
                IsTextSelected = true
            });
            if (name != null && (string.IsNullOrWhiteSpace(name) || name != Path.GetFileNameWithoutExtension(name)))
            {
                DialogService.ShowMessage(new DialogMessageSettings(string.Format(ApplicaStrings.InvalidConfigurationName, kind), DialogMessageType.Warning, DialogButton.OK));
                return null;
            }

            return name;
        }
        #endregion
    }
}
