using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Page offered instead of the disconnection while a remote device is connected: the remote plants and their devices,
    /// to connect to another device, or to log out when the connected one is chosen again.
    /// </summary>
    public class ChangeDeviceViewModel : BaseMobileNavigableViewModel
    {
        #region Properties
        /// <summary>Gets the list of the remote plants and their devices.</summary>
        public RemotePlantsViewModel RemotePlantsViewModel { get; } = new RemotePlantsViewModel();
        #endregion

        #region Methods
        /// <summary>Loads the remote plants, the connected device being the one changed.</summary>
        public void OnInizialize()
        {
            TaskUtils.DoAction(() => RemotePlantsViewModel.Init(true), nameof(OnInizialize));
        }
        #endregion
    }
}
