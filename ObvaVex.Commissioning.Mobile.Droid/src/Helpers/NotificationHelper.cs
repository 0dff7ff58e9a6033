/*
 * Creates notification channels at default importance with public lock-screen visibility. The
 * one-argument overload uses the ID as the visible name too.
 */
using Android.App;

using String = System.String;

namespace ObvaVex.Commissioning.Mobile.Droid.Helpers
{
	public class NotificationHelper
	{
        public static NotificationChannel CreateNotificationChannel(String channelId)
        {
            return CreateNotificationChannel(channelId, channelId);
        }

        public static NotificationChannel CreateNotificationChannel(String channelId, String channelName)
        {
            // NotificationChannel exists only from API 26, which FWUpdateService checks before
            // calling here.
            return new NotificationChannel(channelId, channelName, NotificationImportance.Default)
            {
                LightColor = Android.App.Application.Context.GetColor(Android.Resource.Color.HoloBlueBright),
                LockscreenVisibility = NotificationVisibility.Public,
            };
        }
	}
}
