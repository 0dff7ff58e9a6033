using System.Windows.Input;
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Commands;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// View model of the page shown when the app is older than the minimum version: it leads to the store to update the app.
    /// </summary>
    public class ForceAppUpdateViewModel : BaseMobileNavigableViewModel
    {
        #region Properties
        /// <summary>Gets the message of the page.</summary>
        public string Message => ApplicaStrings.UpdateAvailable;

        /// <summary>Gets the text of the update button.</summary>
        public string ButtonText => ApplicaStrings.Update;

        /// <summary>Gets the command that opens the page of the app in the store.</summary>
        public ICommand Update { get; } = new DelegateCommand(() => IoC.Instance.Resolve<IStoreService>().NavigateToStore());
        #endregion

        #region Constructors
        public ForceAppUpdateViewModel()
        {
            PageTitle = ApplicaStrings.UpdateInfo;
        }
        #endregion
    }
}
