/*
 * Hosts a CustomWebView in a native Android WebView. The WebView is built once, when no native
 * control exists yet. Before it is used, web storage and all cookies are wiped and the element's
 * cookies are written in. The Client forwards page-finished and load errors back to the element.
 * For each new element, a cleanup callback is registered with it and its Uri is loaded.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Webkit;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using ObvaVex.Utils;
using Xamarin.Essentials;
using ObvaVex.Components.Services;
using Java.Lang;
using Exception = System.Exception;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ObvaVex.Commissioning.Mobile.UI.CustomControls.CustomWebView), typeof(ObvaVex.Commissioning.Mobile.Droid.CustomRenderers.CustomWebViewRenderer))]

namespace ObvaVex.Commissioning.Mobile.Droid.CustomRenderers
{
    public class CustomWebViewRenderer : ViewRenderer<CustomWebView, Android.Webkit.WebView>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomWebViewRenderer" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public CustomWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomWebView> e)
        {
            base.OnElementChanged(e);

            // Element changes after the first one reuse the existing WebView, so the settings and
            // cookies below are applied only once.
            if (Control == null)
            {
                // This call is static, so the flag applies to every WebView in the app process.
                Android.Webkit.WebView.SetWebContentsDebuggingEnabled(Element.IsDebuggable);

                // Delete web storage
                WebStorage.Instance.DeleteAllData();

                Android.Webkit.WebView webView = new Android.Webkit.WebView(Xamarin.Essentials.Platform.CurrentActivity);

                Client client = new Client(Element, webView);

                // Configure cookies
                var cookieManager = CookieManager.Instance;
                cookieManager.SetAcceptCookie(true);
                // Cookie acceptance is turned on before all existing cookies are removed.
                // Afterwards only the element's cookies are present.
                cookieManager.RemoveAllCookie();
                cookieManager.SetAcceptThirdPartyCookies(webView, true);

                Element.Cookies?.ForEach(c =>
                {
                    // Example: Name "a", Value "1", Path "/", Secure, not HttpOnly, expiry in the
                    // past gives "a=1; Path=/; Secure; SameSite=None;". A future expiry is added
                    // in UTC using the RFC1123 "r" format.
                    var cookieString = c.Name + "=" + c.Value + "; Path=" + c.Path + ";" +
                                       (c.Secure ? " Secure; SameSite=None;" : "") +
                                       (c.HttpOnly ? " HttpOnly;" : "") +
                                       (c.Expires > DateTime.Now ? $" Expires={c.Expires.ToUniversalTime():r};" : "");
                    cookieManager.SetCookie((c.Secure ? "https://" : "") + c.Domain, cookieString);
                });

                client.Error += Client_Error;

                webView.LayoutParameters = new Android.Widget.RelativeLayout.LayoutParams(
                    Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);

                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                webView.Settings.AllowFileAccess = true;
                webView.Settings.CacheMode = CacheModes.NoCache;
                webView.Settings.MixedContentMode = MixedContentHandling.CompatibilityMode;

                webView.SetWebViewClient(client);
                webView.SetBackgroundColor(Android.Graphics.Color.Transparent);

                // Pinch zoom is turned on while the on-screen zoom buttons stay hidden.
                if (Element.AllowZoom)
                {
                    webView.Settings.BuiltInZoomControls = true;
                    webView.Settings.DisplayZoomControls = false;
                }

                SetNativeControl(webView);
            }

            if (e.NewElement != null)
            {
                // The closure reads Control when the cleanup runs, not when it is registered.
                Element.RegisterRendererCleanUp(() =>
                {
                    CleanUpWebView(Control);
                });

                // Load the URL of the Element (our WebViewModel)              
                Control.LoadUrl(e.NewElement.Uri);
            }
        }

        private void Client_Error(object sender, string error)
        {
            // Element may already be gone when an error arrives late, hence the null check.
            Element?.NotifyError(error);
        }

        private void CleanUpWebView(Android.Webkit.WebView webView)
        {
            if (webView == null)
                return;

            // A failure while unhooking the client is caught, so JavaScript is still disabled and
            // loading is still stopped.
            try
            {
                if (webView.WebViewClient is Client client)
                {
                    client.Error -= Client_Error;
                }
                webView.SetWebViewClient(null);
            }
            catch (Exception ex)
            {
                _ = ex.Message;
            }

            webView.Settings.JavaScriptEnabled = false;
            webView.StopLoading();
            webView.RemoveAllViews();
        }

        private class Client : WebViewClient
        {
            private readonly CustomWebView customWebView;

            public Client(CustomWebView customWebView, Android.Webkit.WebView androidWebView)
            {
                this.customWebView = customWebView ?? throw new ArgumentNullException(nameof(customWebView));
            }

            public event EventHandler<string> Error;

            /// <summary>
            /// Returning false lets the WebView load every navigation itself.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
            {
                return false;
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                // The element is notified only after the base handling of the finished page.
                base.OnPageFinished(view, url);

                // Trigger page html loaded event
                customWebView.NotifyPageContentLoaded();
            }

            public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
            {
                // Only the error's description string reaches the renderer and, from there, the
                // element.
                Error?.Invoke(this, error.Description);
            }

        }
    }
}
