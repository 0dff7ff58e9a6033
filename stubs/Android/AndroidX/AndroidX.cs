// Stands in for AndroidX (AppCompat, Core), the Android-only Xamarin.Essentials.Platform and
// Xamarin.Forms.Platform.Android.FormsAppCompatActivity (not served): the activity that loads the
// Forms app hands it to AndroidHost.Phone and passes the activity lifecycle on to the app.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidHost;

namespace AndroidX.AppCompat.App
{
    /// <summary>An activity with the compatibility theme.</summary>
    public class AppCompatActivity : Activity
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    /// <summary>The app bar of an activity.</summary>
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public Android.Views.View.IOnClickListener NavigationOnClickListener { get; private set; }

        public int NavigationIcon { get; private set; }

        public void SetNavigationOnClickListener(Android.Views.View.IOnClickListener listener) => NavigationOnClickListener = listener;

        public void SetNavigationIcon(int resId) => NavigationIcon = resId;
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    /// <summary>A layout with a drawer that slides in from the side.</summary>
    public class DrawerLayout : Android.Views.ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }

        /// <summary>Gets the gravity of the open drawer (0: closed).</summary>
        public int OpenDrawerGravity { get; private set; }

        public void OpenDrawer(int gravity) => OpenDrawerGravity = gravity;
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>Shares the app's files with other apps through content URIs.</summary>
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>Gets the content URI of a file: content://{authority}{path}.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + new System.Uri(file.AbsolutePath).AbsolutePath);
    }
}

namespace AndroidX.Core.Content.PM
{
    /// <summary>Package information on every API level.</summary>
    public static class PackageInfoCompat
    {
        public static long GetLongVersionCode(PackageInfo info) => info.VersionCode;
    }
}

namespace Xamarin.Essentials
{
    /// <summary>The Android side of Xamarin.Essentials: the activity on screen.</summary>
    public static class Platform
    {
        /// <summary>Gets the activity on screen.</summary>
        public static Activity CurrentActivity { get; internal set; }

        /// <summary>Gets the context of the app.</summary>
        public static Context AppContext => Application.Context;

        /// <summary>Starts Xamarin.Essentials for the activity.</summary>
        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The activity that hosts the Forms app.</summary>
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private Xamarin.Forms.Application application;
        private bool paused;

        /// <summary>Shows the app: it becomes Application.Current and the phone stand-in shows its pages.</summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            this.application = application;
            Xamarin.Forms.Application.Current = application;
            Phone.Load(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            application?.SendStart();
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused)
                application?.SendResume();
            paused = false;
        }
    }
}
