/*
 * A background job that checks for cloud package updates and tells the user when one is found. On
 * each start it probes connectivity on a worker task. If online, it sets the shared static
 * workspace paths and runs the update check, and a positive result posts a notification that opens
 * the packets page. If offline, the job asks the scheduler to reschedule it. Exceptions are
 * swallowed, and the finally block releases the job in every case.
 */
using Android.App.Job;
using Android.App;
using Android.Content;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Utils;
using System.Collections.Generic;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning;
using System;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
    public class ContentManagerNotifyUpdateService : JobService
    {
        /// <summary>
        /// Each read runs a fresh probe that waits at most 1000 ms.
        /// </summary>
        private bool IsConnected => DroidPlatformService.TryConnect(1000);

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            base.OnStartCommand(intent, flags, startId);
            // A sticky result asks Android to recreate the service after it is killed.
            return StartCommandResult.Sticky;
        }

        public override bool OnStartJob(JobParameters args)
        {
            Task.Run(async () =>
            {
                bool reschedule = false;
                try
                {
                    if (!IsConnected)
                    {
                        reschedule = true;
                    }
                    else
                    {
                        WorkspacePathsProvider.AppName = ApplicationConstants.AppName;
                        CommissioningConstants.ApplicationDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        CommissioningConstants.ApplicationDataDir = PathUtils.Combine(GetExternalFilesDir(null).AbsolutePath);

                        //Check if package are updated
                        if (await ApplicationUtils.CheckForCloudUpdates())
                        {
                            Dictionary<string, string> notificationParams = new Dictionary<string, string>()
                            {
                                { "NotificationLandingPageKey", "PacketsManagerViewModel" },
                            };
                            DroidNotificationService.NativeNotify(this, ApplicaStrings.UpdateAvailable, 2001, notificationParams);
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // The reschedule flag is true only when the connectivity probe failed.
                    JobFinished(args, reschedule);
                }
            });
            // Returning true tells the scheduler the work goes on in another thread until
            // JobFinished is called.
            return true;
        }

        public override bool OnStopJob(JobParameters args)
        {
            // Returning true asks the scheduler to run the job again if it is stopped early.
            return true;
        }
    }
}
