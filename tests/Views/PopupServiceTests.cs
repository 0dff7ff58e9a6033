/*
 * Drives the app's PopupService through each kind of dialog on a bare Forms application and
 * answers every popup by tapping one of its own buttons. Each Show call returns a task that stays
 * pending while its popup is on the Rg.Plugins.Popup stack. The two Answer helpers take the top
 * popup, optionally fill its fields, click the button with the given text, then wait for the task
 * and check that the popup has left the stack. The popup stack, Application.Current and the IoC
 * container are static and shared, so the class sits in the Workspace collection, whose tests
 * xUnit does not run in parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.Styles;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Services;
using ObvaVex.Tests.Mobile;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace ObvaVex.Tests.Views
{
    /// <summary>Each kind of popup shown through the app's PopupService and closed with its own buttons.</summary>
    [Collection("Workspace")]
    public class PopupServiceTests
    {
        [Fact]
        public async Task EachPopupKind_IsShown_AndItsButtonClosesItWithTheAnswer()
        {
            // Forms, an Application with the app's resources and a dispatcher are all set up
            // before PopupService is built, because the popups it pushes are Forms pages.
            Xamarin.Forms.Platform.Android.Forms.Init();
            var mainPage = new ContentPage();
            Application.Current = new Application { MainPage = mainPage, Resources = new AppResources() };
            // The dispatcher runs its work on the calling thread. Answer relies on each popup
            // already being on the stack when its Show call returns.
            IoC.Instance.Register<IDispatcherService, CallerThreadDispatcher>(true);
            var popups = new PopupService();

            // A Yes/No warning answered with Yes gives DialogResult.Yes.
            Assert.Equal(DialogResult.Yes, await Answer(popups.ShowMessage(new DialogMessageSettings("Overwrite?", "Warning", DialogMessageType.Warning, DialogButton.YesNo)), ApplicaStrings.Yes));
            // ConfirmChanges reports Ok as true.
            Assert.True(await Answer(popups.ConfirmChanges("Apply", "Changed", null, new[] { "P1" }, null, DialogButton.OkCancel), ApplicaStrings.Ok));
            // The fill callback types into the dialog's single Entry before Ok is clicked, so the
            // typed text becomes the result.
            Assert.Equal("Plant 1", await Answer(popups.RequestInput(new DialogInputSettings("Name", "Save")), ApplicaStrings.Ok, p => p.Descendants().OfType<Entry>().Single().Text = "Plant 1"));
            // With nothing typed, Ok returns the preset 7, which lies inside the 1..247 range
            // passed with it.
            Assert.Equal(7, await Answer(popups.RequestInteger(new DialogInputIntegerSettings("Address", "Modbus", 7, 1, 247)), ApplicaStrings.Ok));
            // Cancel gives a null selection rather than an empty one.
            Assert.Null(await Answer(popups.SelectInput(new DialogInputSettings("Pick", "Language", new[] { "en", "it" })), ApplicaStrings.Cancel));
            // The dictionary comes back with Logs still ticked, because nothing was changed before
            // Ok.
            Assert.True((await Answer(popups.RequestMultipleCheckbox("Send", "Report", new Dictionary<string, bool> { ["Logs"] = true }), ApplicaStrings.Ok))["Logs"]);
            // Cancel gives null even though the User entry has the preset text admin.
            Assert.Null(await Answer(popups.RequestMultipleInput("Sign in", "Portal", new List<EntryInputData> { new EntryInputData("User", null, "admin") }), ApplicaStrings.Cancel));
            // The null-conditional makes a cancelled export fail the comparison instead of
            // throwing. Item1 carries the default name, log, because nothing was typed.
            Assert.Equal("log", (await Answer(popups.ShowExport(new ExportRequest { AskForName = true, DefaultFileName = "log" }), ApplicaStrings.Ok))?.Item1);
            await Answer(popups.ShowAlarm(new AlarmInfoModel { AlarmName = "High pressure" }), ApplicaStrings.Ok);
            // The first CheckBox is ticked before Ok is clicked.
            await Answer(popups.AcceptMessage("Terms", new List<Func<string>> { () => "I agree" }), ApplicaStrings.Ok, p => p.Descendants().OfType<CheckBox>().First().IsChecked = true);

            // The progress popup has no button to answer, so the test checks that it is the only
            // popup and then removes it through HideProgress.
            await popups.ShowProgress(new LoadingOperation("Reading", "Device", 10));
            Assert.IsType<ProgressDialogView>(PopupNavigation.Instance.PopupStack.Single());
            await popups.HideProgress();
            // With DialogButton.None there is no button at all; the call is given 10 as its
            // timeout and is awaited directly.
            await popups.ShowMessageAsync(new DialogMessageSettings("Saved", "Info", DialogMessageType.Info, DialogButton.None), 10);

            // Each popup is also pushed onto the main page's modal stack, so an empty modal stack
            // shows that every popup above has closed.
            Assert.Empty(mainPage.Navigation.ModalStack);
        }

        [Fact]
        public async Task ExportPopup_OffersOnlyTheTitledExportTypes()
        {
            Xamarin.Forms.Platform.Android.Forms.Init();
            Application.Current = new Application { MainPage = new ContentPage(), Resources = new AppResources() };
            IoC.Instance.Register<IDispatcherService, CallerThreadDispatcher>(true);

            // The export task is kept so the popup can be inspected before it is answered.
            var shown = new PopupService().ShowExport(new ExportRequest { DefaultFileName = "log" });

            // The offered export types are the Content values of the popup's radio buttons,
            // compared in the order they appear.
            var options = PopupNavigation.Instance.PopupStack.Last().Descendants().OfType<RadioButton>().Select(r => r.Content);
            // Exactly these two types are offered, so any other export type is left out.
            Assert.Equal(new object[] { ApplicaStrings.LogExportFeatureSendEmail, ApplicaStrings.LogExportFeatureShareWith }, options);
            // Item2 is the chosen type. SendEmail, the first one offered, comes back even though
            // no radio button was touched.
            Assert.Equal(ExportType.SendEmail, (await Answer(shown, ApplicaStrings.Ok))?.Item2);
        }

        /// <summary>
        /// Clicks the button through the untyped overload, then awaits the task, which has already
        /// finished, to read its value.
        /// </summary>
        private static async Task<T> Answer<T>(Task<T> shown, string button, Action<Page> fill = null)
        {
            // The cast to Task selects the overload below, not this method again.
            await Answer((Task)shown, button, fill);
            return await shown;
        }

        private static async Task Answer(Task shown, string button, Action<Page> fill = null)
        {
            // The popup being answered is the top of the stack, so the Show call must already have
            // pushed it. The fill callback runs before the click so that typed values are in
            // place. The button is then matched by its text among the visible buttons only.
            var popup = PopupNavigation.Instance.PopupStack.Last();
            fill?.Invoke(popup);
            ((IButtonController)popup.Descendants().OfType<Button>().First(b => b.Text == button && b.IsVisible)).SendClicked();
            // WaitAsync caps the wait at 5 s, so a button that does not complete the task fails
            // the test with a timeout instead of hanging it.
            await shown.WaitAsync(TimeSpan.FromSeconds(5));
            // Completing the task is not enough: the popup must also have left the stack.
            Assert.DoesNotContain(popup, PopupNavigation.Instance.PopupStack);
        }
    }
}
