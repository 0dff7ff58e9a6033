/*
 * Step view that, each time it appears, passes a call to the view model's SetBlePassword to
 * TaskUtils.DoAction instead of calling it directly.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Mobile.Views.BaseClasses;
using ObvaVex.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public class SetBlePasswordView : FakeNavigableView<SetBlePasswordViewModel>
    {
        protected override void OnAppear()
        {
            TaskUtils.DoAction(() =>
            {
                this.ViewModel.SetBlePassword();
            });
        }
    }
}
