/*
 * Renders a Xamarin.Forms WebView with the base renderer, then clears the native control's
 * background, so whatever lies behind the view shows through.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Webkit;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Exception = System.Exception;

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    /// <summary>
    /// Custom renderer for a web view control.
    /// </summary>
    public class MyCustomWebViewRenderer : WebViewRenderer
    {
        public MyCustomWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // Control can be null here when the base renderer has not created a native view.
            if (Control != null)
            {
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }
    }
}
