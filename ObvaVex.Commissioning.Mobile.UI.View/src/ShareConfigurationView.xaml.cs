/*
 * Handles taps on the page's configuration entries by reading the tapped row's binding context as
 * a ShareConfig and passing its name and path to the view model's share method.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareConfigurationView : InitContentPage
    {
        ShareConfigurationViewModel ViewModel => BindingContext as ShareConfigurationViewModel;
        
        public ShareConfigurationView()
        {
            InitializeComponent();
        }

        async void ListView_ItemSelected(object sender, EventArgs e)
        {            
            // The tap handler's sender is the template's Grid, whose binding context is the item;
            // any other sender or item type yields null and nothing is shared.
            var config = (sender as VisualElement)?.BindingContext as ShareConfigurationViewModel.ShareConfig;
            if (config != null)
                await ViewModel.ExecuteShare(config?.Name, config?.Path);
        }
    }
}
