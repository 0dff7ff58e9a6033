namespace ObvaVex.Commissioning.Mobile.Droid.Receivers
{
    /// <summary>
    /// Listener for NFC state changes.
    /// </summary>
    public interface INFCStateReceiverListner
    {
        /// <summary>
        /// Called when NFC became available.
        /// </summary>
        void NFCAvailable();

        /// <summary>
        /// Called when NFC became unavailable.
        /// </summary>
        void NFCUnavailable();
    }
}
