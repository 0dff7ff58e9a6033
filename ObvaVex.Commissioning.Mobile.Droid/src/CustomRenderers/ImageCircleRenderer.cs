/*
 * Renders images through the stock ImageRenderer and adds nothing beyond a constructor that passes
 * the context to the base.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    /// <summary>
    /// Custom renderer for a circular image control.
    /// </summary>
    public class ImageCircleRenderer : ImageRenderer
    {
        public ImageCircleRenderer(Context context) : base(context)
        {
        }
    }
}
