/*
 * Message popup whose button clicks turn the clicked button's caption into a DialogResult on the
 * bound ShowMessageViewModel. When the binding context changes, the grid columns of hidden buttons
 * are collapsed to zero width, and the first column is collapsed when both buttons show. Each
 * click closes the popup if it is still on the stack and then sets the view model's
 * ManualResetEvent, so a waiting caller can read Result.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlFilePath("Views/Dialogs/ShowMessageView.xaml")]
    public partial class ShowMessageView : PopupPage
    {
        public ShowMessageViewModel ViewModel => BindingContext as ShowMessageViewModel;

        public ShowMessageView()
        {
            InitializeComponent();
            this.Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, 300);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (ViewModel != null)
            {
                if (!ViewModel.IsNegativeButtonVisible)
                {
                    // Column 1 belongs to the negative button and column 2 to the positive one, so
                    // a hidden button gives up its space.
                    this.buttonsGrid.ColumnDefinitions[1].Width = 0;
                }

                if (!ViewModel.IsPositiveButtonVisible)
                {
                    this.buttonsGrid.ColumnDefinitions[2].Width = 0;
                }

                if (ViewModel.IsNegativeButtonVisible && ViewModel.IsPositiveButtonVisible)
                {
                    // With both buttons visible, the first column is collapsed so the two buttons
                    // share the row.
                    this.buttonsGrid.ColumnDefinitions[0].Width = 0;
                }
            }
        }

        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            var viewModel = this.BindingContext as ShowMessageViewModel;

            // The localized Ok caption gives Ok; any other caption on this button gives Yes.
            if ((sender as Button).Text == ApplicaStrings.Ok)
            {
                viewModel.Result = DialogResult.Ok;
            }
            else
            {
                viewModel.Result = DialogResult.Yes;
            }

            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
            // Set after the popup is removed, so the caller continues with the dialog closed.
            viewModel?.ManualResetEvent?.Set();
        }

        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            var viewModel = this.BindingContext as ShowMessageViewModel;

            // The localized Cancel caption gives Cancel; any other caption gives No.
            if ((sender as Button).Text == ApplicaStrings.Cancel)
            {
                viewModel.Result = DialogResult.Cancel;
            }
            else
            {
                viewModel.Result = DialogResult.No;
            }

            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            }
            viewModel?.ManualResetEvent?.Set();
        }
    }
}
