/*
 * Base splash activity: subclasses set the layout, and after a 500 ms pause the activity starts
 * whatever comes next.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace ObvaVex.Commissioning.Mobile.Droid
{
    public class SplashScreenBase : AppCompatActivity
    {
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetCustomContentView();
            // Capturing the context resumes on the UI thread, so StartCustomActivity runs on the
            // main thread after the delay.
            await Task.Delay(500).ConfigureAwait(true);
            StartCustomActivity();
        }

        protected virtual void SetCustomContentView()
        {
        }

        protected virtual void StartCustomActivity()
        {
        }
    }
}
