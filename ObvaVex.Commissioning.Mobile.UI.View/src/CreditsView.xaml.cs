/*
 * Credits page whose list rows each carry a CreditAdapter; selecting a row awaits that adapter's
 * OnClick action.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [Xamarin.Forms.Xaml.XamlFilePath("Views/CreditsView.xaml")]
    public partial class CreditsView : InitContentPage
    {
        public CreditsView()
        {
            InitializeComponent();
        }

        private async void ListView_ItemSelected(object sender, System.EventArgs e)
        {
            // A selection whose binding context is not a CreditAdapter does nothing; when the
            // pattern match succeeds, adapter is never null.
            if (// get adapter
                ((sender as VisualElement)?.BindingContext as CreditsViewModel.CreditAdapter) is CreditsViewModel.CreditAdapter adapter)
                // execute click
                await adapter?.OnClick();
        }
    }
}
