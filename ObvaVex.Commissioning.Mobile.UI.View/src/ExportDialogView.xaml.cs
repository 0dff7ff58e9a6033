/*
 * Asks for export settings in a popup no wider than 300 units. On confirm, the view model's Result
 * holds the name, the type of the selected element, and a date range covering every full day from
 * Start to End; on cancel, Result is null. Either button then closes the page and sets the view
 * model's ManualResetEvent so a waiting caller can read Result.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
	/// <summary>
	/// Implements the view for an ExportDialog. See: https://github.com/rotorgames/Rg.Plugins.Popup
	/// </summary>
	public partial class ExportDialogView : PopupPage
	{
		#region Properties
		private ExportDialogViewModel ViewModel => this.BindingContext as ExportDialogViewModel;
		#endregion

		#region Constructor
		public ExportDialogView()
		{
			InitializeComponent();
			this.Dialog.WidthRequest = System.Math.Min(Application.Current.MainPage.Width, 300);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// The range starts at Start's midnight and ends one second before the day after End. An
		/// End of midnight becomes 23:59:59 on that same day, so the whole last day is included.
		/// The type comes from the first element marked Selected.
		/// </summary>
		private async void PositiveButton_Clicked(object sender, System.EventArgs e)
		{
			//Save Result
			if (this.ViewModel != null)
			{
				this.ViewModel.Result = (this.ViewModel.Name, this.ViewModel.Elements.First(element => element.Selected).Type, (this.ViewModel.Start.Date, this.ViewModel.End.Date.AddDays(1).AddSeconds(-1)));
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
		/// A null Result tells the waiting caller that the export was cancelled.
		/// </summary>
		private async void NegativeButton_Clicked(object sender, System.EventArgs e)
		{
			//Save Result
			if (this.ViewModel != null)
			{
				this.ViewModel.Result = null;
			}

			//Close Popup
			if (PopupNavigation.Instance.PopupStack.Contains(this))
			{
				await PopupNavigation.Instance.RemovePageAsync(this, true);
			}

			//Call Free Blocking
			ViewModel?.ManualResetEvent?.Set();
		}
		#endregion
	}
}
