/*
 * Job service that uploads crash logs in the background. It asks the job scheduler to retry when
 * the network can't be reached or the upload reports failure.
 */
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using ObvaVex.Commissioning.Mobile.Utils;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
    public class UploadCrashLogsService : JobService
    {
        /// <summary>
        /// Checked again on every read, with 1000 passed to TryConnect.
        /// </summary>
        private bool IsConnected => DroidPlatformService.TryConnect(1000);

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            base.OnStartCommand(intent, flags, startId);
            return StartCommandResult.Sticky;
        }

        public override bool OnStartJob(JobParameters args)
        {
            // OnStartJob runs on the main thread, so the work moves to the thread pool. Returning
            // true tells the scheduler the job stays running until JobFinished is called.
            Task.Run(() =>
            {
                #region [Verify network]

                if (!IsConnected)
                {
                    //try again
                    JobFinished(args, true);
                    return;
                }
                #endregion

                // JobFinished's second argument asks for a reschedule, so a false result from
                // UploadCrashLogs becomes a retry.
                var result = !ApplicationUtils.UploadCrashLogs();

                this.JobFinished(args, result);
            });

            return true;
        }

        public override bool OnStopJob(JobParameters args)
        {
            // Returning true asks the scheduler to run the job again if it is stopped early.
            return true;
        }
    }
}
