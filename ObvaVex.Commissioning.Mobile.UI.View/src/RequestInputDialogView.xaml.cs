using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Popup asking for a text. The positive button keeps the popup open while the view model's validation gives an error;
    /// otherwise it puts the entered text in Result. The negative button leaves Result null. Both close the popup and then set
    /// the view model's ManualResetEvent, so a waiting caller can read Result.
    /// </summary>
    public partial class RequestInputDialogView : PopupPage
    {
        private RequestInputDialogViewModel ViewModel => BindingContext as RequestInputDialogViewModel;

        public RequestInputDialogView()
        {
            InitializeComponent();
            this.Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, 300);
        }

        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            ViewModel.ErrorText = ViewModel.Validate?.Invoke(ViewModel.Value);
            if (ViewModel.IsErrorVisible)
                return;

            ViewModel.Result = ViewModel.Value;
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            ViewModel?.ManualResetEvent?.Set();
        }

        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            ViewModel?.ManualResetEvent?.Set();
        }
    }
}
