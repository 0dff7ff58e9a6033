using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using AndroidHost;
using ObvaVex.Commissioning.Mobile.Droid.Services;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Atvise;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.Styles;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.WebServices;
using ObvaVex.Commissioning.WebServices.Atvise.Services;
using ObvaVex.Components.Services;
using ObvaVex.DeviceStandIn;
using ObvaVex.Tests.Workspace;
using Xamarin.Forms;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>
    /// A device on Wi-Fi whose package has a web UI, documents, multistate texts, a two-page wizard and alarm parameters: the
    /// displays of the web UI, its documents, the wizard rows and the alarm page
    /// </summary>
    [Collection("Workspace")]
    public sealed class DynamicPackageTests : IDisposable
    {
        private readonly DeviceServer device;
        private readonly MobileWorkspace workspace;
        private readonly ReportScreen screen;

        public DynamicPackageTests()
        {
            // Setpoint 0 (limits 0..100), Enable on, the alarm log holding code 7, Mode 0, HighPressure raised with its code 7, the wizard not done
            JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "device.json")));
            // Eleven values fill holding registers 200 to 210; the tests read 204 for Mode, 200
            // and 201 for Setpoint, and 208 after the log reset.
            data["holdingRegisters"]["200"] = new JsonArray(0, 0, 1, 7, 0, 1, 7, 0, 0, 1, 0);
            workspace = MobileWorkspaceTests.Open(Directory.CreateTempSubdirectory().FullName, JsonNode.Parse(File.ReadAllText(Path.Combine("Data", "Dynamic.stc"))),
                data, Path.Combine("Data", "DynamicPackage"), out device);
            // ReportScreen replaces the popups so their messages can be read back; the resolved
            // instance is kept in screen.
            IoC.Instance.Register<IPopupService, ReportScreen>(true);
            screen = (ReportScreen)IoC.Instance.Resolve<IPopupService>();
            IoC.Instance.Register<IMailSender, DroidMailSender>(true);
            IoC.Instance.Register<LocalServersManager>(true);
            IoC.Instance.Register<AtviseManager>(true);
            IoC.Instance.Register<BaseNavigateToService, NavigateToService>(true);
            IoC.Instance.Register<BaseOpenDocumentService, OpenDocumentService>(true);
            MobileWorkspaceTests.Connect(workspace, device);
            // Forms is started and given an Application that carries the app's resources before
            // any test builds a view.
            Xamarin.Forms.Platform.Android.Forms.Init();
            Application.Current = new Application { Resources = new AppResources() };
        }

        public void Dispose()
        {
            // Stops the local HTTP server first, then disconnects and disposes the device, and
            // finally restores the landing factory.
            IoC.Instance.Resolve<LocalServersManager>().StopListen();
            workspace.TargetsManager.ActiveTarget?.Disconnect();
            device.Dispose();
            MobileWorkspace.LandingViewModelFactory = MasterPageViewModel.ConnectPageViewModelFactory;
        }

        private static HttpResponseMessage Post(string service, string json)
        {
            // ConnectionClose asks the server to close each connection after its response; the
            // call blocks on Result and returns the response without checking it.
            using var client = new HttpClient { DefaultRequestHeaders = { ConnectionClose = true } };
            // The route is the local server's base URL followed by services/ and then the service
            // name, for example services/NavigateTo.
            return client.PostAsync(IoC.Instance.Resolve<LocalServersManager>().BaseUrl + "services/" + service, new StringContent(json)).Result;
        }

        [Fact]
        public async Task NavigateTo_OpensEachDisplayOnAPageOfItsOwn_AndBackReturnsToThePreviousOne()
        {
            var home = new DynamicUIViewModel();
            home.Initialize();
            var navigation = new MainNavigationPage(new DynamicUIView { BindingContext = home });
            navigation.SendAppearing();

            // Each request pushes one page for its display, titled by navBarTitle.
            Post("NavigateTo", "{\"displayName\":\"Pumps\",\"navBarTitle\":\"Pumps\"}").EnsureSuccessStatusCode();
            Post("NavigateTo", "{\"displayName\":\"Valves\",\"navBarTitle\":\"Valves\"}").EnsureSuccessStatusCode();

            var atvise = IoC.Instance.Resolve<AtviseManager>();
            // The stack is the home page, then Pumps, then Valves, each bound to a view model
            // whose URL the Atvise manager builds from the display name.
            Assert.Equal(new[] { home.WebContentUrl, atvise.GetWebContentUrl("Pumps"), atvise.GetWebContentUrl("Valves") },
                navigation.Navigation.NavigationStack.Select(page => ((DynamicUIViewModel)page.BindingContext).WebContentUrl));
            Assert.Equal(new[] { "Pumps", "Valves" }, navigation.Navigation.NavigationStack.Skip(1).Select(page => page.Title));
            // Popping Valves leaves Pumps on top, still showing its own URL.
            await navigation.PopAsync();
            Assert.Equal(("Pumps", atvise.GetWebContentUrl("Pumps")), (navigation.CurrentPage.Title, ((DynamicUIViewModel)navigation.CurrentPage.BindingContext).WebContentUrl));
            // a view model of a page gone, once finalized, leaves the server to the pages still shown
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            static void Gone() => _ = new DynamicUIViewModel();
            Gone();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.True(IoC.Instance.Resolve<LocalServersManager>().IsActive);
            navigation.SendDisappearing();
        }

        [Fact]
        public async Task OpenDocument_HandsTheDocumentToAViewer()
        {
            IoC.Instance.Register<IPlatformService, DroidPlatformService>(true);
            IoC.Instance.Resolve<LocalServersManager>().StartListen();

            var opened = Post("OpenDocument", "{\"name\":\"manual.pdf\"}");

            Assert.Equal("{\"opened\":true}", await opened.Content.ReadAsStringAsync());
            // Phone records every intent the app starts; the last one is an ACTION_VIEW on the
            // file inside the workspace's documents folder.
            Intent view = Phone.StartedIntents.Last();
            Assert.Equal(Intent.ActionView, view.Action);
            Assert.Equal(Path.Combine(workspace.Paths.DocumentsFolder, "manual.pdf"), view.Data.Path);
            // A name that climbs out of the documents folder with ../ gets 400 Bad Request.
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, Post("OpenDocument", "{\"name\":\"../wizard/wizard.xml\"}").StatusCode);
        }

        [Fact]
        public void WizardParamRow_ShowsItsParameter_WritesItsValueWithinTheLimits_AndLeavesNothingPendingOnTheConnectedDevice()
        {
            var setup = new WizardViewModel();
            // The wizard view's single StackLayout holds one CollectionView; its item template is
            // built twice, giving one row view for Mode and one for Setpoint.
            var list = new WizardView { BindingContext = setup }.Content.LogicalChildren.OfType<StackLayout>().Single().Children.OfType<CollectionView>().Single();
            var setpoint = (StackLayout)list.ItemTemplate.CreateContent();
            var mode = (StackLayout)list.ItemTemplate.CreateContent();

            // Tapping the Mode row writes it straight to the device: register 204 goes from 0 to
            // 1, the row shows Auto, and no workspace parameter stays marked as modified.
            Tap(mode, setup.Elements.Single(e => e.Parameter == "Mode"));
            Assert.True(SpinWait.SpinUntil(() => device.Slave.GetRegister(204) == 1, 5000), string.Join("|", screen.Messages));
            Assert.True(SpinWait.SpinUntil(() => mode.Children.OfType<Label>().Any(label => label.Text?.Trim() == "Auto"), 5000));
            Assert.Contains("Mode", mode.Children.OfType<Label>().Select(label => label.Text));
            Assert.DoesNotContain(workspace.Workspace.Parameters, p => p.IsModified);

            var row = setup.Elements.Single(e => e.Parameter == "Setpoint");
            // 500 is above the Setpoint limits 0..100, so the tap shows the range message and
            // writes nothing; registers 200 and 201 both stay 0.
            row.Element.Actions[0].Value = "500";
            Tap(setpoint, row);
            Assert.True(SpinWait.SpinUntil(() => screen.Messages.Contains("500 is out of range [0;100]"), 5000));
            Assert.Equal(0, device.Slave.GetRegister(200) | device.Slave.GetRegister(201));

            // the finish button writes the wizard's status parameter: one that the device lacks is told by its name
            workspace.Wizard.Global.WizardStatus = "NoSuchFlag";
            // A new view model on the Finish page, whose single button is tapped after the status
            // parameter is renamed to one the device lacks.
            var finish = new WizardViewModel();
            finish.LoadPage("Finish");
            var buttons = new WizardView { BindingContext = finish }.Content.LogicalChildren.OfType<StackLayout>().Single().Children.OfType<StackLayout>().Single();
            Tap((View)buttons.Children.Single(), finish.Buttons.Single());
            // The failure message names the missing parameter through UnableToGetParameter_0.
            Assert.True(SpinWait.SpinUntil(() => screen.Messages.Contains(string.Format(CommissioningStrings.UnableToGetParameter_0, "NoSuchFlag")), 5000), string.Join("|", screen.Messages));
        }

        private static void Tap(View row, WizardViewModel.WizardElementAdapter element)
        {
            // The binding context is set before the tap, so the gesture's command acts on the
            // given element.
            row.BindingContext = element;
            ((TapGestureRecognizer)row.GestureRecognizers.Single()).SendTapped(row);
        }

        [Fact]
        public void AlarmPage_ListsTheActiveAlarm_ItsReport_TheHistoryOfTheLogCode_AndClearsTheLog()
        {
            var page = IoC.Instance.Resolve<AlarmListViewModel>();
            page.Initialize();
            var active = Assert.Single(page.Alarms);
            Assert.Equal(("HighPressure", "7", "High pressure"), (active.AlarmName, active.AlarmCode, active.Description));

            int intents = Phone.StartedIntents.Count;
            // The report leaves through an Android intent; the count taken before the command lets
            // the test wait for a new intent.
            page.SendReportCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => Phone.StartedIntents.Count > intents, 5000));
            // The attachment is the single URI in the intent's EXTRA_STREAM list: a .csv file
            // whose rows hold the name and description separated by ';'.
            var attachment = (Android.Net.Uri)((IList<Android.OS.IParcelable>)Phone.StartedIntents.Last().Extras[Intent.ExtraStream]).Single();
            Assert.Equal(".csv", Path.GetExtension(attachment.Path));
            Assert.Contains("HighPressure;High pressure", File.ReadAllText(attachment.Path));

            // Tab 1 is the history, read from the alarm log that holds code 7.
            page.SelectTab.Execute("1");
            var logged = Assert.Single(page.Alarms);
            Assert.Equal(("HighPressure", "7"), (logged.AlarmName, logged.AlarmCode));
            // Clearing sets register 208 to 1, and the history still lists the code 7 entry
            // afterwards.
            page.ClearResetCommand.Execute(null);
            Assert.Equal(1, device.Slave.GetRegister(208));
            Assert.Equal("7", Assert.Single(page.Alarms).AlarmCode);
        }

        [Fact]
        public void AlarmPage_ShownAgainAfterTheHistoryTab_OffersOnlyTheReportAndTheResetOfTheAlarms()
        {
            var page = IoC.Instance.Resolve<AlarmListViewModel>();
            var view = new AlarmListView { BindingContext = page };
            // shown on the history tab, left, and shown again (on the alarms tab)
            view.SendAppearing();
            page.SelectTab.Execute("1");
            view.SendDisappearing();
            page.SelectTab.Execute("0");

            view.SendAppearing();

            Assert.Equal(new[] { ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings.SendReport, page.ClearResetToolbarItemText }, view.ToolbarItems.Select(item => item.Text));
        }

        /// <summary>The popups: records the messages and sends the exports by mail.</summary>
        public class ReportScreen : Screen, IPopupService
        {
            public readonly List<string> Messages = new List<string>();

            Task<DialogResult> IPopupService.ShowMessage(DialogMessageSettings settings)
            {
                // Locked so that messages added from several threads at once cannot corrupt the
                // list.
                lock (Messages)
                    Messages.Add(settings.Message);
                return Task.FromResult(DialogResult.Ok);
            }

            /// <summary>
            /// Every export request is answered with SendEmail, no path and a default period.
            /// </summary>
            Task<(string path, ExportType exportType, (DateTime startTime, DateTime stopTime))?> IPopupService.ShowExport(ExportRequest request) =>
                Task.FromResult<(string, ExportType, (DateTime, DateTime))?>((null, ExportType.SendEmail, default));
        }
    }
}
