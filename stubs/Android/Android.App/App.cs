// Stands in for Android.App and Android.App.Job of Mono.Android (not served): activities and services
// of the app as plain objects whose lifecycle AndroidHost.Phone drives; notifications are shown by the
// phone stand-in as text and kept in NotificationManager; JobScheduler runs the scheduled jobs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>Declares an activity of the app.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool ResizeableActivity { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool HardwareAccelerated { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>Declares the intents an activity answers.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
    }

    /// <summary>Declares a service of the app.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    /// <summary>Result code of an activity started for a result.</summary>
    public enum Result { Canceled = 0, Ok = -1 }

    /// <summary>A screen of the app; AndroidHost.Phone calls its lifecycle methods.</summary>
    public class Activity : ContextThemeWrapper
    {
        /// <summary>Gets the intent that started the activity.</summary>
        public Intent Intent { get; internal set; }

        /// <summary>Gets whether the activity was asked to finish.</summary>
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) => Intent ??= new Intent(Android.Content.Intent.ActionMain);
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) => Intent = intent;
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        /// <summary>Starts an activity of another app for a result, given back to <see cref="OnActivityResult"/>.</summary>
        public void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.Phone.StartActivity(intent, this, requestCode);

        /// <summary>Finishes this activity and the ones below it: the app closes.</summary>
        public void FinishAffinity()
        {
            IsFinishing = true;
            AndroidHost.Phone.Finish(this);
        }

        /// <summary>Finds a view of the activity's layout (the phone stand-in renders none, so null).</summary>
        public T FindViewById<T>(int id) where T : View => null;

        internal void Create(Bundle state) => OnCreate(state);
        internal void Start() => OnStart();
        internal void Resume() => OnResume();
        internal void Pause() => OnPause();
        internal void Stop() => OnStop();
        internal void Destroy() => OnDestroy();
        internal void NewIntent(Intent intent) => OnNewIntent(intent);
        internal void ActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    /// <summary>The app process.</summary>
    public class Application : ContextWrapper
    {
        /// <summary>Gets the context of the app.</summary>
        public static Context Context { get; internal set; } = new Application();
    }

    /// <summary>What the system does with a started service that is killed.</summary>
    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

    /// <summary>Flags of a start request.</summary>
    [Flags]
    public enum StartCommandFlags { None = 0, Redelivery = 1, Retry = 2 }

    /// <summary>A service of the app.</summary>
    public abstract class Service : ContextWrapper
    {
        /// <summary>Gets the notification the service runs in the foreground with (null when in the background).</summary>
        public Notification ForegroundNotification { get; private set; }

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public void StartForeground(int id, Notification notification)
        {
            ForegroundNotification = notification;
            ((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && ForegroundNotification != null)
                ((NotificationManager)GetSystemService(NotificationService)).Cancel(ForegroundNotification);
            ForegroundNotification = null;
        }
    }

    /// <summary>A dialog over the activity: the phone stand-in shows it as a line.</summary>
    public class Dialog : Java.Lang.Object
    {
        public bool IsShowing { get; private set; }

        public event EventHandler DismissEvent;

        public void Dismiss()
        {
            IsShowing = false;
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Show()
        {
            IsShowing = true;
            AndroidHost.Phone.Show("dialog: " + Describe());
        }

        protected virtual string Describe() => GetType().Name;
    }

    /// <summary>A dialog with a title, a view and buttons.</summary>
    public class AlertDialog : Dialog
    {
        private string title;
        private (string Text, EventHandler<DialogClickEventArgs> Handler) positive, negative;

        protected override string Describe() => title + " [" + negative.Text + "] [" + positive.Text + "]";

        /// <summary>Presses the positive (or negative) button, which closes the dialog.</summary>
        public void Press(bool positiveButton)
        {
            (positiveButton ? positive : negative).Handler?.Invoke(this, new DialogClickEventArgs());
            Dismiss();
        }

        /// <summary>Builds an alert dialog.</summary>
        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public Views.View View { get; private set; }

            public Builder SetView(Views.View view) { View = view; return this; }
            public Builder SetTitle(string title) { dialog.title = title; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.negative = (text, handler); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.positive = (text, handler); return this; }
            public AlertDialog Create() => dialog;
        }
    }

    /// <summary>A dialog that picks a time.</summary>
    public class TimePickerDialog : AlertDialog
    {
        private readonly int hourOfDay, minute;
        private readonly bool is24HourView;

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView)
        {
            Listener = listener;
            this.hourOfDay = hourOfDay;
            this.minute = minute;
            this.is24HourView = is24HourView;
        }

        public IOnTimeSetListener Listener { get; }

        protected override string Describe() => "time " + new DateTime(1, 1, 1, hourOfDay, minute, 0).ToString(is24HourView ? "HH:mm" : "h:mm tt");

        /// <summary>Told the time picked.</summary>
        public interface IOnTimeSetListener
        {
            void OnTimeSet(Widget.TimePicker view, int hourOfDay, int minute);
        }
    }

    /// <summary>A notification.</summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public int SmallIcon { get; private set; }
        public bool AutoCancel { get; private set; }
        public PendingIntent ContentIntent { get; private set; }
        public Graphics.Drawables.Icon LargeIcon { get; private set; }

        public override string ToString() => Text == null ? Title : Title + ": " + Text;

        /// <summary>Builds a notification.</summary>
        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context) { }

            public Builder(Context context, string channelId) => notification.ChannelId = channelId;

            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetLargeIcon(Graphics.Drawables.Icon icon) { notification.LargeIcon = icon; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Notification Build() => notification;
        }
    }

    /// <summary>Importance of a notification channel.</summary>
    public enum NotificationImportance { Low = 2, Default = 3, High = 4 }

    /// <summary>Whether notifications show on the lock screen.</summary>
    public enum NotificationVisibility { Private = 0, Public = 1, Secret = -1 }

    /// <summary>A channel of notifications.</summary>
    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public int LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    /// <summary>The notification shade of the phone: notifications are kept by id and shown as text.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>Gets the channels by id.</summary>
        public IDictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();

        /// <summary>Gets the notifications shown, by id.</summary>
        public IDictionary<int, Notification> Active { get; } = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;

        public void Notify(int id, Notification notification)
        {
            Active[id] = notification;
            AndroidHost.Phone.Show("notification " + id + ": " + notification);
        }

        internal void Cancel(Notification notification)
        {
            foreach (var entry in new List<KeyValuePair<int, Notification>>(Active))
                if (entry.Value == notification)
                    Active.Remove(entry.Key);
        }
    }

    /// <summary>Alarms: only the intervals the app names.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        public const long IntervalDay = 86400000;
    }

    /// <summary>Flags of a pending intent.</summary>
    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 134217728, Immutable = 67108864 }

    /// <summary>An intent to start later (when a notification is tapped).</summary>
    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent) => Intent = intent;

        public Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }
}

