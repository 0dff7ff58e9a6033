/*
 * Strips the native entry of its background, margins and padding. It sets the hint colour from the
 * element, and when the element gives none, from the app's LabelColor2 resource. It also sets the
 * text cursor drawable, using the public API from Android 10 on and a field write on older
 * versions.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ObvaVex.Commissioning.Mobile.UI.CustomControls.NoBorderEntry), typeof(ObvaVex.Commissioning.Mobile.Droid.CustomRenderers.NoBorderEntryRenderer))]

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    /// <summary>
    /// Custom renderer for an entry control without a border.
    /// </summary>
    public class NoBorderEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoBorderEntryRenderer" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public NoBorderEntryRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Called when the element has changed.
        /// </summary>
        /// <param name="e">The instance containing the event data.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // The setup runs only on the first element, so a later element swap keeps the earlier
            // styling.
            if (e.OldElement == null)
            {
                Control.Background = null;
                // The existing layout parameters are copied with all margins set to zero. The same
                // object is then given to both the renderer and the native control.
                var val = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                val.SetMargins(0, 0, 0, 0);
                LayoutParameters = val;
                Control.LayoutParameters = val;
                Control.SetPadding(0, 0, 0, 0);

                // When the element is not a NoBorderEntry the null-conditional yields null, and
                // the LabelColor2 resource is used instead.
                Control.SetHintTextColor(
                    (Element as NoBorderEntry)?.PlaceholderTextColor.ToAndroid() ??
                    ((Color)Application.Current.Resources["LabelColor2"]).ToAndroid());

                // SetTextCursorDrawable exists only from API 29 (Q).
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    Control.SetTextCursorDrawable(Resource.Drawable.ic_entry_cursor);
                }
                else
                {
                    // From: https://stackoverflow.com/a/39625013
                    // Android 8.1 method
                    var field = Android.Runtime.JNIEnv.GetFieldID(Android.Runtime.JNIEnv.FindClass(typeof(TextView)), "mCursorDrawableRes", "I");
                    // Below Q, the resource id is written straight into TextView's private
                    // cursor-drawable field through JNI.
                    Android.Runtime.JNIEnv.SetField(Control.Handle, field, Resource.Drawable.ic_entry_cursor);
                }

                SetPadding(0, 0, 0, 0);
            }
        }
    }
}
