using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Mobile.Views.BaseClasses;
using ObvaVex.Utils;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{

    public class ConfigurationView : FakeNavigableView<ConfigurationViewModel>
    {

        protected override void OnAppear() => TaskUtils.DoAction(() => ViewModel.Configuration());

    }

}
