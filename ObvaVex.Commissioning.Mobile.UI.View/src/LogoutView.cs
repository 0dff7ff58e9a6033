/*
 * Starts the bound LogoutViewModel's logout as soon as the page appears, run through
 * TaskUtils.DoAction instead of being called inline.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Views.BaseClasses;
using ObvaVex.Utils;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using PageIos = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public class LogoutView : FakeNavigableView<LogoutViewModel>
    {
        protected override void OnAppear()
        {
            TaskUtils.DoAction(() => ViewModel.Logout());
        }
    }
}
