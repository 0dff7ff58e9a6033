using ObvaVex.Commissioning.Mobile.NFC;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses
{
    /// <summary>
    /// Base of the pages of the app: a content page that reaches the NFC manager, which the pages pause and resume as they appear.
    /// </summary>
    public class InitContentPage : ContentPage
    {
        /// <summary>Gets the NFC manager registered in the IoC container.</summary>
        protected BaseNFCManager NFCManager => IoC.Instance.Resolve<BaseNFCManager>();
    }
}
