/*
 * Web content view for the HTML manual, with zooming turned on.
 */
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
	public class HtmlManualView : WebContentView
    {
        public HtmlManualView() : base() 
        {
            AllowZoom = true;
        }
    }
}
