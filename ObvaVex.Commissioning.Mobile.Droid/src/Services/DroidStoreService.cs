/*
 * Opens the app's store listing through a market details link built from its own package name.
 */
using Android.Content;
using ObvaVex.Commissioning.Contracts;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidStoreService : IStoreService
    {
        public void NavigateToStore()
        {
            string url = $"market://details?id={Platform.CurrentActivity.PackageName}";
            Platform.CurrentActivity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
        }

    }
}
