/*
 * Shows the remote plants list, and each time the page appears asks the bound
 * ChangeDeviceViewModel to initialize before the base appearing logic runs.
 */
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/ChangeDeviceView.xaml")]
    public partial class ChangeDeviceView : InitContentPage
    {
        private ChangeDeviceViewModel ViewModel => BindingContext as ChangeDeviceViewModel;

        public ChangeDeviceView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {

            // Runs before base.OnAppearing with no null check, so the binding context must already
            // be a ChangeDeviceViewModel when the page appears.
            ViewModel.OnInizialize();
            base.OnAppearing();

        }
    }
}
