/*
 * Pushes single popup views, each bound to its view model, straight onto PopupNavigation and
 * drives them through their Forms controls. Entries are set directly, and buttons are clicked
 * through IButtonController.SendClicked. Most view models get a ManualResetEvent that the dialog
 * signals when it closes; the test waits on that event and then reads the view model's Result. One
 * test goes through LogSettingsViewModel instead, with the app's popup, loading and dialog
 * services registered, to reach the integer dialog from a settings row. Along the way the tests
 * check that each popup also appears on the main page's modal stack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Droid.Services;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.Styles;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Components.Services;
using ObvaVex.Tests.Mobile;
using ObvaVex.Utils;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace ObvaVex.Tests.Views
{
    /// <summary>Popups of ObvaVex.Commissioning.Mobile.UI.View shown on the app's modal stack, with Forms set up by the Android stand-in's Forms.Init.</summary>
    [Collection("Workspace")]
    public class PopupViewTests
    {
        [Fact]
        public async Task ShowMessageView_ClosesOnItsButtonWithTheResult()
        {
            // Every test starts from a new Application whose MainPage receives the popups as modal
            // pages.
            Xamarin.Forms.Platform.Android.Forms.Init();
            var mainPage = new ContentPage();
            Application.Current = new Application { MainPage = mainPage };

            var closeRequest = new ManualResetEvent(false);
            // YesNo gives the dialog two buttons: No as the negative one and Yes as the positive
            // one.
            var viewModel = new ShowMessageViewModel(new DialogMessageSettings("Overwrite the device values?", "Warning", DialogMessageType.Warning, DialogButton.YesNo), closeRequest);
            // With CloseWhenBackgroundIsClicked false, a tap outside the dialog cannot close it
            // without a result.
            var view = new ShowMessageView { BindingContext = viewModel, CloseWhenBackgroundIsClicked = false };

            // The true argument makes the push animated.
            await PopupNavigation.Instance.PushAsync(view, true);

            // The popup plugin puts the view both on its own stack and on the main page's modal
            // stack.
            Assert.Same(view, mainPage.Navigation.ModalStack.Last());
            Assert.Contains(view, PopupNavigation.Instance.PopupStack);

            // The buttons are taken from the Frame that is the view's Content, in layout order:
            // the negative one first.
            var buttons = ((Frame)view.Content).Descendants().OfType<Button>().ToList();
            Assert.Equal(new[] { viewModel.NegativeButtonText, viewModel.PositiveButtonText }, buttons.Select(b => b.Text));
            ((IButtonController)buttons.Single(b => b.Text == viewModel.PositiveButtonText)).SendClicked();

            // The click must signal the close request within 5 s.
            Assert.True(closeRequest.WaitOne(5000));
            // The positive button of a YesNo dialog gives DialogResult.Yes.
            Assert.Equal(DialogResult.Yes, viewModel.Result);
            Assert.Empty(mainPage.Navigation.ModalStack);
            Assert.DoesNotContain(view, PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public async Task PopupsUnderTheTopOneCloseToo_AndPopAllClearsTheStack()
        {
            Xamarin.Forms.Platform.Android.Forms.Init();
            var mainPage = new ContentPage();
            Application.Current = new Application { MainPage = mainPage };

            // Three popups of three kinds are created. The two event-driven ones get their own
            // ManualResetEvent, which is never waited on here.
            var waiting = new ShowMessageAsyncView { BindingContext = new ShowMessageAsyncViewModel(new DialogMessageSettings("Reading the device", "Please wait", DialogMessageType.Info, DialogButton.None)) };
            var confirm = new ConfirmChangesDialogView { BindingContext = new ConfirmChangesDialogViewModel("Apply", "Changed", null, new[] { "P1" }, null, DialogButton.OkCancel, new ManualResetEvent(false)) };
            var message = new ShowMessageView { BindingContext = new ShowMessageViewModel(new DialogMessageSettings("Done", "Info", DialogMessageType.Info, DialogButton.Ok), new ManualResetEvent(false)) };

            await PopupNavigation.Instance.PushAsync(waiting);
            await PopupNavigation.Instance.PushAsync(confirm);
            await PopupNavigation.Instance.PushAsync(message);
            // The middle popup is removed even though it is not on top.
            await PopupNavigation.Instance.RemovePageAsync(confirm, true);

            // The other two stay, in push order, on both stacks.
            Assert.Equal(new Page[] { waiting, message }, mainPage.Navigation.ModalStack);
            Assert.Equal(new Page[] { waiting, message }, PopupNavigation.Instance.PopupStack.Cast<Page>());

            // PopAllAsync empties both stacks at once.
            await PopupNavigation.Instance.PopAllAsync();

            Assert.Empty(mainPage.Navigation.ModalStack);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public async Task RequestIntegerDialogView_KeepsAnOutOfRangeNumber_AndClosesWithAValidOne()
        {
            Xamarin.Forms.Platform.Android.Forms.Init();
            var mainPage = new ContentPage();
            Application.Current = new Application { MainPage = mainPage, Resources = new AppResources() };

            var closeRequest = new ManualResetEvent(false);
            // The same range of 1..247 as the PopupService test, with a preset of 1.
            var viewModel = new RequestIntegerDialogViewModel(new DialogInputIntegerSettings("Slave address", "Modbus", 1, 1, 247), closeRequest);
            var view = new RequestIntegerDialogView { BindingContext = viewModel, CloseWhenBackgroundIsClicked = false };
            await PopupNavigation.Instance.PushAsync(view, true);

            var entry = view.Content.Descendants().OfType<Entry>().Single();
            var ok = (IButtonController)view.Content.Descendants().OfType<Button>().Single(b => b.Text == viewModel.PositiveButtonText);
            // 300 is above 247, so Ok must refuse it.
            entry.Text = "300";
            ok.SendClicked();

            // The refusal shows the error and leaves the popup open, with no close request.
            Assert.True(viewModel.IsErrorVisible);
            Assert.Contains(view, PopupNavigation.Instance.PopupStack);

            // 12 lies inside 1..247, so the same Ok button now closes the dialog with 12 as the
            // result.
            entry.Text = "12";
            ok.SendClicked();

            Assert.True(closeRequest.WaitOne(5000));
            Assert.Equal(12, viewModel.Result);
            Assert.Empty(mainPage.Navigation.ModalStack);
        }

        [Fact]
        public void LogSettingsDayCount_AskedWithTheIntegerDialog_KeepsTheStoredCountOnAnEmptyOne_AndStaysUsable()
        {
            Xamarin.Forms.Platform.Android.Forms.Init();
            Application.Current = new Application { MainPage = new ContentPage(), Resources = new AppResources() };
            // Settings go to a new temporary file, so the day count row starts from its stored
            // default of 7, which is checked below.
            Environment.SetEnvironmentVariable("OBVAVEX_SETTINGS_FILE", Path.Combine(Directory.CreateTempSubdirectory().FullName, "Settings.json"));
            // The app's own settings, popup, loading and dialog services are registered, so a
            // click on the row ends in a RequestIntegerDialogView on the popup stack.
            IoC.Instance.Register<IRegistryService, MobileSettingsService>(true);
            IoC.Instance.Register<IDispatcherService, CallerThreadDispatcher>(true);
            IoC.Instance.Register<IPlatformService, Screen>(true);
            IoC.Instance.Register<IPopupService, PopupService>(true);
            IoC.Instance.Register<ILoadingService, MobileLoadingService>(true);
            IoC.Instance.Register<IDialogService, DroidDialogService>(true);
            var settings = new LogSettingsViewModel();
            settings.Initialize();

            // a click on the day count row, answered in the integer dialog it opens with the buttons tapped in turn
            void Answer(string days, params string[] buttons)
            {
                // Row 2 of Logs is the day count row.
                var row = settings.Logs[2];
                // The row's click waits for the dialog's answer, so it runs on a pool thread while
                // this thread finds the dialog and taps its buttons.
                Task clicked = Task.Run(() => row.OnClick(row));
                // The click runs on another thread, so the test spins for up to 5 s until the
                // integer dialog is the top popup.
                Assert.True(SpinWait.SpinUntil(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is RequestIntegerDialogView, 5000));
                var view = PopupNavigation.Instance.PopupStack.Last();
                // The text is set before any button is tapped, so every tap sees the same entry.
                view.Descendants().OfType<Entry>().Single().Text = days;
                foreach (string text in buttons)
                    ((IButtonController)view.Descendants().OfType<Button>().Single(b => b.Text == text)).SendClicked();
                // The click must return within 5 s of the last tap, which shows that the dialog
                // answered it.
                Assert.True(clicked.Wait(5000));
            }

            // an empty count is refused (the dialog stays), then given up
            Answer(string.Empty, ApplicaStrings.Ok, ApplicaStrings.Cancel);
            // An empty Ok is refused, and Cancel leaves the stored 7 in place.
            Assert.Equal("7", settings.Logs[2].Value);
            // A valid 3 closes the dialog with a single Ok.
            Answer("3", ApplicaStrings.Ok);
            // The new count is both stored, as DayCountToExport reads it back, and shown on the
            // row.
            Assert.Equal(3, LogSettingsViewModel.DayCountToExport());
            Assert.Equal("3", settings.Logs[2].Value);
        }

        [Fact]
        public async Task RequestMultipleInputView_HidesPasswordEntries_AndReturnsTheTypedValues()
        {
            Xamarin.Forms.Platform.Android.Forms.Init();
            var mainPage = new ContentPage();
            Application.Current = new Application { MainPage = mainPage, Resources = new AppResources() };

            var closeRequest = new ManualResetEvent(false);
            // User comes with the preset admin. Password has the password input type and no
            // preset.
            var viewModel = new RequestMultipleInputViewModel("Sign in", "Portal", new List<EntryInputData>
            {
                new EntryInputData("User", null, "admin"),
                new EntryInputData("Password", null, null, DialogInputType.Password),
            }, closeRequest);
            var view = new RequestMultipleInputView { BindingContext = viewModel, CloseWhenBackgroundIsClicked = false };
            await PopupNavigation.Instance.PushAsync(view, true);

            var entries = view.Content.Descendants().OfType<Entry>().ToList();
            // Only the entry of the Password input hides its text.
            Assert.Equal(new[] { false, true }, entries.Select(e => e.IsPassword));
            // Only the password is typed; the User entry keeps admin.
            entries[1].Text = "1234";
            ((IButtonController)view.Content.Descendants().OfType<Button>().Single(b => b.Text == viewModel.PositiveButtonText)).SendClicked();

            Assert.True(closeRequest.WaitOne(5000));
            // The result lists the values in the order of the inputs.
            Assert.Equal(new[] { "admin", "1234" }, viewModel.Result);
            // Closing removes the dialog from the popup stack.
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }
    }
}
