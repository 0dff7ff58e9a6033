/*
 * Shows a popup of checkboxes and hands the choice back through the view model. Confirming stores
 * each option's text mapped to its checked state in Result, while cancelling stores null; both
 * then close the popup and signal the view model's reset event to release the waiting caller.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ObvaVex.Commissioning.Mobile.UI.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RequestMultipleCheckboxView : Rg.Plugins.Popup.Pages.PopupPage
	{
		public RequestMultipleCheckboxView()
		{
			InitializeComponent();
		}

		private RequestMultipleCheckboxViewModel ViewModel => BindingContext as RequestMultipleCheckboxViewModel;

		private async void PositiveButton_Clicked(object sender, EventArgs e)
		{
			// Duplicate Text values make ToDictionary throw.
			ViewModel.Result = ViewModel.Values.ToDictionary(x => x.Text, x => x.IsChecked);

			// The popup is removed only if it is still on the popup stack.
			if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(this))
			{
				await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this, animate: true);
			}

			// The event is set only after removal, so the waiter resumes once the popup is closed.
			ViewModel?.ManualResetEvent?.Set();
		}

		private async void NegativeButton_Clicked(object sender, EventArgs e)
		{
			ViewModel.Result = null;

			if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(this))
			{
				await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this, animate: true);
			}

			ViewModel?.ManualResetEvent?.Set();
		}
	}
}
