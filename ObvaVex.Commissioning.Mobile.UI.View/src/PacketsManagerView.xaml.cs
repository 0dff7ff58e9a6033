/*
 * Page listing installable packages: each appearance asks the view model to reload the list, and
 * tapping a row opens a context menu anchored to that row.
 */
using System;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.ViewModels.PopUps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class PacketsManagerView : InitContentPage
    {
        private PacketsManagerViewModel ViewModel => BindingContext as PacketsManagerViewModel;

        public PacketsManagerView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The call's result is not awaited, so OnAppearing returns without waiting for it.
            ViewModel.InitListAsync();
        }

        private void CustomViewCell_Clicked(object sender, EventArgs e)
        {
            // Rows whose binding context is not a ManifestPackageAdapter are ignored; the menu
            // actions come from the adapter's own GetMenuActions delegate, and null is passed when
            // that delegate is unset.
            if ((sender as View)?.BindingContext is ManifestPackageAdapter adapter)
                IoC.Instance.Resolve<IContextMenuService>().ShowContextMenu(adapter, sender as View, adapter.GetMenuActions?.Invoke(adapter));
        }
    }
}
