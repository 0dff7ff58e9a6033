/*
 * Lists pending changes and, while the page is visible, stops the NFC manager from performing
 * actions by clearing CanPerformAction, then sets it back to true when the page goes away.
 */
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/ChangesListView.xaml")]
    public partial class ChangesListView : InitContentPage
    {
        private ChangesListViewModel ViewModel => BindingContext as ChangesListViewModel;

        public ChangesListView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The null test on CanPerformAction means it is a nullable flag; when it holds no
            // value, or there is no manager, the flag is left untouched.
            if (ViewModel?.BaseNFCManager?.CanPerformAction != null)
                ViewModel.BaseNFCManager.CanPerformAction = false;
        }

        protected override void OnDisappearing()
        {
            // Restored before base.OnDisappearing, so NFC actions are allowed again as soon as the
            // page leaves.
            if (ViewModel?.BaseNFCManager?.CanPerformAction != null)
                ViewModel.BaseNFCManager.CanPerformAction = true;
            base.OnDisappearing();
        }
    }
}
