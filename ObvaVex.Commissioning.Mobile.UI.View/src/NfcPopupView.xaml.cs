/*
 * Popup that sets NFCManager.IsPaused to false each time it appears, after the base popup's
 * appearing logic.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Utils;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public class NfcPopupView : CustomPopupView
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            NFCManager.IsPaused = false;
        }
    }
}
