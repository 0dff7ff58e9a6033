namespace ObvaVex.Commissioning.Mobile.Droid.Receivers
{
    /// <summary>
    /// Listener for network state changes.
    /// </summary>
    public interface INetworkStateReceiverListener
    {
        /// <summary>
        /// Called when the network became available.
        /// </summary>
        void NetworkAvailable();

        /// <summary>
        /// Called when the network became unavailable.
        /// </summary>
        void NetworkUnavailable();
    }
}
