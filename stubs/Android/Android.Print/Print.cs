// Stands in for Android.Print and Android.Webkit of Mono.Android (not served). A web view loads HTML
// given as data (no network) and calls its client when the page is loaded; its print adapter writes
// the page's text as a PDF file (through the served PdfPig) in the page size and margins asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.OS;
using Java.Lang;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Android.Print
{
    /// <summary>Page size, resolution and margins of a print job.</summary>
    public class PrintAttributes : Java.Lang.Object
    {
        public MediaSize Size { get; private set; }
        public Resolution Res { get; private set; }
        public Margins MinMargins { get; private set; }

        /// <summary>Builds print attributes.</summary>
        public class Builder : Java.Lang.Object
        {
            private readonly PrintAttributes attributes = new PrintAttributes();

            public Builder SetMediaSize(MediaSize mediaSize) { attributes.Size = mediaSize; return this; }
            public Builder SetResolution(Resolution resolution) { attributes.Res = resolution; return this; }
            public Builder SetMinMargins(Margins margins) { attributes.MinMargins = margins; return this; }
            public PrintAttributes Build() => attributes;
        }

        /// <summary>A page size in mils.</summary>
        public class MediaSize : Java.Lang.Object
        {
            public MediaSize(string id, string label, int widthMils, int heightMils)
            {
                Id = id;
                WidthMils = widthMils;
                HeightMils = heightMils;
            }

            public string Id { get; }
            public int WidthMils { get; }
            public int HeightMils { get; }
        }

        /// <summary>A resolution in dots per inch.</summary>
        public class Resolution : Java.Lang.Object
        {
            public Resolution(string id, string label, int horizontalDpi, int verticalDpi) => Id = id;

            public string Id { get; }
        }

        /// <summary>Margins in mils.</summary>
        public class Margins : Java.Lang.Object
        {
            public Margins(int leftMils, int topMils, int rightMils, int bottomMils)
            {
                LeftMils = leftMils;
                TopMils = topMils;
                RightMils = rightMils;
                BottomMils = bottomMils;
            }

            public static Margins NoMargins { get; } = new Margins(0, 0, 0, 0);

            public int LeftMils { get; }
            public int TopMils { get; }
            public int RightMils { get; }
            public int BottomMils { get; }
        }
    }

    /// <summary>Facts about a laid out document.</summary>
    public class PrintDocumentInfo : Java.Lang.Object
    {
        public PrintDocumentInfo(string name, int pageCount)
        {
            Name = name;
            PageCount = pageCount;
        }

        public string Name { get; }
        public int PageCount { get; }
    }

    /// <summary>A range of pages.</summary>
    public sealed class PageRange : Java.Lang.Object
    {
        public PageRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public static PageRange AllPages { get; } = new PageRange(0, int.MaxValue);
        public int Start { get; }
        public int End { get; }
    }

    /// <summary>Lays out and writes a document to print.</summary>
    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);

        public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);

        /// <summary>Told when the layout is done.</summary>
        public abstract class LayoutResultCallback : Java.Lang.Object
        {
            public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed) { }

            public virtual void OnLayoutFailed(ICharSequence error) { }
        }

        /// <summary>Told when the document is written.</summary>
        public abstract class WriteResultCallback : Java.Lang.Object
        {
            public virtual void OnWriteFinished(PageRange[] pages) { }

            public virtual void OnWriteFailed(ICharSequence error) { }
        }
    }

    /// <summary>The text of a web page written as PDF pages.</summary>
    internal class WebPagePrintAdapter : PrintDocumentAdapter
    {
        private const double FontSize = 11, LineHeight = 15;
        private readonly string html;
        private readonly string name;
        private PrintAttributes attributes;

        public WebPagePrintAdapter(string html, string name)
        {
            this.html = html;
            this.name = name;
        }

        public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
        {
            attributes = newAttributes;
            callback.OnLayoutFinished(new PrintDocumentInfo(name, 0), true);
        }

        public override void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback)
        {
            try
            {
                double width = attributes.Size.WidthMils * 72 / 1000.0, height = attributes.Size.HeightMils * 72 / 1000.0;
                PrintAttributes.Margins m = attributes.MinMargins ?? PrintAttributes.Margins.NoMargins;
                double left = m.LeftMils * 72 / 1000.0, top = m.TopMils * 72 / 1000.0, bottom = m.BottomMils * 72 / 1000.0;
                int perLine = System.Math.Max(10, (int)((width - left - m.RightMils * 72 / 1000.0) / (FontSize * 0.5)));

                var builder = new PdfDocumentBuilder();
                var font = builder.AddStandard14Font(Standard14Font.Helvetica);
                PdfPageBuilder page = null;
                double y = 0;
                foreach (string line in Lines(perLine))
                {
                    if (page == null || y < bottom + FontSize)
                    {
                        page = builder.AddPage(width, height);
                        y = height - top - FontSize;
                    }
                    string printable = new string(line.Where(c => c >= ' ' && c <= '~').ToArray());
                    if (printable.Length > 0)
                        page.AddText(printable, FontSize, new PdfPoint(left, y), font);
                    y -= LineHeight;
                }
                if (page == null)
                    builder.AddPage(width, height);
                File.WriteAllBytes(destination.Path, builder.Build());
                callback.OnWriteFinished(pages);
            }
            catch (System.Exception e)
            {
                callback.OnWriteFailed(new Message(e.Message));
            }
        }

        private sealed class Message : Java.Lang.Object, ICharSequence
        {
            private readonly string text;

            public Message(string text) => this.text = text;

            public override string ToString() => text;
        }

        /// <summary>The text of the page (block elements and line breaks start new lines), wrapped at <paramref name="perLine"/> characters.</summary>
        private IEnumerable<string> Lines(int perLine)
        {
            string text = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(br|/p|/h\d|/div|/li|/tr)[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
            foreach (string paragraph in text.Replace("\r", string.Empty).Split('\n'))
            {
                var line = new StringBuilder();
                foreach (string word in paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.Length > 0 && line.Length + word.Length + 1 > perLine)
                    {
                        yield return line.ToString();
                        line.Clear();
                    }
                    line.Append(line.Length > 0 ? " " : string.Empty).Append(word);
                }
                yield return line.ToString();
            }
        }
    }
}


