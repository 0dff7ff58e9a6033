/*
 * Asks the user to confirm disconnecting in a yes/no warning dialog, closes the mobile workspace
 * only on Yes, and returns the answer.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class LogoutViewModel:BaseMobileNavigableViewModel
    {
        public DialogResult Logout()
        {
            var r = base.DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.DisconnectRequest, ApplicaStrings.Warning, DialogMessageType.Warning, DialogButton.YesNo));

            if (r == DialogResult.Yes)
            {
                MobileWorkspace.Close(true);
            }

            // The answer is returned either way, so callers can tell whether the workspace was
            // closed.
            return r;
        }
    }
}
