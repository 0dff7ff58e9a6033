using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Net;
using Android.Nfc;
using Android.OS;
using ObvaVex.Commissioning.Mobile.Droid.Helpers;
using ObvaVex.Commissioning.Mobile.Droid.NFC;
using ObvaVex.Commissioning.Mobile.Droid.Receivers;
using ObvaVex.Commissioning.Mobile.Droid.Services;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Contracts;
using ObvaVex.Mobile.NFC;
using ObvaVex.Utils;
using Xamarin.Forms.Platform.Android;

namespace ObvaVex.Commissioning.Mobile.Droid
{
    /// <summary>
    /// Start activity of the apps: sets the app's constants, fills the container with the shared
    /// services and the Android ones, loads the app, puts the NFC reader in reader mode and hands it
    /// the NFC tags the system delivers as intents. It registers the receivers of the NFC and network
    /// states, schedules the background jobs and opens the page a tapped notification names. It also
    /// starts the activities of other apps for the services and gives them back their results.
    /// </summary>
    public abstract class BaseMainActivity : FormsAppCompatActivity, IIntentsLauncher
    {
        #region Constants

        private const int ContentManagerNotifyUpdateJobId = 1;
        private const int UploadCrashLogsJobId = 2;
        private const int UploadDeviceSystemErrorsJobId = 3;

        #endregion

        #region Fields

        private readonly Dictionary<int, Action<Result, Intent>> pendingResults = new Dictionary<int, Action<Result, Intent>>();
        private int lastRequestCode;
        private NFCStateReceiver nfcStateReceiver;
        private NetworkStateReceiver networkStateReceiver;

        #endregion

        #region Activity

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);

            SetCustomApplicationConstants();
            CommissioningConstants.ApplicationDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            CommissioningConstants.ApplicationDataDir = PathUtils.Combine(GetExternalFilesDir(null).AbsolutePath);

            LoadCustomAssemblies();
            App.InitIoC();
            App.RegisterBaseUnhandledExceptionManager();
            RegisterPlatformServices();
            App.InitialViewModel = GetNotificationLandingViewModel(Intent);
            LoadApplication(GetCustomApplicationInstance());

            if (IoC.Instance.Resolve<BaseNFCManager>() is DroidNFCManager nfcManager)
            {
                nfcManager.SetNfcSource(new SToneNFC(nfcManager));
                nfcManager.Initialize(ApplicationConstants.NfcSupport);
                nfcStateReceiver = new NFCStateReceiver();
                nfcStateReceiver.AddListener(nfcManager);
                RegisterReceiver(nfcStateReceiver, new IntentFilter(NfcAdapter.ActionAdapterStateChanged));
            }
            networkStateReceiver = new NetworkStateReceiver(this);
            networkStateReceiver.AddListener(IoC.Instance.Resolve<IPlatformService>() as INetworkStateReceiverListener);
            ((ConnectivityManager)GetSystemService(ConnectivityService)).RegisterDefaultNetworkCallback(networkStateReceiver);
            ScheduleJobs();
            HandleNfcIntent(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            HandleNfcIntent(intent);
            GetNotificationLandingViewModel(intent)?.Appear();
        }

        protected override void OnDestroy()
        {
            if (nfcStateReceiver != null)
                UnregisterReceiver(nfcStateReceiver);
            ((ConnectivityManager)GetSystemService(ConnectivityService)).UnregisterNetworkCallback(networkStateReceiver);
            base.OnDestroy();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            Action<Result, Intent> onResult;
            lock (pendingResults)
            {
                if (!pendingResults.Remove(requestCode, out onResult))
                    return;
            }
            onResult(resultCode, data);
        }

        #endregion

        #region Customization

        /// <summary>
        /// Adds the assemblies where the container looks for the implementations: this one.
        /// </summary>
        protected virtual void LoadCustomAssemblies()
        {
            IoC.Instance.AddCustomAssembly(typeof(BaseMainActivity).Assembly);
        }

        /// <summary>
        /// Gets the app to show.
        /// </summary>
        protected abstract App GetCustomApplicationInstance();

