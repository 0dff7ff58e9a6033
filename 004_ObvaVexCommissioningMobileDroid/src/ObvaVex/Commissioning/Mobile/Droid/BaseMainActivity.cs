using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using ObvaVex.Commissioning.Mobile.Droid.NFC;
using ObvaVex.Commissioning.Mobile.Droid.Services;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI;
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
    /// the NFC tags the system delivers as intents. It also starts the activities of other apps for
    /// the services and gives them back their results.
    /// </summary>
    public abstract class BaseMainActivity : FormsAppCompatActivity, IIntentsLauncher
    {
        #region Fields

        private readonly Dictionary<int, Action<Result, Intent>> pendingResults = new Dictionary<int, Action<Result, Intent>>();
        private int lastRequestCode;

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
            LoadApplication(GetCustomApplicationInstance());

            if (IoC.Instance.Resolve<BaseNFCManager>() is DroidNFCManager nfcManager)
            {
                nfcManager.SetNfcSource(new SToneNFC(nfcManager));
                nfcManager.Initialize(ApplicationConstants.NfcSupport);
            }
            HandleNfcIntent(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            HandleNfcIntent(intent);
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
