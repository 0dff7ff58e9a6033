using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Components.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace ObvaVex.Tests.Views
{
    /// <summary>Popups of part 001 shown on the app's modal stack, with Forms set up by the Android stand-in's Forms.Init.</summary>
    public class PopupViewTests
    {
        [Fact]
        public async Task ShowMessageView_ClosesOnItsButtonWithTheResult()
        {
            Xamarin.Forms.Platform.Android.Forms.Init();
            var mainPage = new ContentPage();
            Application.Current = new Application { MainPage = mainPage };

            var closeRequest = new ManualResetEvent(false);
            var viewModel = new ShowMessageViewModel(new DialogMessageSettings("Overwrite the device values?", "Warning", DialogMessageType.Warning, DialogButton.YesNo), closeRequest);
            var view = new ShowMessageView { BindingContext = viewModel, CloseWhenBackgroundIsClicked = false };

            await PopupNavigation.Instance.PushAsync(view, true);

            Assert.Same(view, mainPage.Navigation.ModalStack.Last());
            Assert.Contains(view, PopupNavigation.Instance.PopupStack);

            var buttons = ((Frame)view.Content).Descendants().OfType<Button>().ToList();
            Assert.Equal(new[] { viewModel.NegativeButtonText, viewModel.PositiveButtonText }, buttons.Select(b => b.Text));
            ((IButtonController)buttons.Single(b => b.Text == viewModel.PositiveButtonText)).SendClicked();

            Assert.True(closeRequest.WaitOne(5000));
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

            var waiting = new ShowMessageAsyncView { BindingContext = new ShowMessageAsyncViewModel(new DialogMessageSettings("Reading the device", "Please wait", DialogMessageType.Info, DialogButton.None)) };
            var confirm = new ConfirmChangesDialogView { BindingContext = new ConfirmChangesDialogViewModel("Apply", "Changed", null, new[] { "P1" }, null, DialogButton.OkCancel, new ManualResetEvent(false)) };
            var message = new ShowMessageView { BindingContext = new ShowMessageViewModel(new DialogMessageSettings("Done", "Info", DialogMessageType.Info, DialogButton.Ok), new ManualResetEvent(false)) };

            await PopupNavigation.Instance.PushAsync(waiting);
            await PopupNavigation.Instance.PushAsync(confirm);
            await PopupNavigation.Instance.PushAsync(message);
            await PopupNavigation.Instance.RemovePageAsync(confirm, true);

            Assert.Equal(new Page[] { waiting, message }, mainPage.Navigation.ModalStack);
            Assert.Equal(new Page[] { waiting, message }, PopupNavigation.Instance.PopupStack.Cast<Page>());

            await PopupNavigation.Instance.PopAllAsync();

            Assert.Empty(mainPage.Navigation.ModalStack);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }
    }
}
