/*
 * Closes the app by finishing the current activity and all activities below it in its task
 * affinity.
 */
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidCloseApplicationService : ICloseApplication
    {
        public void CloseApplication()
        {
            Platform.CurrentActivity.FinishAffinity();
        }
    }
}
