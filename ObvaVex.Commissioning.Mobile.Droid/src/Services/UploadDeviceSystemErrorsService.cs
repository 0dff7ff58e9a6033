/*
 * Job service that uploads device system errors in the background. It requests a reschedule when
 * the network check fails or the upload returns false.
 */
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using ObvaVex.Commissioning.Mobile.Utils;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
    public class UploadDeviceSystemErrorsService : JobService
    {
        /// <summary>
        /// Evaluated anew each time it is read, with 1000 passed to TryConnect.
        /// </summary>
        private bool IsConnected => DroidPlatformService.TryConnect(1000);

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            base.OnStartCommand(intent, flags, startId);
            return StartCommandResult.Sticky;
        }

        public override bool OnStartJob(JobParameters args)
        {
            // The upload runs on the thread pool instead of the main thread. The true returned
            // below keeps the job alive until JobFinished.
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

                // Negated because JobFinished expects "needs reschedule": a successful upload ends
                // the job, a failed one is retried.
                var result = !ApplicationUtils.UploadDeviceSystemErrors();

                this.JobFinished(args, result);
            });

            return true;
        }

        public override bool OnStopJob(JobParameters args)
        {
            // If the scheduler stops the job early, true asks for it to be scheduled again.
            return true;
        }
    }
}
