/*
 * Navigable view whose only behaviour is to start the view model's Clone operation through
 * TaskUtils.DoAction whenever OnAppear runs.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Mobile.Views.BaseClasses;
using ObvaVex.Utils;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{

    public class CloneView : FakeNavigableView<CloneViewModel>
    {

        protected override void OnAppear() => TaskUtils.DoAction(() => ViewModel.Clone());

    }

}
