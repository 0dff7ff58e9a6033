/*
 * Network callback that works out whether any network has internet capability and reports the
 * result to listeners as NetworkAvailable or NetworkUnavailable. Every availability, loss or
 * capability change rescans all networks through the given context's ConnectivityManager, instead
 * of looking only at the network in the callback. connected stays null until the first callback,
 * so listeners added before then hear nothing until a change arrives.
 */
using Android.Content;
using Android.Net;
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.Droid.Receivers
{
    public class NetworkStateReceiver : ConnectivityManager.NetworkCallback
    {
        protected List<INetworkStateReceiverListener> listeners;

        /// <summary>
        /// Null until the first callback, then true or false after each rescan.
        /// </summary>
        protected bool? connected;
        protected Android.Content.Context context;

        public NetworkStateReceiver(Android.Content.Context context) : base()
        {
            listeners = new List<INetworkStateReceiverListener>();
            connected = null;
            this.context = context;
        }

        public override void OnAvailable(Network network)
        {
            base.OnAvailable(network);
            OnStatusChanged();

        }
        /// <summary>
        /// Losing one network does not by itself mean offline; the rescan decides.
        /// </summary>
        public override void OnLost(Network network)
        {
            base.OnLost(network);
            OnStatusChanged();
        }

        public override void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities)
        {
            base.OnCapabilitiesChanged(network, networkCapabilities);
            OnStatusChanged();
        }

        private void OnStatusChanged()
        {
            ConnectivityManager cManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            // All networks are scanned, so the result covers every interface, not just the one
            // that changed.
            Network[] networks = cManager.GetAllNetworks();

            bool hasInternetCapability = false;
            if (networks.Length != 0)
            {
                foreach (Network net in networks)
                {
                    NetworkCapabilities netCapabilities = cManager.GetNetworkCapabilities(net);

                    // The Internet capability means a network claims internet access; it does not
                    // mean the access has been validated. The loop doesn't stop at the first
                    // match.
                    if (netCapabilities != null && netCapabilities.HasCapability(NetCapability.Internet))
                    {
                        hasInternetCapability = true;
                    }
                }
            }
            // Example: Wi-Fi is lost while mobile data with Internet remains, so connected stays
            // true and listeners get NetworkAvailable again. Listeners are notified after every
            // callback, even when the value hasn't changed.
            connected = hasInternetCapability;
            NotifyStateToAll();

        }

        private void NotifyStateToAll()
        {
            foreach (INetworkStateReceiverListener listener in listeners)
            {
                NotifyState(listener);
            }
        }

        private void NotifyState(INetworkStateReceiverListener listener)
        {
            if (connected == null || listener == null)
            {
                return;
            }
            if (connected == true)
            {
                listener.NetworkAvailable();
            }
            else
            {
                listener.NetworkUnavailable();
            }
        }

        public void AddListener(INetworkStateReceiverListener listener)
        {
            listeners.Add(listener);
            // Listeners added after the first callback receive the last known state at once.
            NotifyState(listener);
        }

        public void RemoveListener(INetworkStateReceiverListener listener)
        {
            listeners.Remove(listener);
        }

    }

}
