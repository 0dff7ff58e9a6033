// Stands in for Android.Provider, Android.Text, Android.Speech.Tts and the Android root namespace of
// Mono.Android (not served). Documents are files of this machine; speech is written as text by the
// phone stand-in; HTML text is the text of the markup.
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.OS;
using Java.Lang;
using Uri = Android.Net.Uri;

namespace Android
{
    /// <summary>Resource ids of the platform.</summary>
    public static class Resource
    {
        public static class Attribute
        {
            // aapt resource value: 0x0101009e
            public const int StateEnabled = 16842910;

            // aapt resource value: 0x010100a7
            public const int StatePressed = 16842919;
        }

        public static class Color
        {
            // aapt resource value: 0x01060012
            public const int HoloBlueBright = 17170450;
        }
    }
}

namespace Android.Provider
{
    /// <summary>Columns every openable document has.</summary>
    public static class OpenableColumns
    {
        public const string DisplayName = "_display_name";
        public const string Size = "_size";
    }

    /// <summary>Document URIs of the document providers (none on this phone: files are plain file URIs).</summary>
    public static class DocumentsContract
    {
        public static bool IsDocumentUri(Context context, Uri uri) => uri.Scheme == "content" && uri.Path?.StartsWith("/document/") == true;

        public static string GetDocumentId(Uri uri) => uri.Path.Substring("/document/".Length);
    }

    /// <summary>Media collections.</summary>
    public static class MediaStore
    {
        public static class Images { public static class Media { public static Uri ExternalContentUri { get; } = Uri.Parse("content://media/external/images/media"); } }
        public static class Video { public static class Media { public static Uri ExternalContentUri { get; } = Uri.Parse("content://media/external/video/media"); } }
        public static class Audio { public static class Media { public static Uri ExternalContentUri { get; } = Uri.Parse("content://media/external/audio/media"); } }
    }

    /// <summary>System settings screens.</summary>
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}

namespace Android.Text
{
    /// <summary>HTML reading options.</summary>
    public enum FromHtmlOptions { ModeLegacy = 0, SeparatorLineBreakParagraph = 1 }

    /// <summary>Styled text.</summary>
    public interface ISpanned : ICharSequence
    {
    }

    /// <summary>HTML as styled text.</summary>
    public static class Html
    {
        /// <summary>The text of the markup (paragraphs and line breaks become new lines).</summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags) =>
            new Spanned(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(source ?? string.Empty, @"<(br|/p|/div|/h\d)[^>]*>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", string.Empty)));

        private sealed class Spanned : Object, ISpanned
        {
            private readonly string text;

            public Spanned(string text) => this.text = text;

            public override string ToString() => text;
        }
    }
}

namespace Android.Speech.Tts
{
    /// <summary>Result of an operation.</summary>
    public enum OperationResult { Error = -1, Success = 0 }

    /// <summary>How a phrase is queued.</summary>
    public enum QueueMode { Flush = 0, Add = 1 }

    /// <summary>Speech: the phone stand-in writes what is said.</summary>
    public class TextToSpeech : Object
    {
        public TextToSpeech(Context context, IOnInitListener listener) => System.Threading.ThreadPool.QueueUserWorkItem(_ => listener.OnInit(OperationResult.Success));

        public OperationResult Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId)
        {
            AndroidHost.Phone.Show("speech: " + text);
            return OperationResult.Success;
        }

        /// <summary>Told when the engine is ready.</summary>
        public interface IOnInitListener
        {
            void OnInit([Runtime.GeneratedEnum] OperationResult status);
        }
    }
}
