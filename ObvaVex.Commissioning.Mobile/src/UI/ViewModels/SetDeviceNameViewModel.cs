using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Step without a page that renames the device connected over Bluetooth, with the name the user gives.
    /// </summary>
    public class SetDeviceNameViewModel : BaseMobileNavigableViewModel
    {
        #region Methods
        /// <summary>Asks the new name and gives it to the device; the user is told when the device refuses it.</summary>
        public void SetDeviceName()
        {
            string name = DialogService.RequestInput(new DialogInputSettings(ApplicaStrings.DeviceName, ApplicaStrings.Bluetooth));
            if (name == null)
                return;
            bool done = MobileWorkspace.SetBleName(name);
            DialogService.ShowMessageAsync(new DialogMessageSettings(done ? ApplicaStrings.OperationComplete : ApplicaStrings.UnknownError, ApplicaStrings.DeviceName, done ? DialogMessageType.Success : DialogMessageType.Error, DialogButton.OK), 2000);
        }
        #endregion
    }
}
