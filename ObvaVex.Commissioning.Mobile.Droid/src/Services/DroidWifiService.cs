/*
 * Reports Wi-Fi state from Android system services that are fetched lazily from the current
 * activity. It raises a property change for IsWifiEnabled whenever Xamarin.Essentials reports a
 * connectivity change. The subscription made in the constructor is removed in OnDispose. The
 * nested WifiMonitor and CustomNetworkCallback only forward a broadcast, or a network becoming
 * available, to an event or a delegate.
 */
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Entities;
using System;
using System.Linq;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidWifiService : NotificableEntity, IWifiService
    {
        private WifiManager wifiManager;
        private ConnectivityManager connectivityManager;

        /// <summary>
        /// Cached on first use. A current activity must exist at that moment.
        /// </summary>
        private WifiManager WifiManager => wifiManager ?? (wifiManager = (WifiManager)Platform.CurrentActivity.GetSystemService(Context.WifiService));
        private ConnectivityManager ConnectivityManager => connectivityManager ?? (connectivityManager = (ConnectivityManager)Platform.CurrentActivity.GetSystemService(Context.ConnectivityService));

        public bool IsWifiEnabled
        {
            get => WifiManager.IsWifiEnabled;
        }

        public DroidWifiService()
        {
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        public bool IsWifiConnected()
        {
            // Returns true if any known network has Wifi or WifiAware transport. A network with
            // null capabilities, for example one gone since GetAllNetworks ran, counts as not
            // Wi-Fi.
            return ConnectivityManager.GetAllNetworks().Any(n =>
            {
                var n1 = ConnectivityManager.GetNetworkCapabilities(n);
                return n1 != null && (n1.HasTransport(TransportType.Wifi) || n1.HasTransport(TransportType.WifiAware));
            });
        }

        public void NavigateToSettings()
        {
            // Opens the system Wi-Fi settings screen on top of the current activity.
            Platform.CurrentActivity.StartActivity(new Intent(Android.Provider.Settings.ActionWifiSettings));
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        #region [Connectivity_ConnectivityChanged]

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Fires for every connectivity change, whatever its kind. The IsWifiEnabled getter
            // reads WifiManager again, so bound views get the current value.
            OnPropertyChanged(nameof(IsWifiEnabled));
        }
        #endregion

        #region [Classes]

        #region [WifiMonitor]
        private class WifiMonitor : BroadcastReceiver
        {
            public event EventHandler OnReceiveCompleted;

            public override void OnReceive(Context context, Intent intent)
            {
                // Carries no data. Subscribers must query the state themselves.
                OnReceiveCompleted?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion

        #region [CustomNetworkCallback]
        private class CustomNetworkCallback : ConnectivityManager.NetworkCallback
        {
            public Action<Network> CustomOnAvailable { get; set; }

            public override void OnAvailable(Network network)
            {
                base.OnAvailable(network);

                // The base call runs first, then the optional delegate gets the network that
                // became available.
                this.CustomOnAvailable?.Invoke(network);
            }
        }
        #endregion 

        #endregion
    }
}
