/*
 * Shows an alarm as a popup with one button: pressing it takes the page off the popup stack and
 * then sets the view model's ManualResetEvent, which lets any thread waiting on it go on.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
	/// <summary>
	/// Implements a view for an AlarmInfoDialog. See: https://github.com/rotorgames/Rg.Plugins.Popup
	/// </summary>
	public partial class AlarmInfoDialogView : PopupPage
	{
		#region Properties
		public AlarmInfoDialogViewModel ViewModel => this.BindingContext as AlarmInfoDialogViewModel;
		#endregion

		#region Constructor
		public AlarmInfoDialogView()
		{
			InitializeComponent();
		}
		#endregion

		#region Button Events
		/// <summary>
		/// The page is removed before the event is set, so a waiting caller resumes only after the
		/// popup has closed.
		/// </summary>
		private async void PositiveButton_Clicked(object sender, System.EventArgs e)
		{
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
