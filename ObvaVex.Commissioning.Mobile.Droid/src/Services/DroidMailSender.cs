/*
 * Opens the user's mail app with a prefilled draft, attaching files shared through the app's
 * FileProvider.
 */
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Text;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using Java.IO;
using AndroidX.Core.Content;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidMailSender : IMailSender
    {
        public void ShowDraft(string subject, string body, bool html, string[] to, string[] cc, string[] bcc, IEnumerable<string> attachmentPaths = null)
        {
            // The multiple-send action is used even when there are no attachments.
            var email = new Intent(Intent.ActionSendMultiple);
            email.SetType("*/*");
            email.PutExtra(Intent.ExtraEmail, to);
            email.PutExtra(Intent.ExtraCc, cc);
            email.PutExtra(Intent.ExtraBcc, bcc);
            // A null subject is sent as an empty string.
            email.PutExtra(Intent.ExtraSubject, subject ?? string.Empty);
            if (html)
            {
#pragma warning disable CA1416 // Va convalidato rispetto alle piattaforme di destinazione
                // HTML bodies are converted to styled text before being passed as the text extra.
                email.PutExtra(Intent.ExtraText, Html.FromHtml(body, FromHtmlOptions.SeparatorLineBreakParagraph));
#pragma warning restore CA1416 // Va convalidato rispetto alle piattaforme di destinazione
            }
            else
            {
                email.PutExtra(Intent.ExtraText, body);
            }

            if (attachmentPaths != null)
            {
                List<IParcelable> uris = new List<IParcelable>();
                foreach (string attach in attachmentPaths)
                {
                    try
                    {
                        var file = new Java.IO.File(attach);
                        // Making the file world-readable lets the receiving app open it.
                        file.SetReadable(true, false);
                        // The provider authority is the package name plus ".provider". A file that
                        // fails here is skipped silently and the draft still opens.
                        uris.Add(FileProvider.GetUriForFile(Platform.CurrentActivity, Platform.CurrentActivity.ApplicationContext.PackageName + ".provider", file));
                    }
                    catch
                    {

                    }
                }

                email.PutParcelableArrayListExtra(Intent.ExtraStream, uris);
            }

            Platform.CurrentActivity.StartActivity(email);
        }
    }
}
