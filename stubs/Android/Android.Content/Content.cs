// Stands in for Android.Content, Android.Content.PM, Android.Content.Res and Android.Database of
// Mono.Android (not served). A context is the app on this machine: its files are under the app data
// folder, its system services are the plain ones of AndroidHost.Phone, and activities it starts for
// other apps are shown as text by the phone stand-in; broadcasts go to the receivers registered for their action.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Java.Lang;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    /// <summary>The app as the platform sees it.</summary>
    public abstract partial class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string WifiService = "wifi";
        public const string PowerService = "power";
        public const string JobSchedulerService = "jobscheduler";

        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        /// <summary>Gets a system service by name (null when the phone has none of that name).</summary>
        public virtual object GetSystemService(string name) => AndroidHost.Phone.GetSystemService(name);

        public virtual string PackageName => AndroidHost.Phone.PackageName;

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual Context ApplicationContext => Application.Context;

        public virtual ContentResolver ContentResolver => new ContentResolver();

        public Res.AssetManager Assets { get; } = new Res.AssetManager();

        /// <summary>Gets the values of the attributes in <paramref name="attrs"/> (the phone stand-in inflates no layouts, so all are unset).</summary>
        public Res.TypedArray ObtainStyledAttributes(Util.IAttributeSet set, int[] attrs) => new Res.TypedArray(new string[attrs.Length]);

        /// <summary>Gets the app's folder on the external storage (<paramref name="type"/> names a subfolder), created when missing.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            string path = Path.Combine(AndroidHost.Phone.ExternalFilesDir, type ?? string.Empty);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>Starts an activity of another app (the phone stand-in shows it).</summary>
        public virtual void StartActivity(Intent intent) => AndroidHost.Phone.StartActivity(intent, null, 0);

        /// <summary>Binds a service of the app; the service is created when <see cref="Bind.AutoCreate"/> is given.</summary>
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => AndroidHost.Phone.BindService(this, service, conn, flags);

        /// <summary>Unbinds a service connection (the phone stand-in keeps no binding, so nothing is held).</summary>
        public virtual void UnbindService(IServiceConnection conn) { }

        public virtual ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo();

        /// <summary>Registers a receiver of the broadcasts whose action the filter names (no sticky broadcast: null).</summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
                receivers.Add((receiver, filter));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
                receivers.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>Gives the intent to each registered receiver whose filter names its action (the phone writes which).</summary>
        public void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> told;
            lock (receivers)
                told = receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).Select(r => r.Receiver).ToList();
            AndroidHost.Phone.Show("broadcast " + intent.Action + string.Concat(told.Select(r => ", told " + r.GetType().Name)));
            foreach (BroadcastReceiver receiver in told)
                receiver.OnReceive(this, intent);
        }
    }

    /// <summary>The actions of the broadcasts a receiver is registered for.</summary>
    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) => Actions.Add(action);

        public IList<string> Actions { get; } = new List<string>();
    }

    /// <summary>A context that passes everything to another one.</summary>
    public class ContextWrapper : Context
    {
    }

    /// <summary>Flags of <see cref="Context.BindService"/>.</summary>
    [Flags]
    public enum Bind { None = 0, AutoCreate = 1 }

    /// <summary>Connection to a bound service.</summary>
    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }

    /// <summary>Names a component (activity, service) of an app.</summary>
    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Class cls)
        {
            PackageName = context.PackageName;
            ClassName = cls.Type.FullName;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    /// <summary>Flags of an intent that starts an activity.</summary>
    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, ClearTop = 67108864 }

    /// <summary>A request to start an activity or service, with its data and extras.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionOpenDocumentTree = "android.intent.action.OPEN_DOCUMENT_TREE";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraBcc = "android.intent.extra.BCC";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }

        public Intent(string action) => Action = action;

        public Intent(string action, Uri uri) : this(action) => Data = uri;

        /// <summary>An intent for a component of the app.</summary>
        public Intent(Context packageContext, Type type) => Component = type;

        public string Action { get; set; }

        public Uri Data { get; set; }

        public string DataString => Data?.ToString();

        public string Type { get; private set; }

        public Type Component { get; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>Gets the extras by name (strings, string arrays, char sequences, lists, parcelables).</summary>
        public IDictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent SetType(string type) { Type = type; return this; }

        public Intent SetAction(string action) { Action = action; return this; }

        public Intent SetData(Uri data) { Data = data; return this; }

        public Intent SetDataAndType(Uri data, string type) { Data = data; Type = type; return this; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, string[] value) => Put(name, value);

        public Intent PutExtra(string name, ICharSequence value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => Put(name, value);

        public string GetStringExtra(string name) => Extras.TryGetValue(name, out object value) ? value?.ToString() : null;

        public Java.Lang.Object GetParcelableExtra(string name) => Extras.TryGetValue(name, out object value) ? value as Java.Lang.Object : null;

        private Intent Put(string name, object value)
        {
            Extras[name] = value;
            return this;
        }

        /// <summary>An intent that lets the user choose the app for <paramref name="target"/>.</summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);
    }

    /// <summary>Receives broadcast intents.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>No app handles the intent.</summary>
    public class ActivityNotFoundException : System.Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    /// <summary>Event data of a dialog button.</summary>
    public class DialogClickEventArgs : EventArgs
    {
    }

    /// <summary>Content by URI: here file URIs of this machine.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>Gets the MIME type of content served by a provider (null for plain files, which have no provider).</summary>
        public string GetType(Uri url) => url.Scheme == "content" ? "application/octet-stream" : null;

        /// <summary>Queries the columns of a file: the display name, the size and the path (_data).</summary>
        public ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var file = new FileInfo(uri.Path);
            if (!file.Exists)
                return null;
            return new FileCursor(new Dictionary<string, string>
            {
                { Provider.OpenableColumns.DisplayName, file.Name },
                { Provider.OpenableColumns.Size, file.Length.ToString() },
                { "_data", file.FullName },
            });
        }

        public Stream OpenInputStream(Uri uri) => File.OpenRead(uri.Path);

        private class FileCursor : Java.Lang.Object, ICursor
        {
            private readonly List<KeyValuePair<string, string>> columns;

            public FileCursor(IDictionary<string, string> columns) => this.columns = columns.ToList();

            public int GetColumnIndex(string columnName) => columns.FindIndex(c => c.Key == columnName);

            public int GetColumnIndexOrThrow(string columnName)
            {
                int index = GetColumnIndex(columnName);
                return index >= 0 ? index : throw new ArgumentException("column '" + columnName + "' does not exist");
            }

            public bool MoveToFirst() => true;

            public string GetString(int columnIndex) => columns[columnIndex].Value;

            public void Close() => Dispose();
        }
    }

    /// <summary>Builds content URIs.</summary>
    public static class ContentUris
    {
        public static Uri WithAppendedId(Uri contentUri, long id) => Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
    }
}

namespace Android.Database
{
    /// <summary>Rows of a query.</summary>
    public interface ICursor : IDisposable
    {
        int GetColumnIndex(string columnName);

        int GetColumnIndexOrThrow(string columnName);

        bool MoveToFirst();

        string GetString(int columnIndex);

        void Close();
    }
}

namespace Android.Content.PM
{
    /// <summary>Screen orientations of an activity.</summary>
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    /// <summary>Configuration changes an activity handles itself.</summary>
    [Flags]
    public enum ConfigChanges { Orientation = 128, UiMode = 512, ScreenSize = 1024 }

    /// <summary>The installed app's package information: the version of the app's entry assembly.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var assembly = Assembly.GetEntryAssembly();
            Version version = assembly?.GetName().Version ?? new Version(1, 0);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? version.ToString(),
                VersionCode = version.Major * 10000 + version.Minor * 100 + System.Math.Max(version.Build, 0),
            };
        }
    }

    /// <summary>The app's manifest entry (the phone stand-in's app has no icon: 0).</summary>
    public class ApplicationInfo : Java.Lang.Object
    {
        public int Icon { get; set; }
    }

    /// <summary>Version information of a package.</summary>
    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }
}
