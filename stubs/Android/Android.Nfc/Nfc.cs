// Stands in for Android.Nfc of Mono.Android (not served). The phone's NFC reader is AndroidHost.Phone:
// a tag held to it is a tag image file (see the README, "Data files"), handed to the reader-mode
// callback or, when there is none, to the activity as a TAG_DISCOVERED intent; it stays in reach until taken away.
// Turning NFC on or off broadcasts ADAPTER_STATE_CHANGED to the receivers the app registered.
using System.IO;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Nfc
{
    /// <summary>Technologies reader mode listens for.</summary>
    [System.Flags]
    public enum NfcReaderFlags { NfcA = 1, NfcB = 2, NfcF = 4, NfcV = 8 }

    /// <summary>The NFC reader of the phone.</summary>
    public class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ActionAdapterStateChanged = "android.nfc.action.ADAPTER_STATE_CHANGED";

        internal static NfcAdapter Default { get; } = new NfcAdapter();

        private bool readerModeWasOn;

        /// <summary>Gets the reader-mode callback (null when reader mode is off; the phone writes a line when it goes off and on again).</summary>
        public IReaderCallback ReaderCallback { get; private set; }

        /// <summary>Gets the reader (null when the phone has none: AndroidHost.Phone.HasNfc).</summary>
        public static NfcAdapter GetDefaultAdapter(Context context) => AndroidHost.Phone.HasNfc ? Default : null;

        public bool IsEnabled => AndroidHost.Phone.NfcEnabled;

        public void EnableReaderMode(Activity activity, IReaderCallback callback, NfcReaderFlags flags, Bundle extras)
        {
            if (ReaderCallback == null && readerModeWasOn)
                AndroidHost.Phone.Show("nfc reader mode on");
            ReaderCallback = callback;
            readerModeWasOn = true;
        }

        public void DisableReaderMode(Activity activity)
        {
            if (ReaderCallback != null)
                AndroidHost.Phone.Show("nfc reader mode off");
            ReaderCallback = null;
        }

        /// <summary>Turns NFC on or off, as in the phone's settings, and broadcasts the change.</summary>
        internal static void SetEnabled(bool enabled)
        {
            AndroidHost.Phone.NfcEnabled = enabled;
            Application.Context.SendBroadcast(new Intent(ActionAdapterStateChanged));
        }

        /// <summary>Called with each tag found in reader mode.</summary>
        public interface IReaderCallback
        {
            void OnTagDiscovered(Tag tag);
        }
    }

    /// <summary>A tag held to the phone: a tag image file, with the password that protects it (null: none).</summary>
    public sealed class Tag : Java.Lang.Object, IParcelable
    {
        public Tag(string imagePath, byte[] password = null)
        {
            ImagePath = imagePath;
            Password = password;
        }

        /// <summary>Gets the tag image file.</summary>
        public string ImagePath { get; }

        /// <summary>Gets the password of the tag.</summary>
        public byte[] Password { get; }

        /// <summary>Gets whether the tag is still in reach of the phone (false once AndroidHost.Phone takes it away).</summary>
        public bool IsInReach { get; internal set; } = true;

        /// <summary>Gets the identifier of the tag (the bytes of the image file's name).</summary>
        public byte[] GetId() => Encoding.UTF8.GetBytes(Path.GetFileNameWithoutExtension(ImagePath));
    }
}
