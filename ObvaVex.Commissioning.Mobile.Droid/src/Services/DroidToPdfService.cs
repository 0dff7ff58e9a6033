/*
 * Renders an HTML string into a PDF file by loading it into an off-screen WebView on the UI thread
 * and then driving that view's print adapter. ToPdfAsync passes a TaskCompletionSource through the
 * dispatcher to ToPdf and awaits it. ToPdf builds, sizes and loads the WebView, and hands
 * OnPageFinished to a WebViewCallBack. OnPageFinished turns the page size and margins into print
 * attributes and starts the adapter's layout with a PdfLayoutResultCallback. That callback carries
 * the same task source and target path, so whatever completes the source ends the await.
 */
using Android.OS;
using Android.Print;
using Android.Webkit;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Services;
using static ObvaVex.IoC;
using System;
using System.Text;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidToPdfService : Java.Lang.Object, IToPdfService
    {
        public async Task<string> ToPdfAsync(string html, string path, PageSize pageSize, PageMargin margin)
        {
            // RunContinuationsAsynchronously keeps the code after the await from running inline on
            // whichever thread completes the source, which here is a WebView or print callback.
            var taskCompletionSource = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The dispatch is not awaited. The method's result comes only from the task source,
            // which travels on to the page and layout callbacks. WebViews have to be created and
            // used on the UI thread.
            Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() => ToPdf(taskCompletionSource, html, path, pageSize, margin));

            return await taskCompletionSource.Task;
        }

        public void ToPdf(TaskCompletionSource<string> taskCompletionSource, string html, string path, PageSize pageSize, PageMargin margin)
        {
            var webView = new Android.Webkit.WebView(Android.App.Application.Context)
            {
                Settings = { JavaScriptEnabled = true }
            };

            webView.DrawingCacheEnabled = true;
            webView.SetLayerType(Android.Views.LayerType.Software, null);

            // The view is never attached to a window, so it is laid out by hand at the page size,
            // rounded up: a width of 595.3 becomes 596 pixels.
            webView.Layout(0, 0, (int)Math.Ceiling(pageSize.Width), (int)Math.Ceiling(pageSize.Height));

            // The markup is sent base64-encoded so that characters such as '#' or '%' are not read
            // as data-URL syntax. NoPadding drops the trailing '=' characters.
            var base64 = Android.Util.Base64.EncodeToString(Encoding.UTF8.GetBytes(html), Android.Util.Base64Flags.NoPadding);

            webView.LoadData(base64, "text/html", "base64");
            webView.SetWebViewClient(new WebViewCallBack(taskCompletionSource, path, pageSize, margin, OnPageFinished));
        }

        private async Task OnPageFinished(WebView webView, string path, PageSize pageSize, PageMargin margin, TaskCompletionSource<string> taskCompletionSource)
        {
            await Task.Delay(5);

            // MediaSize and Margins take mils (thousandths of an inch), while PageSize and
            // PageMargin are in points (1/72 inch). For example, 612 pt gives 612*1000/72 = 8500
            // mils, truncated to an int.
            var printAttrs = new PrintAttributes.Builder();
            //set size
            printAttrs.SetMediaSize(new PrintAttributes.MediaSize(pageSize.Name, pageSize.Name, (int)(pageSize.Width * 1000 / 72), (int)(pageSize.Height * 1000 / 72)));
            //set resolution
            printAttrs.SetResolution(new PrintAttributes.Resolution("pdf", "pdf", 72, 72));
            //margin
            if (margin == null)
            {
                // A null margin means the page is printed with no margins at all.
                printAttrs.SetMinMargins(PrintAttributes.Margins.NoMargins);
            }
            else
            {
                // Same conversion for each edge, truncating: a 36 pt margin becomes 500 mils.
                printAttrs.SetMinMargins(new PrintAttributes.Margins((int)(margin.Left * 1000 / 72), (int)(margin.Top * 1000 / 72), (int)(margin.Right * 1000 / 72), (int)(margin.Bottom * 1000 / 72)));
            }

            var attributes = printAttrs.Build();
            // A fresh GUID is used as the print job name, so every export gets a distinct name.
            var printAdapter = webView.CreatePrintDocumentAdapter(Guid.NewGuid().ToString());

            var layoutCallback = new PdfLayoutResultCallback()
            {
                Adapter = printAdapter,
                TaskCompletionSource = taskCompletionSource,
                FilePath = path
            };

            // The old attributes, cancellation signal and extras are all null. The rest of the
            // export runs in PdfLayoutResultCallback, which holds the adapter, the task source and
            // the path.
            printAdapter.OnLayout(null, attributes, null, layoutCallback, null);

        }
    }
}
