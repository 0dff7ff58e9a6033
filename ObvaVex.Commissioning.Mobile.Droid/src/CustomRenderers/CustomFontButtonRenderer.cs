using Android.Content;
using Android.Graphics;
using ObvaVex.Commissioning.Mobile.Droid.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    /// <summary>
    /// Button renderer that draws the text with the font family of the button, read from the font
    /// asset that <see cref="FontHelper"/> names.
    /// </summary>
    public class CustomFontButtonRenderer : ButtonRenderer
    {
        public CustomFontButtonRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && !string.IsNullOrEmpty(e.NewElement.FontFamily))
            {
                Control.SetTypeface(Typeface.CreateFromAsset(Context.Assets, FontHelper.GetFontName(e.NewElement.FontFamily, e.NewElement.FontAttributes)), TypefaceStyle.Normal);
            }
        }
    }
}
