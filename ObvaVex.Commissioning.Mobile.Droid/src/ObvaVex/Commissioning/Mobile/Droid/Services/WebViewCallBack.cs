using System;
using System.Threading.Tasks;
using Android.Webkit;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    /// <summary>
    /// Web view client that hands the loaded page, with the target path, page size, margins and task
    /// source, to the callback that prints it.
    /// </summary>
    public class WebViewCallBack : WebViewClient
    {
        private readonly TaskCompletionSource<string> taskCompletionSource;
        private readonly string path;
        private readonly PageSize pageSize;
        private readonly PageMargin margin;
        private readonly Func<WebView, string, PageSize, PageMargin, TaskCompletionSource<string>, Task> onPageFinished;

        public WebViewCallBack(TaskCompletionSource<string> taskCompletionSource, string path, PageSize pageSize, PageMargin margin, Func<WebView, string, PageSize, PageMargin, TaskCompletionSource<string>, Task> onPageFinished)
        {
            this.taskCompletionSource = taskCompletionSource;
            this.path = path;
            this.pageSize = pageSize;
            this.margin = margin;
            this.onPageFinished = onPageFinished;
        }

        public override async void OnPageFinished(WebView view, string url)
        {
            try
            {
                await onPageFinished(view, path, pageSize, margin, taskCompletionSource);
            }
            catch (Exception)
            {
                // No file: the awaiting export gets null instead of waiting forever.
                taskCompletionSource.TrySetResult(null);
            }
        }
    }
}
