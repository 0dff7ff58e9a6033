/*
 * Popup with a message that must be accepted. The positive button does nothing until the view
 * model's IsChecked is true. After that it closes the popup and signals the view model's
 * ManualResetEvent, releasing any code that is waiting on it.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/Dialogs/AcceptMessageView.xaml")]
    public partial class AcceptMessageView : PopupPage
    {
        public AcceptMessageViewModel ViewModel => BindingContext as AcceptMessageViewModel;

        public AcceptMessageView()
        {
            InitializeComponent();
            // The width is capped at 300 units, or the main page width if that is smaller; for
            // example, a 280-wide main page gives 280.
            this.Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, 300);
        }

        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            if (!ViewModel.IsChecked)
                return;

            // The page is removed only if it is still on the popup stack, so a popup that is
            // already closed is not removed twice.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);

            // Signalled only after the removal has been awaited, so a waiting caller resumes with
            // the dialog already gone.
            ViewModel?.ManualResetEvent?.Set();
        }
    }
}
