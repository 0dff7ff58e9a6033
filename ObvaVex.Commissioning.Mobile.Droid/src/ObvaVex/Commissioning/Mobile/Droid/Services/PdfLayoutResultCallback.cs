using System.Threading.Tasks;
using Android.OS;
using Android.Print;
using Java.Lang;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    /// <summary>
    /// Once the print adapter has laid out the document, writes all its pages to <see cref="FilePath"/>
    /// and completes <see cref="TaskCompletionSource"/> with the path (null when the layout or the
    /// writing failed).
    /// </summary>
    public class PdfLayoutResultCallback : PrintDocumentAdapter.LayoutResultCallback
    {
        public PrintDocumentAdapter Adapter { get; set; }

        public TaskCompletionSource<string> TaskCompletionSource { get; set; }

        public string FilePath { get; set; }

        public override void OnLayoutFinished(PrintDocumentInfo info, bool changed)
        {
            var file = ParcelFileDescriptor.Open(new Java.IO.File(FilePath), ParcelFileMode.ReadWrite | ParcelFileMode.Create | ParcelFileMode.Truncate);
            Adapter.OnWrite(new[] { PageRange.AllPages }, file, new CancellationSignal(), new PdfWriteResultCallback(this));
        }

        public override void OnLayoutFailed(ICharSequence error) => TaskCompletionSource.TrySetResult(null);

        private class PdfWriteResultCallback : PrintDocumentAdapter.WriteResultCallback
        {
            private readonly PdfLayoutResultCallback layout;

            public PdfWriteResultCallback(PdfLayoutResultCallback layout) => this.layout = layout;

            public override void OnWriteFinished(PageRange[] pages) => layout.TaskCompletionSource.TrySetResult(layout.FilePath);

            public override void OnWriteFailed(ICharSequence error) => layout.TaskCompletionSource.TrySetResult(null);
        }
    }
}
