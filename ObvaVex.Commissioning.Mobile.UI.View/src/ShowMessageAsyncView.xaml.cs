/*
 * Popup page whose code only loads its XAML layout and limits the dialog to 300 units wide, or to
 * the main page width when that is smaller.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/Dialogs/ShowMessageAsyncView.xaml")]
    public partial class ShowMessageAsyncView : PopupPage
    {

        public ShowMessageAsyncView()
        {
            InitializeComponent();
            this.Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, 300);
        }
    }
}
