using System;
using Android.Nfc;
using ObvaVex.Mobile.NFC.Contracts;
using ObvaVex.Mobile.NFC.File2CF;

namespace ObvaVex.Mobile.NFC
{
    /// <summary>
    /// The NFC reader of the phone as the tag source of the NFC manager: each tag discovered becomes the
    /// source, and the requests pending on it are processed.
    /// </summary>
    public abstract class BaseNFCAdapter : Java.Lang.Object, INFCSource, NfcAdapter.IReaderCallback
    {
        #region Fields

        private INFCSource tag;

        private Tag held;

        #endregion

        #region NfcAdapter.IReaderCallback

        /// <summary>
        /// Takes the tag held to the phone and processes the pending requests.
        /// </summary>
        public void OnTagDiscovered(Tag tag)
        {
            this.tag?.Dispose();
            this.tag = new FileNFCSource(tag.ImagePath, tag.Password);
            held = tag;
            ProcessNfcPendigRequests();
        }

        /// <summary>
        /// Runs the requests pending on the tag just discovered.
        /// </summary>
        protected abstract void ProcessNfcPendigRequests();

        #endregion

        #region INFCSource

        public string TagId => tag?.TagId;

        public bool IsConnected => (tag?.IsConnected ?? false) && held.IsInReach;

        public int Size() => tag.Size();

        public string Read(int offset, int size, Action<int> progress, out byte[] data) => tag.Read(offset, size, progress, out data);

        public string ReadAll(Action<int> progress, out byte[] data) => tag.ReadAll(progress, out data);

        public string Write(int offset, byte[] data, Action<int> progress) => tag.Write(offset, data, progress);

        public bool IsProtected(out AuthStatus authStatus) => tag.IsProtected(out authStatus);

        public bool Authenticate(byte[] password) => tag.Authenticate(password);

        public bool SetPassword(byte[] password) => tag.SetPassword(password);

        public bool ChangePassword(byte[] password, byte[] newPassword, out bool passwordAccepted) => tag.ChangePassword(password, newPassword, out passwordAccepted);

        public bool RemovePassword(byte[] password, out bool passwordAccepted) => tag.RemovePassword(password, out passwordAccepted);

        protected override void Dispose(bool disposing)
        {
            tag?.Dispose();
            base.Dispose(disposing);
        }

        #endregion
    }
}
