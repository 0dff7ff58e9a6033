// Stands in for Android.OS, Android.Net, Android.Net.Wifi and Android.Bluetooth of Mono.Android (not
// served): the phone is on API level 33; its network is the one AndroidHost.Phone describes (a Wi-Fi
// network with internet, or none), whose coming and going the registered network callbacks are told.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.OS
{
    /// <summary>Saved state of an activity.</summary>
    public class Bundle : Java.Lang.Object
    {
    }

    /// <summary>API levels.</summary>
    public enum BuildVersionCodes { Kitkat = 19, O = 26, P = 28, Q = 29, R = 30, Tiramisu = 33 }

    /// <summary>The build of the phone.</summary>
    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    /// <summary>A reference to a bound service.</summary>
    public interface IBinder
    {
    }

    /// <summary>A binder in the app's process.</summary>
    public class Binder : Java.Lang.Object, IBinder
    {
    }

    /// <summary>An object that can be passed in an intent.</summary>
    public interface IParcelable
    {
    }

    /// <summary>Kinds of wake lock.</summary>
    public enum WakeLockFlags { Partial = 1 }

    /// <summary>Power management: wake locks keep the processor on (this machine never sleeps; the locks are counted).</summary>
    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

        /// <summary>A wake lock.</summary>
        public class WakeLock : Java.Lang.Object
        {
            internal WakeLock(string tag) => Tag = tag;

            public string Tag { get; }

            public bool IsHeld => Count > 0;

            private int Count { get; set; }

            public void Acquire() => Count++;

            public void Release() => Count = Count > 0 ? Count - 1 : throw new InvalidOperationException("WakeLock under-locked " + Tag);
        }
    }

    /// <summary>Storage folders.</summary>
    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        /// <summary>Gets the root of the external storage: the folder holding the app's external files folder.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.GetDirectoryName(AndroidHost.Phone.ExternalFilesDir));
    }

    /// <summary>Cancels an operation.</summary>
    public class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }

        public void Cancel() => IsCanceled = true;
    }
}

namespace Android.Net
{
    /// <summary>A URI.</summary>
    public class Uri : Java.Lang.Object, OS.IParcelable
    {
        private readonly string text;
        private readonly System.Uri uri;

        private Uri(string text)
        {
            this.text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out uri);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>A file URI.</summary>
        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public string Scheme => uri?.Scheme;

        public string Authority => uri?.Authority;

        public string Path => uri == null ? null : System.Uri.UnescapeDataString(uri.AbsolutePath);

        public string LastPathSegment => Path?.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();

        public override string ToString() => text;
    }

    /// <summary>A network of the phone.</summary>
    public class Network : Java.Lang.Object
    {
    }

    /// <summary>Capabilities of a network.</summary>
    public enum NetCapability { Internet = 12 }

    /// <summary>Transports of a network.</summary>
    public enum TransportType { Cellular = 0, Wifi = 1, WifiAware = 5 }

    /// <summary>What a network offers: the phone stand-in's network is a Wi-Fi network with internet.</summary>
    public class NetworkCapabilities : Java.Lang.Object
    {
        public bool HasCapability(NetCapability capability) => capability == NetCapability.Internet;

        public bool HasTransport(TransportType transportType) => transportType == TransportType.Wifi;
    }

    /// <summary>The networks of the phone (AndroidHost.Phone.Online says whether it has one).</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        private static readonly Network wifi = new Network();

        private readonly List<NetworkCallback> callbacks = new List<NetworkCallback>();

        /// <summary>Tells the callback of the default network from now on, at once when there is one (as the platform does).</summary>
        public void RegisterDefaultNetworkCallback(NetworkCallback networkCallback)
        {
            lock (callbacks)
                callbacks.Add(networkCallback);
            if (AndroidHost.Phone.Online)
                Tell(networkCallback);
        }

        public void UnregisterNetworkCallback(NetworkCallback networkCallback)
        {
            lock (callbacks)
                callbacks.Remove(networkCallback);
        }

        /// <summary>Tells the callbacks that the Wi-Fi network came or went (AndroidHost.Phone.Online), and the job scheduler.</summary>
        internal void NetworkChanged()
        {
            List<NetworkCallback> told;
            lock (callbacks)
                told = new List<NetworkCallback>(callbacks);
            AndroidHost.Phone.Show("network " + (AndroidHost.Phone.Online ? "available" : "lost") + string.Concat(told.Select(c => ", told " + c.GetType().Name)));
            foreach (NetworkCallback callback in told)
                Tell(callback);
            (AndroidHost.Phone.GetSystemService(Content.Context.JobSchedulerService) as App.Job.JobScheduler)?.NetworkChanged();
        }

        private static void Tell(NetworkCallback callback)
        {
            if (AndroidHost.Phone.Online)
            {
                callback.OnAvailable(wifi);
                callback.OnCapabilitiesChanged(wifi, new NetworkCapabilities());
            }
            else
            {
                callback.OnLost(wifi);
            }
        }

        public Network[] GetAllNetworks() => AndroidHost.Phone.Online ? new[] { wifi } : new Network[0];

        public NetworkCapabilities GetNetworkCapabilities(Network network) => network == wifi && AndroidHost.Phone.Online ? new NetworkCapabilities() : null;

        /// <summary>Receives network changes.</summary>
        public class NetworkCallback : Java.Lang.Object
        {
            public virtual void OnAvailable(Network network) { }

            public virtual void OnLost(Network network) { }

            public virtual void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities) { }
        }
    }
}

namespace Android.Net.Wifi
{
    /// <summary>The Wi-Fi radio: on while the phone stand-in is online.</summary>
    public class WifiManager : Java.Lang.Object
    {
        public bool IsWifiEnabled => AndroidHost.Phone.Online;
    }
}

namespace Android.Bluetooth
{
    /// <summary>The Bluetooth radio (Bluetooth LE goes through the Plugin.BluetoothLE stand-in; this one is always on).</summary>
    public class BluetoothAdapter : Java.Lang.Object
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled { get; private set; } = true;

        public bool Enable() => IsEnabled = true;
    }
}
