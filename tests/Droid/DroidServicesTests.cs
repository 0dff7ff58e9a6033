/*
 * Exercises the Android notification, mail, PDF, file-dialog and network services, each created
 * directly and called through its shared contract. Each test then inspects what the phone
 * environment recorded (active notifications, started intents, the online flag) or the file
 * produced. The constructor initializes Xamarin.Essentials with one static PickingActivity for
 * every test, so that activity's Picked and Asked fields carry over from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidHost;
using ObvaVex.Commissioning.Mobile.Droid.Services;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Contracts;
using ObvaVex.Tests.Mobile;
using UglyToad.PdfPig;
using Xunit;

namespace ObvaVex.Tests.Droid
{
    /// <summary>The Android services through the contracts the shared code resolves, on the phone stand-in.</summary>
    [Collection("Workspace")]
    public class DroidServicesTests
    {
        /// <summary>
        /// Static, so every test instance passes the same activity to Platform.Init. The chooser
        /// test sets and reads fields on the very activity the dialog service reaches.
        /// </summary>
        private static readonly PickingActivity activity = new PickingActivity();

        public DroidServicesTests() => Xamarin.Essentials.Platform.Init(activity, null);

        [Fact]
        public void Notify_ShowsANotificationThatOpensTheLandingPage()
        {
            INotificationService service = new DroidNotificationService();

            // Id 2001 is the key read back from manager.Active. The dictionary entry is expected
            // to reach the content intent as the rootpage extra, with action ShowPageAction.
            service.Notify("Update available", 2001, new Dictionary<string, string> { { "NotificationLandingPageKey", "PacketsManagerViewModel" } });

            var manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);
            Notification shown = manager.Active[2001];
            Assert.Equal("Update available", shown.Title);
            // The channel the notification names must also have been registered on the manager.
            Assert.True(manager.Channels.ContainsKey(shown.ChannelId));
            Assert.Equal("ShowPageAction", shown.ContentIntent.Intent.Action);
            Assert.Equal("PacketsManagerViewModel", shown.ContentIntent.Intent.GetStringExtra("com.pribero.rootpage"));
        }

        [Fact]
        public void ShowDraft_HandsTheMailAppTheTextAndAttachments()
        {
            string attachment = Path.GetTempFileName();
            IMailSender sender = new DroidMailSender();

            sender.ShowDraft("Report", "<p>Device ok</p>", true, new[] { "field@example.com" }, null, null, new[] { attachment });

            // Last is used because the shared StartedIntents list may hold intents from earlier
            // tests. ActionSendMultiple is expected even though there is only one attachment.
            Intent mail = Phone.StartedIntents.Last(i => i.Action == Intent.ActionSendMultiple);
            Assert.Equal("Report", mail.GetStringExtra(Intent.ExtraSubject));
            // The paragraph tags must be gone from the text extra. Trim allows whitespace left
            // around the converted text.
            Assert.Equal("Device ok", mail.GetStringExtra(Intent.ExtraText).Trim());
            // Exactly one stream extra is expected: a file Uri whose path is the attachment's full
            // path.
            var uri = Assert.Single((IList<Android.OS.IParcelable>)mail.Extras[Intent.ExtraStream]);
            Assert.Equal(Path.GetFullPath(attachment), ((Android.Net.Uri)uri).Path);
        }

        [Fact]
        public async Task ToPdfAsync_WritesThePageText()
        {
            // IoC must hand out CallerThreadDispatcher for IDispatcherService before the PDF
            // service is created and used.
            ObvaVex.IoC.Instance.Register<IDispatcherService, CallerThreadDispatcher>();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            IToPdfService service = new DroidToPdfService();

            string written = await service.ToPdfAsync("<html><body><h1>Disclaimer</h1><p>Use at your own risk</p></body></html>", path, PageSize.IsoA4, PageMargin.CreateInMillimeters(10));

            Assert.Equal(path, written);
            using (PdfDocument pdf = PdfDocument.Open(path))
            {
                // ISO A4 is 210 mm wide. At 72 points per inch that is 210 / 25.4 × 72 ≈ 595.28
                // points, which rounds to 595.
                Assert.Equal(595, Math.Round(pdf.GetPage(1).Width));
                Assert.Contains("Use at your own risk", string.Join(" ", pdf.GetPage(1).GetWords().Select(w => w.Text)));
            }
        }

        [Fact]
        public void BrowseFile_GivesTheFilePickedInTheChooser()
        {
            var screen = new ObvaVex.Tests.Mobile.Screen();
            IDialogService dialogs = new DroidDialogService(new CallerThreadDispatcher(), new MobileLoadingService(new CallerThreadDispatcher(), screen, screen), screen);
            // Picked is set before the call because StartActivityWaitForResult reads it when the
            // dialog service starts the chooser.
            activity.Picked = Path.GetTempFileName();

            string[] files = dialogs.BrowseFile(new DialogFileSettings("Open configuration", null, null, (string)null, null, false));

            Assert.Equal(new[] { activity.Picked }, files);
            // Asked holds the intent wrapped inside the chooser, so these lines check the inner
            // get-content request and its MIME filter.
            Assert.Equal(Intent.ActionGetContent, activity.Asked.Action);
            Assert.Equal("application/*", activity.Asked.Type);
        }

        [Fact]
        public void IsConnected_FollowsThePhonesNetwork()
        {
            IPlatformService platform = new DroidPlatformService();
            try
            {
                Assert.True(platform.IsConnected(5000));
                Phone.Online = false;
                Assert.False(platform.IsConnected(5000));
            }
            finally
            {
                // Phone.Online is shared state, so it is restored here even when an assertion
                // throws; later tests then see the network up.
                Phone.Online = true;
            }
        }

        /// <summary>An activity whose file chooser answers with <see cref="Picked"/>.</summary>
        private class PickingActivity : Activity, IIntentsLauncher
        {
            public string Picked;
            public Intent Asked;

            public Intent StartActivityWaitForResult(Intent intent)
            {
                // The chooser intent carries the real request as its ExtraIntent parcelable, and
                // that inner intent is what gets recorded.
                Asked = (Intent)intent.GetParcelableExtra(Intent.ExtraIntent);
                // The reply's data is a file Uri built from Picked, which the dialog service turns
                // back into the path it returns.
                return new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(Picked)));
            }

            public void StartAsyncActivity(Intent intent, Action<Result, Intent> onResult) => throw new NotSupportedException();
        }
    }
}
