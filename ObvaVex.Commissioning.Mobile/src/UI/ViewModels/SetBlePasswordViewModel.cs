using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Communication;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Step without a page that gives the device connected over Bluetooth the new password the user types; the app
    /// remembers it for that device.
    /// </summary>
    public class SetBlePasswordViewModel : BaseMobileNavigableViewModel
    {
        #region Methods
        /// <summary>Asks the new password (8 bytes) and gives it to the device; the user is told when the device took it.</summary>
        public void SetBlePassword()
        {
            var channel = MobileWorkspace.Channel as CommChannelBluetoothLE;
            bool? done = MobileWorkspace.SetBlePassword(password =>
            {
                if (channel?.SetPassword(password) != true)
                    return false;
                IoC.Instance.Resolve<IRegistryService>().TrySetValue(RegistryKeys.GetProductKey("BLEChannelPassword", channel.BLEConfig.DeviceGuid), password);
                return true;
            });
            if (done == true)
                DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.OperationComplete, ApplicaStrings.Bluetooth, DialogMessageType.Success, DialogButton.OK), 2000);
        }
        #endregion
    }
}
