using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    /// <summary>
    /// Custom renderer for a login button with custom layout.
    /// </summary>
    internal class CustomLoginButtonRenderer : CustomFontButtonRenderer
    {
        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomLoginButtonRenderer" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public CustomLoginButtonRenderer(Context context)
            : base(context)
        {

        }

        /// <summary>
        /// Called when the element was changed.
        /// </summary>
        /// <param name="e">The instance containing the event data.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var states = new[]
                {
                    // Pressed
                    new[] { Android.Resource.Attribute.StatePressed },
                    // Disabled
                    new[] { -Android.Resource.Attribute.StateEnabled },
                    // Enabled
                    new[] { Android.Resource.Attribute.StateEnabled }
                };

                var colors = new int[]
                {
                    ((Color)Application.Current.Resources["AccentColor"]).ToAndroid(),
                    ((Color)Application.Current.Resources["AccentColor"]).ToAndroid(),
                    ((Color)Application.Current.Resources["LoginButtonEnabledTextColor"]).ToAndroid()
                };

                var stateList = new Android.Content.Res.ColorStateList(states, colors);
                Control.SetTextColor(stateList);
                Element.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["LoginButtonBackgroundColor"];
                this.Element.CornerRadius = 25;
                this.Element.BorderWidth = 1;
                this.Element.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["AccentColor"];
            }
        }

        #endregion
    }
}
