using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using App = Xamarin.Forms.Application;
using Platform = Xamarin.Forms.Platform.Android.Platform;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ObvaVex.Commissioning.Mobile.UI.Views.MainMasterDetailPage), typeof(ObvaVex.Commissioning.Mobile.Droid.CustomRenderers.CustomMasterDetailPageRenderer))]

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    /// <summary>
    /// Custom renderer to control the icon tint.
    /// </summary>
    /// <seealso cref="MasterDetailPageRenderer" />
    public class CustomMasterDetailPageRenderer : MasterDetailPageRenderer
    {
        private static AndroidX.AppCompat.Widget.Toolbar GetToolbar()
        {
            return (Xamarin.Essentials.Platform.CurrentActivity as BaseMainActivity)
                ?.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomMasterDetailPageRenderer" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public CustomMasterDetailPageRenderer(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Is called on layouting, so the menu icon tint can be changed.
        /// </summary>
        /// <param name="changed">If true, the layout was changed.</param>
        /// <param name="l">Left.</param>
        /// <param name="t">Top.</param>
        /// <param name="r">Right.</param>
        /// <param name="b">Bottom.</param>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            var toolbar = GetToolbar();

            if (toolbar != null)
            {
                for (int i = 0; i < toolbar.ChildCount; i++)
                {
                    var child = toolbar.GetChildAt(i);

                    if (child is Android.Widget.ImageButton imageButton)
                    {
                        // And also set some custom color
                        imageButton.SetColorFilter(((Color)Application.Current.Resources["AccentColor"]).ToAndroid());
                    }
                }
            }
        }
    }
}
