using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Popup showing the progress of a loading operation; its cancel button (shown for a cancelable operation) cancels the
    /// operation, whose owner then hides the popup.
    /// </summary>
    public partial class ProgressDialogView : PopupPage
    {
        public ProgressDialogView()
        {
            InitializeComponent();
            this.Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, 300);
            this.CancelButton.Text = ApplicaStrings.Cancel;
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            if ((BindingContext as ProgressDialogViewModel)?.Operation is LoadingOperation operation)
                operation.IsCanceled = true;
        }
    }
}