        /// <summary>
        /// Sets the name, the content manager and the features of the app in <see cref="ApplicationConstants"/>.
        /// </summary>
        protected abstract void SetCustomApplicationConstants();

        /// <summary>
        /// Registers the Android services for the contracts the shared code resolves.
        /// </summary>
        protected virtual void RegisterPlatformServices()
        {
            IoC.Instance.Register<IDialogService, DroidDialogService>(true);
            IoC.Instance.Register<IPlatformService, DroidPlatformService>(true);
            IoC.Instance.Register<LanguageService, DroidLanguageService>(true);
            IoC.Instance.Register<IBaseUrl, DroidBaseUrl>(true);
            IoC.Instance.Register<IBluetootService, DroidBluetootService>(true);
            IoC.Instance.Register<IMailSender, DroidMailSender>(true);
            IoC.Instance.Register<INotificationService, DroidNotificationService>(true);
            IoC.Instance.Register<IToPdfService, DroidToPdfService>(true);
            IoC.Instance.Register<BaseNFCManager, DroidNFCManager>(true);
            IoC.Instance.Register<IWifiService, DroidWifiService>(true);
            IoC.Instance.Register<IWebViewInfo, DroidWebViewInfo>(true);
            IoC.Instance.Register<IIdiomService, DroidIdiomService>(true);
        }

        #endregion

        #region IIntentsLauncher

        public Intent StartActivityWaitForResult(Intent intent)
        {
            var result = new TaskCompletionSource<Intent>();
            StartAsyncActivity(intent, (resultCode, data) => result.TrySetResult(resultCode == Result.Ok ? data : null));
            return result.Task.Result;
        }

        public void StartAsyncActivity(Intent intent, Action<Result, Intent> onResult)
        {
            int requestCode;
            lock (pendingResults)
            {
                requestCode = ++lastRequestCode;
                pendingResults[requestCode] = onResult;
            }
            StartActivityForResult(intent, requestCode);
        }

        #endregion

        #region Background jobs

        /// <summary>
        /// Schedules the daily check for newer revisions of the content packages, and the uploads of the queued crash logs
        /// and device system errors, which the scheduler runs again while they fail.
        /// </summary>
        private void ScheduleJobs()
        {
            var jobScheduler = (JobScheduler)GetSystemService(JobSchedulerService);
            jobScheduler.Schedule(this.CreateJobBuilderUsingJobId<ContentManagerNotifyUpdateService>(ContentManagerNotifyUpdateJobId).SetPeriodic(AlarmManager.IntervalDay).Build());
            jobScheduler.Schedule(this.CreateJobBuilderUsingJobId<UploadCrashLogsService>(UploadCrashLogsJobId).SetRequiredNetworkType(NetworkType.Any).Build());
            jobScheduler.Schedule(this.CreateJobBuilderUsingJobId<UploadDeviceSystemErrorsService>(UploadDeviceSystemErrorsJobId).SetRequiredNetworkType(NetworkType.Any).Build());
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Gets the view model of the page a tapped notification opens: "ShowPageAction" names it in the
        /// "com.pribero.rootpage" extra (see DroidNotificationService); null for any other intent.
        /// </summary>
        private static BaseMobileNavigableViewModel GetNotificationLandingViewModel(Intent intent)
        {
            string name = intent?.Action == "ShowPageAction" ? intent.GetStringExtra("com.pribero.rootpage") : null;
            Type type = typeof(BaseMobileNavigableViewModel).Assembly.GetTypes().FirstOrDefault(t => t.Name == name);
            return type == null ? null : IoC.Instance.Resolve<BaseMobileNavigableViewModel>(type);
        }

        #endregion

        #region NFC

        private void HandleNfcIntent(Intent intent)
        {
            if ((intent?.Action == NfcAdapter.ActionTagDiscovered || intent?.Action == NfcAdapter.ActionNdefDiscovered)
                && intent.GetParcelableExtra(NfcAdapter.ExtraTag) is Tag tag
                && IoC.Instance.Resolve<BaseNFCManager>()?.NFCSource is BaseNFCAdapter reader)
            {
                reader.OnTagDiscovered(tag);
            }
        }

        #endregion
    }
}
