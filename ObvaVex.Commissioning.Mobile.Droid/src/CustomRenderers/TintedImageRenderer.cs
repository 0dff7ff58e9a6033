using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Components.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ObvaVex.Commissioning.Mobile.UI.CustomControls.TintedImage), typeof(ObvaVex.Commissioning.Mobile.Droid.CustomRenderers.TintedImageRenderer))]

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    /// <summary>
    /// Custom renderer for an image control, to support icon tinting.
    /// </summary>
    public class TintedImageRenderer : ImageRenderer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TintedImageRenderer" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public TintedImageRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Called when the element was changed.
        /// </summary>
        /// <param name="e">The instance containing the event data.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            this.SetTintedImage();
        }

        /// <summary>
        /// Called when the element property has been changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            this.SetTintedImage();
        }

        /// <summary>
        /// Sets the tinted image.
        /// </summary>
        private void SetTintedImage()
        {
            if (Control == null || !(this.Element is TintedImage))
                return;

            IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() =>
            {
                PorterDuffColorFilter porterDuffColorFilter = new PorterDuffColorFilter(
                    (this.Element as TintedImage).TintColor.ToAndroid(), PorterDuff.Mode.SrcIn);
                Control.SetColorFilter(porterDuffColorFilter);
            });
        }
    }
}
