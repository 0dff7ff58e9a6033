// Stands in for the Android phone that runs the app: it launches the activity marked MainLauncher
// (OnCreate, OnStart, OnResume), holds the system services, plays the other apps an intent goes to
// and is the screen and the finger: after each change it writes the page on screen (and the popups
// on it) as text lines, and it reads commands from the standard input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Nfc;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace AndroidHost
{
    /// <summary>The phone.</summary>
    public static class Phone
    {
        private static readonly Dictionary<string, object> services = new Dictionary<string, object>
        {
            { Context.ConnectivityService, new Android.Net.ConnectivityManager() },
            { Context.NotificationService, new NotificationManager() },
            { Context.WifiService, new Android.Net.Wifi.WifiManager() },
            { Context.PowerService, new Android.OS.PowerManager() },
            { Context.JobSchedulerService, new Android.App.Job.JobScheduler() },
        };
        private static bool online = Environment.GetEnvironmentVariable("OBVAVEX_ONLINE") != "0";
        private static (Activity Activity, int RequestCode)? waitingForResult;
        private static Activity activity;
        private static Android.Widget.PopupMenu menu;
        private static Tag held;
        private static readonly List<Page> appeared = new List<Page>();
        private static bool quit;

        /// <summary>Gets or sets where the screen is written (the standard output).</summary>
        public static TextWriter Out { get; set; } = Console.Out;

        /// <summary>Gets the package name of the app (OBVAVEX_PACKAGE_NAME, else the entry assembly's name).</summary>
        public static string PackageName => Environment.GetEnvironmentVariable("OBVAVEX_PACKAGE_NAME") ?? Assembly.GetEntryAssembly()?.GetName().Name.ToLowerInvariant();

        /// <summary>Gets the app's folder on the external storage (OBVAVEX_FILES_DIR, else ApplicationData/package/files).</summary>
        public static string ExternalFilesDir => Environment.GetEnvironmentVariable("OBVAVEX_FILES_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), PackageName ?? "app", "files");

        /// <summary>Gets or sets whether the phone is on a Wi-Fi network with internet (OBVAVEX_ONLINE=0: offline); a change reaches the network callbacks.</summary>
        public static bool Online
        {
            get => online;
            set
            {
                if (online == value)
                    return;
                online = value;
                ((Android.Net.ConnectivityManager)GetSystemService(Context.ConnectivityService)).NetworkChanged();
            }
        }

        /// <summary>Gets or sets whether the phone has an NFC reader.</summary>
        public static bool HasNfc { get; set; } = true;

        /// <summary>Gets or sets whether NFC is on.</summary>
        public static bool NfcEnabled { get; set; } = true;

        /// <summary>Gets the intents started for other apps, last one last.</summary>
        public static List<Intent> StartedIntents { get; } = new List<Intent>();

        internal static object GetSystemService(string name) => services.TryGetValue(name, out object service) ? service : null;

        static Phone() => _ = Internet.Proxy;

        /// <summary>Writes a line on the screen.</summary>
        public static void Show(string line)
        {
            lock (Out)
                Out.WriteLine(line);
        }

        /// <summary>Starts the activity of another app (shown as text); <paramref name="caller"/> waits for its result.</summary>
        internal static void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            StartedIntents.Add(intent);
            Show("intent: " + Describe(intent.GetParcelableExtra(Intent.ExtraIntent) as Intent ?? intent));
            if (caller != null)
            {
                waitingForResult = (caller, requestCode);
                Show("  answer with: result PATH | result cancel");
            }
        }

        private static string Describe(Intent intent) =>
            intent.Action + (intent.Type == null ? "" : " type " + intent.Type) + (intent.Data == null ? "" : " " + intent.Data)
            + string.Concat(intent.Extras.Where(e => e.Key != Intent.ExtraIntent).Select(e => " " + e.Key.Split('.').Last() + "=" + Describe(e.Value)));

        private static string Describe(object value) => value is IEnumerable list && !(value is string) ? "[" + string.Join(", ", list.Cast<object>()) + "]" : value?.ToString();

        /// <summary>Gives the waiting activity the result of the other app: the file or folder picked (null: cancelled).</summary>
        public static void DeliverResult(string path)
        {
            var waiting = waitingForResult ?? throw new InvalidOperationException("no activity waits for a result");
            waitingForResult = null;
            Intent data = path == null ? null : new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path)));
            waiting.Activity.ActivityResult(waiting.RequestCode, path == null ? Result.Canceled : Result.Ok, data);
        }

        /// <summary>Binds a service of the app: it is created (with AutoCreate) and the connection gets its binder.</summary>
        internal static bool BindService(Context context, Intent intent, IServiceConnection connection, Bind flags)
        {
            if (!flags.HasFlag(Bind.AutoCreate) || intent.Component == null)
                return false;
            var service = (Service)Activator.CreateInstance(intent.Component);
            var binder = service.OnBind(intent);
            ThreadPool.QueueUserWorkItem(_ => connection.OnServiceConnected(new ComponentName(context, Java.Lang.Class.FromType(intent.Component)), binder));
            return true;
        }

        /// <summary>Holds a tag to the phone: reader mode gets it, else the activity gets a TAG_DISCOVERED intent (none while NFC is off).</summary>
        public static void HoldTag(Tag tag)
        {
            TakeTagAway();
            if (!NfcEnabled)
                return;
            held = tag;
            var callback = NfcAdapter.Default.ReaderCallback;
            if (callback != null)
                callback.OnTagDiscovered(tag);
            else
                activity?.NewIntent(new Intent(NfcAdapter.ActionTagDiscovered).PutExtra(NfcAdapter.ExtraTag, tag));
        }

        /// <summary>Takes the tag held away from the phone, as a user moves the phone off it.</summary>
        public static void TakeTagAway()
        {
            if (held != null)
                held.IsInReach = false;
            held = null;
        }

        /// <summary>Taps a notification shown: its intent goes to the activity (OnNewIntent) with its action and extras,
        /// and the notification goes when it cancels itself.</summary>
        public static void TapNotification(int id)
        {
            var notifications = (NotificationManager)GetSystemService(Context.NotificationService);
            if (!notifications.Active.TryGetValue(id, out Notification notification))
                throw new ArgumentException("no notification " + id);
            if (notification.AutoCancel)
                notifications.Active.Remove(id);
            if (notification.ContentIntent == null)
                return;
            Show("new intent: " + Describe(notification.ContentIntent.Intent));
            activity?.NewIntent(notification.ContentIntent.Intent);
        }

        /// <summary>Shows a popup menu; the next tap picks from it.</summary>
        internal static void ShowMenu(Android.Widget.PopupMenu shown)
        {
            menu = shown;
            Show("menu: " + shown.Menu);
        }

        /// <summary>Picks the item of the menu on screen; false when no menu is shown.</summary>
        internal static bool PickFromMenu(string title)
        {
            Android.Widget.PopupMenu shown = menu;
            menu = null;
            shown?.Pick(title);
            return shown != null;
        }

        internal static void Finish(Activity finished)
        {
            if (finished == activity)
                quit = true;
        }

        /// <summary>Launches the activity marked MainLauncher in <paramref name="app"/>: OnCreate, OnStart, OnResume.</summary>
        public static Activity Launch(Assembly app)
        {
            // the app's folders are there on a phone: .NET gives an empty path for a special folder that is not
            foreach (var folder in new[] { Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolder.MyDocuments })
                Environment.GetFolderPath(folder, Environment.SpecialFolderOption.Create);
            Type type = app.GetTypes().SingleOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException(app.GetName().Name + " has no activity marked MainLauncher");
            activity = (Activity)Activator.CreateInstance(type);
            Xamarin.Essentials.Platform.CurrentActivity = activity;
            activity.Intent = new Intent(Intent.ActionMain);
            activity.Create(null);
            activity.Start();
            activity.Resume();
            return activity;
        }

        /// <summary>Shows the pages of the app as they change, and raises their Appearing and Disappearing as Forms'
        /// Android platform does: when the main page is set, on a push or pop, a modal push or pop and a new Detail.</summary>
        internal static void Load(Application application)
        {
            application.PropertyChanged += (sender, e) => PageChanged(sender, e);
            application.DescendantAdded += (sender, e) => Changed(e.Element, true);
            application.DescendantRemoved += (sender, e) => Changed(e.Element, false);
            application.ModalPushed += (sender, e) => Changed(e.Modal, true);
            application.ModalPopped += (sender, e) => Changed(e.Modal, false);
            // the pages built before (in the App constructor) are followed as those added after
            Changed(application, true);
            Navigated();
        }

        private static void Changed(Element element, bool added)
        {
            // a modal page comes with its elements: the application hears of none of them
            foreach (Element each in Screen.All(element).Prepend(element))
            {
                if (added)
                    Screen.Watch(each);
                // as the platform does for the views of a page, each gets its renderer
                if (added && each is VisualElement visual)
                    Xamarin.Forms.Platform.Android.Platform.GetRenderer(visual);
                if (each is Page page)
                {
                    page.PropertyChanged -= PageChanged;
                    if (added)
                        page.PropertyChanged += PageChanged;
                }
            }
            if (element is Page)
                Navigated();
        }

        private static void PageChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(Application.MainPage) or nameof(NavigationPage.CurrentPage) or nameof(FlyoutPage.Detail) or nameof(FlyoutPage.Flyout))
                Navigated();
        }

        /// <summary>The pages shown changed: the pages gone disappear, then the pages come appear.</summary>
        private static void Navigated()
        {
            List<Page> gone, come;
            lock (appeared)
            {
                List<Page> now = Screen.Shown().ToList();
                gone = appeared.Except(now).ToList();
                come = now.Except(appeared).ToList();
                appeared.Clear();
                appeared.AddRange(now);
            }
            // a page's handler may navigate in turn: a page it took away again is not told
            foreach (Page page in gone)
                page.SendDisappearing();
            foreach (Page page in come.Where(Appeared))
                page.SendAppearing();
            Screen.Print();
        }

        private static bool Appeared(Page page)
        {
            lock (appeared)
                return appeared.Contains(page);
        }

        /// <summary>Runs the app of the entry assembly and reads commands until quit (or the end of the input).</summary>
        public static int Run(string[] args)
        {
            Launch(Assembly.GetEntryAssembly());
            Screen.Print();
            Show("commands: tap TEXT|NAME|TYPE[:N], type NAME TEXT|DATE|TIME, pick NAME ITEM, row ROW [TEXT|NAME|TYPE], back, menu, nfc FILE [PASSWORD] | nfc off | nfc enable|disable, notification ID, result PATH|cancel, online on|off, show, quit");
            string line;
            while (!quit && (line = Console.In.ReadLine()) != null)
            {
                try
                {
                    quit |= !Screen.Command(line.Trim());
                }
                catch (Exception e)
                {
                    Show("error: " + (e.InnerException ?? e).Message);
                }
            }
            activity.Pause();
            activity.Stop();
            activity.Destroy();
            return 0;
        }
    }
}
