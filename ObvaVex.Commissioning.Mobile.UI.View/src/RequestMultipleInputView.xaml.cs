/*
 * Shows a popup for entering several values and hands the outcome to its view model. Confirming
 * calls the view model's ResultList, and cancelling sets Result to null. Either button then closes
 * the popup if it is still open and signals the view model's ManualResetEvent, so any code waiting
 * on that event sees the outcome first.
 */
using ObvaVex.Commissioning.Mobile.UI.Converters;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestMultipleInputView : PopupPage
    {
        /// <summary>
        /// Null when BindingContext is not a RequestMultipleInputViewModel.
        /// </summary>
        private RequestMultipleInputViewModel ViewModel => BindingContext as RequestMultipleInputViewModel;

        public RequestMultipleInputView()
        {
            InitializeComponent();
        }

        private async void PositiveButton_Clicked(object sender, System.EventArgs e)
        {
            ViewModel.ResultList();
            // Removes the page only if it is still on the popup stack.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }

            // Signalled after the page is removed, so a waiting caller resumes with the popup
            // already closed.
            ViewModel?.ManualResetEvent?.Set();
        }

        private async void NegativeButton_Clicked(object sender, System.EventArgs e)
        {
            ViewModel.Result = null;
            if(PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }

            ViewModel?.ManualResetEvent?.Set();
        }
    }
}
