using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Sets the clock of the connected device to the time of the phone (its view has no page: it calls <see cref="SetTime"/> when it appears)
    /// </summary>
    public class SetTimeViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Writes the current time to the device and tells the user whether it was written
        /// </summary>
        public Task SetTime()
        {
            var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.SetTime);
            return LoadingService.ExecuteOperationAsync(operation, () =>
            {
                bool done = MobileWorkspace.SetCurrentTime();
                DialogService.ShowMessageAsync(new DialogMessageSettings(done ? ApplicaStrings.OperationComplete : ApplicaStrings.Error, done ? DialogMessageType.Information : DialogMessageType.Error));
            });
        }
    }
}
