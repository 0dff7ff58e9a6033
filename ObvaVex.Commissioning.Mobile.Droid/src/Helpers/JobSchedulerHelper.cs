/*
 * Extension that starts a JobInfo builder for job service T under the given job ID. The builder
 * has only the ID and the component set; callers add everything else.
 */
using Android.App.Job;
using Android.Content;
using Java.Lang;

namespace ObvaVex.Commissioning.Mobile.Droid.Helpers
{
    public static class JobSchedulerHelper
    {
        public static JobInfo.Builder CreateJobBuilderUsingJobId<T>(this Context context, int jobId) where T : JobService
        {
            var javaClass = Class.FromType(typeof(T));

            var cN = new ComponentName(context, javaClass);
            return new JobInfo.Builder(jobId, cN);
        }
    }
}
