/*
 * Puts keyboard focus on the password entry whenever the page appears, and on leaving unfocuses it
 * and drops its behaviors before the base page's own disappearing logic runs.
 */
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
	public partial class NFCPasswordCheckView : InitContentPage
	{
        public NFCPasswordCheckView ()
		{
			InitializeComponent ();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            passwordEntry.Focus();
            
        }

        protected override void OnDisappearing()
        {
            passwordEntry.Unfocus();
            // Removes every behavior attached to the entry.
            this.passwordEntry.Behaviors.Clear();
            base.OnDisappearing();
        }
    }
}
