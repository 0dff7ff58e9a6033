using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Page of the dynamic web UI of the device (a display of the package's web UI, served by the local server), with the
    /// toolbar command that writes the values changed while the device is not connected.
    /// </summary>
    public class DynamicUIViewModel : WebContentViewModel
    {
        #region Fields
        private ICommand applyChanges;
        #endregion

        #region Properties
        /// <summary>Gets the image of the toolbar item that writes the changes.</summary>
        public string ApplyChangesImageSource => "ic_toolbar_apply.png";

        /// <summary>Gets the command that writes the changes: the list of the changes, or the NFC write when there is one.</summary>
        public ICommand ApplyChanges => applyChanges ?? (applyChanges = new DelegateCommand(() => TaskUtils.DoAction(() => MasterPageViewModel.GetWriteParametersViewModel().Appear())));
        #endregion

        #region Construction
        public DynamicUIViewModel()
        {
            PageTitle = ApplicaStrings.ConfigurationWizard;
        }
        #endregion
    }
}
