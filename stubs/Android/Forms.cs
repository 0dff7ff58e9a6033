// Stands in for Xamarin.Forms.Platform.Android.Forms (Mono.Android is not served): Init sets up the
// services Forms needs to create pages and navigate on this machine, with no screen: the main
// thread is whoever calls (work is run in place), timers are thread-pool timers, the screen is a
// 360x640 phone, named sizes and system styles are plain values.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>Sets up Xamarin.Forms for the app.</summary>
    public static class Forms
    {
        /// <summary>Gets whether <see cref="Init"/> has run.</summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>Sets Forms' platform services, device info and system resources.</summary>
        /// <param name="activity">The activity that hosts the app (not used here).</param>
        /// <param name="bundle">The saved state (not used here).</param>
        public static void Init(object activity = null, object bundle = null)
        {
            if (IsInitialized)
                return;

            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            IsInitialized = true;
        }

        private class PhoneDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(720, 1280);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 2;
        }

        private class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                foreach (var key in new[] { Device.Styles.BodyStyleKey, Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey,
                    Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                {
                    resources[key] = new Style(typeof(Label));
                }
                return resources;
            }
        }

        private class TimerTicker : Ticker
        {
            private Timer timer;

            protected override void EnableTimer() => timer = new Timer(_ => SendSignals(), null, 16, 16);

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private class PlatformServices : IPlatformServices
        {
            private static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => false;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always light, whatever the device's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            /// <summary>
            /// Runs the action at once on the calling thread, where Forms on Android posts it to
            /// the main looper; with IsInvokeRequired always false, nothing is marshalled to
            /// another thread.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();

            public Ticker CreateTicker() => new TimerTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            }

            public Color GetNamedColor(string name) => Color.Default;

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 14;
                    case NamedSize.Large: return 18;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Header: return 96;
                    default: return 14;
                }
            }

            /// <summary>
            /// Every view measures 0x0 here, whereas Android measures the view's native renderer.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                await http.GetStreamAsync(uri, cancellationToken);

            /// <summary>
            /// Throws, unlike Android, which gives the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            /// <summary>
            /// Ignores the URI, where Android starts an activity to view it.
            /// </summary>
            public void OpenUriAction(Uri uri) { }

            public void QuitApplication() { }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    if (!callback())
                        timer.Dispose();
                }, null, interval, interval);
            }
        }
    }
}
