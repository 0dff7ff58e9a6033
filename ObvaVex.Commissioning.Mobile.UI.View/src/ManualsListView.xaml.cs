/*
 * Code-behind for the manuals list. When a selected row's binding context is a ManualAdapter, the
 * view asks the bound ManualsListViewModel to open that manual as a PDF.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using System;
using Xamarin.Forms;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.ViewModels;
using Xamarin.Forms.Xaml;
using ObvaVex.Utils;
using ObvaVex;
using static ObvaVex.Commissioning.Mobile.UI.ViewModels.ManualsListViewModel;


namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/ManualsListView.xaml")]
    public partial class ManualsListView : InitContentPage
    {
        /// <summary>
        /// Null when the page is bound to anything other than a ManualsListViewModel.
        /// </summary>
        ManualsListViewModel ViewModel
            => BindingContext as ManualsListViewModel;

        public ManualsListView()
        {
            InitializeComponent();
        }

        private void ListView_ItemSelected(object sender, EventArgs e)
        {
            var nativeView = sender as VisualElement;
            var item = nativeView?.BindingContext;

            // Rows with other binding contexts are ignored. The view model must already be bound
            // when a manual row is tapped, since it is used without a check.
            if (item is ManualAdapter manual)
            {
                ViewModel.ExecuteOpenPDF(manual);
            }
        }
    }
}
