using ObvaVex.Mobile.Contracts;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    /// <summary>
    /// The Android System WebView: its package and version
    /// </summary>
    public class DroidWebViewInfo : IWebViewInfo
    {
        public WebViewInfo GetCurrent()
        {
            var info = Android.App.Application.Context.PackageManager.GetPackageInfo("com.google.android.webview", 0);
            return new WebViewInfo { Name = info.PackageName, Version = info.VersionName };
        }
    }
}
