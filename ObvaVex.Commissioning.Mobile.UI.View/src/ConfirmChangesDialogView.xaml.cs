/*
 * Shows a yes/no confirmation popup. Once the binding context arrives, the button grid is laid out
 * from the view model's visibility flags. Each button stores true or false in the view model's
 * Result, removes the page from the popup stack and then sets the view model's ManualResetEvent.
 * The Result is written before the event is set, so a caller waiting on the event can read it.
 */
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Targeting;
using Resx = ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
	/// <summary>
	/// Implements a view for an ConfirmChangesDialog. See: https://github.com/rotorgames/Rg.Plugins.Popup
	/// </summary>
	public partial class ConfirmChangesDialogView : PopupPage
	{
		#region Properties
		private ConfirmChangesDialogViewModel ViewModel => this.BindingContext as ConfirmChangesDialogViewModel;

		#endregion

		#region Constructor
		public ConfirmChangesDialogView()
		{
			InitializeComponent();
		}
		#endregion

		#region Resize
		/// <summary>
		/// Column 1 holds the negative button and column 2 the positive one, and a hidden button's
		/// column is set to zero width. Column 0 is collapsed only when both buttons show. When one
		/// is hidden, column 0 keeps its width.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (ViewModel != null)
			{
				if (!ViewModel.IsNegativeButtonVisible)
				{
					this.buttonsGrid.ColumnDefinitions[1].Width = new GridLength(0);
				}

				if (!ViewModel.IsPositiveButtonVisible)
				{
					this.buttonsGrid.ColumnDefinitions[2].Width = new GridLength(0);
				}

				if (ViewModel.IsNegativeButtonVisible && ViewModel.IsPositiveButtonVisible)
				{
					this.buttonsGrid.ColumnDefinitions[0].Width = new GridLength(0);
				}
			}
		}
		#endregion

		/// <summary>
		/// Result is set before the event is released, so the waiting caller sees true.
		/// </summary>
		private async void PositiveButton_Clicked(object sender, System.EventArgs e)
		{
			if (ViewModel != null)
			{
				ViewModel.Result = true;
			}

			//Close Popup
			if (PopupNavigation.Instance.PopupStack.Contains(this))
			{
				await PopupNavigation.Instance.RemovePageAsync(this, true);
			}

			//Call Free Blocking
			ViewModel?.ManualResetEvent?.Set();
		}

		/// <summary>
		/// Result is set to false before the event is released, so the waiting caller can tell a
		/// refusal from acceptance.
		/// </summary>
		private async void NegativeButton_Clicked(object sender, System.EventArgs e)
		{
			if (ViewModel != null)
			{
				ViewModel.Result = false;
			}

			//Close Popup
			if (PopupNavigation.Instance.PopupStack.Contains(this))
			{
				await PopupNavigation.Instance.RemovePageAsync(this, true);
			}

			//Call Free Blocking
			ViewModel?.ManualResetEvent?.Set();
		}
	}
}
