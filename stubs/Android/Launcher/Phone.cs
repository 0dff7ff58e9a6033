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
        };
        private static (Activity Activity, int RequestCode)? waitingForResult;
        private static Activity activity;
        private static Android.Widget.PopupMenu menu;
        private static bool quit;

        /// <summary>Gets or sets where the screen is written (the standard output).</summary>
        public static TextWriter Out { get; set; } = Console.Out;

        /// <summary>Gets the package name of the app (OBVAVEX_PACKAGE_NAME, else the entry assembly's name).</summary>
        public static string PackageName => Environment.GetEnvironmentVariable("OBVAVEX_PACKAGE_NAME") ?? Assembly.GetEntryAssembly()?.GetName().Name.ToLowerInvariant();

        /// <summary>Gets the app's folder on the external storage (OBVAVEX_FILES_DIR, else ApplicationData/package/files).</summary>
        public static string ExternalFilesDir => Environment.GetEnvironmentVariable("OBVAVEX_FILES_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), PackageName ?? "app", "files");

        /// <summary>Gets or sets whether the phone is on a Wi-Fi network with internet (OBVAVEX_ONLINE=0: offline).</summary>
        public static bool Online { get; set; } = Environment.GetEnvironmentVariable("OBVAVEX_ONLINE") != "0";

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
            Intent target = intent.GetParcelableExtra(Intent.ExtraIntent) as Intent ?? intent;
            Show("intent: " + target.Action + (target.Type == null ? "" : " type " + target.Type) + (target.Data == null ? "" : " " + target.Data)
                + string.Concat(target.Extras.Where(e => e.Key != Intent.ExtraIntent).Select(e => " " + e.Key.Split('.').Last() + "=" + Describe(e.Value))));
            if (caller != null)
            {
                waitingForResult = (caller, requestCode);
                Show("  answer with: result PATH | result cancel");
            }
        }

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

        /// <summary>Holds a tag to the phone: reader mode gets it, else the activity gets a TAG_DISCOVERED intent.</summary>
        public static void HoldTag(Tag tag)
        {
            var callback = NfcAdapter.Default.ReaderCallback;
            if (callback != null)
                callback.OnTagDiscovered(tag);
            else
                activity?.NewIntent(new Intent(NfcAdapter.ActionTagDiscovered).PutExtra(NfcAdapter.ExtraTag, tag));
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

        /// <summary>Shows the pages of the app as they change.</summary>
        internal static void Load(Application application)
        {
            application.DescendantAdded += (sender, e) => Changed(e.Element);
            application.DescendantRemoved += (sender, e) => Changed(e.Element);
            application.ModalPushed += (sender, e) => Screen.Print();
            application.ModalPopped += (sender, e) => Screen.Print();
        }

        private static void Changed(Element element)
        {
            if (element is Page)
                Screen.Print();
        }

        /// <summary>Runs the app of the entry assembly and reads commands until quit (or the end of the input).</summary>
        public static int Run(string[] args)
        {
            Launch(Assembly.GetEntryAssembly());
            Screen.Print();
            Show("commands: tap TEXT|NAME, type NAME TEXT, pick NAME ITEM, back, menu, nfc FILE [PASSWORD], result PATH|cancel, online on|off, show, quit");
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
