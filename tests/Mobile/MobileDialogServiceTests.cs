/*
 * Runs a message box inside a loading operation and checks that the progress popup is hidden while
 * the message is up and shown again afterwards. A real MobileLoadingService and the
 * PhoneDialogService subclass share one Screen object, which records every progress popup it
 * shows. The dispatcher runs UI work inline, so the whole exchange happens synchronously inside
 * the operation's action.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Services;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>A dialog shown during a loading operation: the progress popup steps aside and comes back once the dialog is answered.</summary>
    public class MobileDialogServiceTests
    {
        [Fact]
        public async Task ShowMessage_HidesTheProgressWhileShown()
        {
            // One Screen serves as both Screen arguments of the loading service and as the popup
            // service of the dialogs, so every show and hide is recorded in one place.
            var screen = new Screen();
            var loading = new MobileLoadingService(new CallerThreadDispatcher(), screen, screen);
            var dialogs = new PhoneDialogService(new CallerThreadDispatcher(), loading, screen);
            var operation = new LoadingOperation("Applying configuration", "Please wait");
            DialogResult answer = DialogResult.None;

            await loading.ExecuteOperationAsync(operation, () =>
            {
                Assert.Equal(operation, screen.Shown);
                // ShowMessage returns the answer directly, and Screen.ShowMessage always answers
                // Yes.
                answer = dialogs.ShowMessage(new DialogMessageSettings("Overwrite the device values?", "Warning", DialogMessageType.Warning, DialogButton.YesNo));
                // The same operation being visible again after the answer shows that the progress
                // was put back.
                Assert.Equal(operation, screen.Shown);
            });

            Assert.Equal(DialogResult.Yes, answer);
            // Screen.ShowMessage copies Shown when the message appears, so null here means no
            // progress was on screen during the message.
            Assert.Null(screen.ShownUnderMessage);
            // Zero means each suspension made around the message was matched by a resume.
            Assert.Equal(0, loading.SuspendedRequests);
        }

        /// <summary>The dialog service of a phone without file pickers.</summary>
        private class PhoneDialogService : MobileDialogService
        {
            public PhoneDialogService(IDispatcherService dispatcherService, ILoadingService loadingService, IPopupService popupService) : base(dispatcherService, loadingService, popupService)
            {
            }

            /// <summary>
            /// The three picker overrides throw NotSupportedException, so a test that reaches a
            /// file or folder picker fails at that call.
            /// </summary>
            public override string[] BrowseFile(DialogFileSettings settings) => throw new NotSupportedException();
            public override Stream BrowseFile(string title, string defaultFileName, string defaultExtension, out string fileName) => throw new NotSupportedException();
            public override string BrowseFolder(string defaultFolderName = null) => throw new NotSupportedException();
        }
    }
}
