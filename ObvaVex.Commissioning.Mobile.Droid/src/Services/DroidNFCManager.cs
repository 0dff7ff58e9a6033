/*
 * Manages the device NFC adapter for tag reading. Initialize fetches the default adapter,
 * optionally pushes the user to the NFC settings until NFC is on, and then turns on reader mode.
 * The adapter state receiver calls back to turn reader mode on or off as NFC becomes available or
 * unavailable, and disposal turns it off. Reader mode is enabled only when the base class's NFC
 * source is a BaseNFCAdapter, which then acts as the tag callback.
 */
using Xamarin.Essentials;
using ObvaVex.Mobile.NFC;
using Android.Nfc;
using Android.OS;
using ObvaVex.Commissioning.Mobile.NFC;
using Android.App;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Mobile.Contracts;
using Android.Content;
using Android.Provider;
using ObvaVex.Commissioning.Mobile.Droid.Receivers;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidNFCManager : BaseNFCManager, INFCStateReceiverListner
    {
        #region --- Properties ---

        /// <summary>
        /// Null until Initialize runs, and stays null on devices without NFC.
        /// </summary>
        NfcAdapter nfcAdapter;
        IIntentsLauncher intentsLauncherActivity;
        /// <summary>
        /// The current activity is cached on first use and reused afterwards.
        /// </summary>
        private IIntentsLauncher IntentsLauncherActivity => intentsLauncherActivity ?? (intentsLauncherActivity = (IIntentsLauncher)Platform.CurrentActivity);
        public override bool IsNfcEnabled => nfcAdapter.IsEnabled;
        public override bool IsNfcFeatureAvailable => nfcAdapter != null;

        #endregion

        #region --- Private methods ---

        /// <summary>
        /// Checks whether the device has an NFC and whether it is turned on.
        /// Launches ACTION_NFC_SETTINGS if NFC is not turned on.
        /// </summary>
        private void EnsureNfcEnabled()
        {
            isNfcEnabled = CheckNFCAdapter();
            if (!isNfcEnabled)
            {
                // Each return from the settings screen without NFC enabled shows the message again
                // and reopens settings, repeating until NFC is on.
                IntentsLauncherActivity.StartAsyncActivity(new Intent("android.settings.NFC_SETTINGS"), (resultCode, resultIntent) =>
                {
                    isNfcEnabled = CheckNFCAdapter();
                    if (!isNfcEnabled)
                    {
                        EnsureNfcEnabled();
                    }
                });
            }
        }
        #endregion

        #region --- Public methods ---

        public void DisableNFCReaderMode()
        {
            if (nfcAdapter != null)
            {
                try
                {
                    // Errors from disabling are ignored, and the enabled flag is cleared in any
                    // case.
                    nfcAdapter.DisableReaderMode(Platform.CurrentActivity);
                }
                catch
                {

                }

                isNfcEnabled = false;
            }
        }

        public void EnableNFCReaderMode()
        {
            // The source adapter is passed as the reader callback. Only NFC-A and NFC-V tags are
            // polled.
            if (NFCSource is BaseNFCAdapter nfcAdapterInstance)
            {
                // https://developer.android.com/reference/android/nfc/NfcAdapter#FLAG_READER_NFC_A
                nfcAdapter.EnableReaderMode(Platform.CurrentActivity, nfcAdapterInstance, NfcReaderFlags.NfcA | NfcReaderFlags.NfcV, null);
            }
        }


        #endregion

        #region --- Internal methods ---

        private bool CheckNFCAdapter()
        {
            if (nfcAdapter == null || !nfcAdapter.IsEnabled)
            {
                // Shows the alert without awaiting it, then reports NFC as unusable.
                DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.EnableNFCMessage, ObvaVex.Components.Services.DialogMessageType.Alert, DialogButton.Ok), 2000);
                return false;
            }

            return true;
        }

        #endregion

        #region --- ININfcManager ---

        /// <summary>
        /// Returns false only when the device has no NFC adapter. With force set, the settings loop
        /// starts before reader mode is requested.
        /// </summary>
        public bool Initialize(bool force)
        {
            nfcAdapter = NfcAdapter.GetDefaultAdapter(Android.App.Application.Context);
            if (nfcAdapter == null)
            {
                return false;
            }

            if (IsNfcFeatureAvailable && force)
            {
                EnsureNfcEnabled();
            }

            EnableNFCReaderMode();
            return true;
        }

        public override void Enable()
        {
            // Unlike the forced path, this opens the settings once and does not wait for a result.
            if (IsNfcFeatureAvailable && !IsNfcEnabled)
            {
                var intent = new Android.Content.Intent("android.settings.NFC_SETTINGS");
                Platform.CurrentActivity.StartActivity(intent);
            }
        }

        #endregion

        #region --- INFCStateReceiverListner ---

        /// <summary>
        /// The receiver listener maps availability changes onto reader mode.
        /// </summary>
        public void NFCAvailable()
        {
            EnableNFCReaderMode();
        }

        public void NFCUnavailable()
        {
            DisableNFCReaderMode();
        }

        #endregion

        #region --- BaseClass ---

        protected override void OnDispose()
        {
            // Reader mode is turned off only when an adapter exists and is on, before base
            // disposal runs.
            if (nfcAdapter?.IsEnabled ?? false)
            {
                DisableNFCReaderMode();
            }

            base.OnDispose();
        }
        #endregion
    }
}
