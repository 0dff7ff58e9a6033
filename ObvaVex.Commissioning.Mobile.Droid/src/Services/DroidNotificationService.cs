/*
 * Posts a local notification whose tap reopens the given context's component. When the landing
 * page key is present, the tap also carries the page to show. The same id is used as the
 * notification id, the pending intent request code and, from API 26 on, the channel id.
 */
using Android.Content;
using ObvaVex.Commissioning.Mobile.Droid.Helpers;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using System.Collections.Generic;
using Xamarin.Essentials;
using Android.OS;
using Android.App;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidNotificationService : INotificationService
    {
        public void Notify(string title, int id, Dictionary<string, string> args)
        {
            NativeNotify(Platform.CurrentActivity, title, id, args);
        }

        #region --- Internal methods ---

        public static void NativeNotify(Context context, string title, int id, Dictionary<string, string> args)
        {
            // The intent targets the runtime class of the passed context.
            var context_type = context.GetType();
            Intent notificationIntent = new Intent(context, context_type);

            // If there are passed settings to allow to open a page on the click, add them to the intent.
            if (args.ContainsKey("NotificationLandingPageKey"))
            {
                // The landing page travels as an extra under a fixed key, with a custom action to
                // mark it.
                notificationIntent.SetAction("ShowPageAction");
                notificationIntent.PutExtra("com.pribero.rootpage", args["NotificationLandingPageKey"]);
            }

            //Create a new notification builder
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, id, notificationIntent, PendingIntentFlags.UpdateCurrent);
            var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;

            Notification.Builder builder;
            // From API 26 notifications need a channel. Creating an existing channel again is
            // accepted by Android.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                notificationManager?.CreateNotificationChannel(NotificationHelper.CreateNotificationChannel(id.ToString()));
                builder = new Notification.Builder(context, id.ToString());
            }
            else
            {
                builder = new Notification.Builder(context);
            }

            var notification = builder.SetContentIntent(pendingIntent)
                .SetSmallIcon(17301634)
                .SetContentTitle(title)
                .SetAutoCancel(true)
                .Build();
            // Posting again with the same id replaces the earlier notification.
            notificationManager?.Notify(id, notification);
        }

        #endregion
    }

}
