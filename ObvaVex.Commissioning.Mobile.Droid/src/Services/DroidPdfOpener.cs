/*
 * Opens a PDF in an external viewer through a FileProvider content URI, and shows a toast when no
 * app can handle PDFs.
 */
using System;
using System.IO;
using Android.Content;
using Android.Widget;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using Java.IO;
using AndroidX.Core.Content;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidPdfOpener : IPdfOpener
    {
        public void OpenPDF(string filePath)
        {
            var pdfFile = new Java.IO.File(filePath);
            // The provider authority is the package name plus ".provider", and the file must lie
            // under that provider's configured paths.
            var pdfUri = FileProvider.GetUriForFile(Platform.CurrentActivity, Platform.CurrentActivity.ApplicationContext.PackageName + ".provider", pdfFile);

            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(pdfUri, "application/pdf");
            // Read permission is granted to the viewer on that URI only.
            intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.ClearTop);

            try
            {
                Platform.CurrentActivity.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                // ActivityNotFoundException means no installed app accepts the PDF intent.
                Toast.MakeText(Platform.CurrentActivity, String.Format(ApplicaStrings.NoApplicationsAvailableForTYPE, ".pdf"), ToastLength.Long).Show();
            }
        }
    }

}