namespace Android.App.Job
{
    /// <summary>The network a job needs.</summary>
    public enum NetworkType { None = 0, Any = 1, Unmetered = 2 }

    /// <summary>A job's parameters.</summary>
    public class JobParameters : Java.Lang.Object
    {
        public int JobId => Job.Id;

        internal JobInfo Job { get; set; }

        internal int Attempt { get; set; }

        internal bool Finished { get; set; }
    }

    /// <summary>A service that runs scheduled jobs.</summary>
    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);

        public abstract bool OnStopJob(JobParameters @params);

        /// <summary>Tells the scheduler that the job is done, and whether it wants to run again (after a back-off).</summary>
        public void JobFinished(JobParameters @params, bool wantsReschedule) =>
            (GetSystemService(JobSchedulerService) as JobScheduler)?.Finished(@params, wantsReschedule);

        public override IBinder OnBind(Intent intent) => new Binder();
    }

    /// <summary>A job to schedule.</summary>
    public class JobInfo : Java.Lang.Object
    {
        public int Id { get; private set; }

        public ComponentName Service { get; private set; }

        public long IntervalMillis { get; private set; }

        public NetworkType NetworkType { get; private set; }

        /// <summary>Builds a job.</summary>
        public class Builder : Java.Lang.Object
        {
            private readonly JobInfo job = new JobInfo();

            public Builder(int jobId, ComponentName jobService)
            {
                job.Id = jobId;
                job.Service = jobService;
            }

            public Builder SetPeriodic(long intervalMillis) { job.IntervalMillis = intervalMillis; return this; }
            public Builder SetRequiredNetworkType(NetworkType networkType) { job.NetworkType = networkType; return this; }
            public JobInfo Build() => job;
        }
    }

    /// <summary>
    /// The phone's job scheduler. A scheduled job (which replaces the one of the same id) runs at once, on a worker
    /// thread, in a new instance of its service; one that needs a network waits until the phone is online. A job that
    /// asks for it runs again after a back-off doubling from 30 s, a periodic one again after its period; a job's second
    /// JobFinished is ignored. The phone writes a line as each job finishes. The app's process has the threads of a
    /// phone's many cores ready (32 at least, where this machine's runtime starts with one per core), so a job that waits
    /// for tasks of its own (a one-second connection check) gets them while the app starts.
    /// </summary>
    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;

        private const long BackoffMillis = 30000;

        private readonly Dictionary<int, JobInfo> jobs = new Dictionary<int, JobInfo>();
        private readonly List<JobParameters> waitingForNetwork = new List<JobParameters>();

        public JobScheduler()
        {
            System.Threading.ThreadPool.GetMinThreads(out int workers, out int ports);
            System.Threading.ThreadPool.SetMinThreads(Math.Max(workers, 32), ports);
        }

        public int Schedule(JobInfo job)
        {
            lock (jobs)
                jobs[job.Id] = job;
            Run(new JobParameters { Job = job }, 0);
            return ResultSuccess;
        }

        internal void Finished(JobParameters @params, bool wantsReschedule)
        {
            lock (jobs)
            {
                if (@params.Finished)
                    return;
                @params.Finished = true;
            }
            AndroidHost.Phone.Show("job " + @params.JobId + " " + @params.Job.Service.ClassName.Split('.')[^1] + (wantsReschedule ? ": to run again" : ": finished"));
            if (wantsReschedule)
                Run(new JobParameters { Job = @params.Job, Attempt = @params.Attempt + 1 }, BackoffMillis << Math.Min(@params.Attempt, 10));
            else if (@params.Job.IntervalMillis > 0)
                Run(new JobParameters { Job = @params.Job }, @params.Job.IntervalMillis);
        }

        /// <summary>Runs the jobs that waited for a network once the phone is online.</summary>
        internal void NetworkChanged()
        {
            List<JobParameters> waiting;
            lock (jobs)
            {
                waiting = new List<JobParameters>(waitingForNetwork);
                waitingForNetwork.Clear();
            }
            waiting.ForEach(@params => Run(@params, 0));
        }

        private void Run(JobParameters @params, long delayMillis)
        {
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ =>
            {
                lock (jobs)
                {
                    if (!jobs.TryGetValue(@params.JobId, out JobInfo current) || current != @params.Job)
                        return;
                    if (@params.Job.NetworkType != NetworkType.None && !AndroidHost.Phone.Online)
                    {
                        waitingForNetwork.Add(@params);
                        return;
                    }
                }
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(@params.Job.Service.ClassName)).First(t => t != null);
                var service = (JobService)Activator.CreateInstance(type);
                if (!service.OnStartJob(@params))
                    Finished(@params, false);
            });
        }
    }
}
