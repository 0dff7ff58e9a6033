using Android.Content;
using Android.Content.Res;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    /// <summary>
    /// Customer renderer for a picker control.
    /// </summary>
    public class CustomPickerRenderer : PickerRenderer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomPickerRenderer" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public CustomPickerRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Called when the element has changed.
        /// </summary>
        /// <param name="e">The instance containing the event data.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            int[][] states = new int[][] {
                new int[] { Android.Resource.Attribute.StatePressed }, // Pressed
                new int[] { -Android.Resource.Attribute.StateEnabled }, // Disabled
                new int[] { Android.Resource.Attribute.StateEnabled } // Enabled
             };

            int[] colors = new int[] {
                ((Color)Application.Current.Resources["LabelColor2"]).ToAndroid(),
                ((Color)Application.Current.Resources["LabelColor2"]).ToAndroid(),
                ((Color)Application.Current.Resources["LabelColor2"]).ToAndroid()
            };

            ColorStateList stateList = new Android.Content.Res.ColorStateList(states, colors);
            var nativeEntry = Control;
            nativeEntry.SetHintTextColor(stateList);
            // https://forums.xamarin.com/discussion/77672/remove-default-border-on-entry-control
            // Else it's a custom renderer required, see https://forums.xamarin.com/discussion/68067/remove-white-underline-of-entry-on-focus
            nativeEntry.SetBackgroundColor(Android.Graphics.Color.Transparent);
            // Remove left margin from Picker
            nativeEntry.SetPadding(0, 0, 0, 0);
        }
    }
}