namespace Android.OS
{
    /// <summary>How a file is opened.</summary>
    [Flags]
    public enum ParcelFileMode { ReadOnly = 268435456, WriteOnly = 536870912, ReadWrite = 805306368, Create = 134217728, Truncate = 67108864 }

    /// <summary>An open file handed to another component: here its path.</summary>
    public class ParcelFileDescriptor : Java.Lang.Object
    {
        private ParcelFileDescriptor(string path) => Path = path;

        internal string Path { get; }

        public static ParcelFileDescriptor Open(Java.IO.File file, ParcelFileMode mode)
        {
            if (mode.HasFlag(ParcelFileMode.Create))
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file.AbsolutePath));
                using (File.Open(file.AbsolutePath, FileMode.OpenOrCreate)) { }
            }
            return new ParcelFileDescriptor(file.AbsolutePath);
        }
    }
}

namespace Android.Webkit
{
    /// <summary>How a web view uses its cache.</summary>
    public enum CacheModes { Default = -1, NoCache = 2 }

    /// <summary>Whether a secure page may load insecure content.</summary>
    public enum MixedContentHandling { AlwaysAllow = 0, NeverAllow = 1, CompatibilityMode = 2 }

    /// <summary>Settings of a web view.</summary>
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public CacheModes CacheMode { get; set; }
        public MixedContentHandling MixedContentMode { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
    }

    /// <summary>A request of a web view.</summary>
    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    /// <summary>Why a page did not load.</summary>
    public class WebResourceError : Java.Lang.Object
    {
        internal WebResourceError(string description) => Description = description;

        public string Description { get; }
    }

    /// <summary>Told about the pages a web view loads.</summary>
    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

        public virtual void OnPageFinished(WebView view, string url) { }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
    }

    /// <summary>The web storage of the web views (none is kept: there is nothing to delete).</summary>
    public class WebStorage : Java.Lang.Object
    {
        public static WebStorage Instance { get; } = new WebStorage();

        public void DeleteAllData() => Dispose();
    }

    /// <summary>The cookies of the web views, by address.</summary>
    public class CookieManager : Java.Lang.Object
    {
        private readonly Dictionary<string, List<string>> cookies = new Dictionary<string, List<string>>();

        public static CookieManager Instance { get; } = new CookieManager();

        public bool AcceptCookie { get; private set; }

        public void SetAcceptCookie(bool accept) => AcceptCookie = accept;

        public void SetAcceptThirdPartyCookies(WebView webview, bool accept) => AcceptCookie |= accept;

        public void RemoveAllCookie() => cookies.Clear();

        public void SetCookie(string url, string value)
        {
            if (!cookies.TryGetValue(url, out List<string> list))
                cookies[url] = list = new List<string>();
            list.Add(value);
        }

        public string GetCookie(string url) => cookies.TryGetValue(url, out List<string> list) ? string.Join("; ", list) : null;
    }

    /// <summary>Shows web pages; here only HTML given as data, which is never drawn but can be printed.</summary>
    public class WebView : Views.ViewGroup
    {
        private string html;
        private WebViewClient client;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();

        public WebViewClient WebViewClient => client;

        /// <summary>Gets the address of the page loaded.</summary>
        public string Url { get; private set; }

        /// <summary>Gets the text of the page loaded (null while none is).</summary>
        internal string Text => html == null ? null : Android.Text.Html.FromHtml(html, Android.Text.FromHtmlOptions.ModeLegacy).ToString();

        public static void SetWebContentsDebuggingEnabled(bool enabled) => DebuggingEnabled = enabled;

        internal static bool DebuggingEnabled { get; private set; }

        /// <summary>Loads the page at the address (file: pages of this machine; other addresses through the app's HTTP, so only the stand-ins answer).</summary>
        public async void LoadUrl(string url)
        {
            Url = url;
            try
            {
                var uri = new System.Uri(url);
                html = uri.IsFile ? File.ReadAllText(uri.LocalPath) : await new System.Net.Http.HttpClient().GetStringAsync(uri);
                PageFinished();
            }
            catch (System.Exception e)
            {
                client?.OnReceivedError(this, new Request(url), new WebResourceError(e.Message));
            }
        }

        /// <summary>Stops loading: the page that is loading will not be reported.</summary>
        public void StopLoading() => html = null;

        private sealed class Request : Java.Lang.Object, IWebResourceRequest
        {
            public Request(string url) => Url = Android.Net.Uri.Parse(url);

            public Android.Net.Uri Url { get; }
        }

        /// <summary>Loads the page (<paramref name="encoding"/> "base64": <paramref name="data"/> is base64, padded or not).</summary>
        public void LoadData(string data, string mimeType, string encoding)
        {
            html = encoding == "base64" ? Encoding.UTF8.GetString(Convert.FromBase64String(data.PadRight((data.Length + 3) / 4 * 4, '='))) : data;
            PageFinished();
        }

        public void SetWebViewClient(WebViewClient client)
        {
            this.client = client;
            PageFinished();
        }

        /// <summary>Gets an adapter that prints the loaded page.</summary>
        public Print.PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName) => new Print.WebPagePrintAdapter(html, documentName);

        private void PageFinished()
        {
            WebViewClient told = client;
            if (told != null && html != null)
                ThreadPool.QueueUserWorkItem(_ => told.OnPageFinished(this, Url ?? "data:text/html"));
        }
    }
}
