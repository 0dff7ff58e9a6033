/*
 * Drives the configurations list page against a fresh workspace whose configurations are first
 * written to disk, covering its tabs, the factory filter entry, the row menus, folder browsing and
 * the warnings page. Each test builds a MobileWorkspace in a new temporary app folder through
 * NewWorkspace and saves ConfigurationData files into the personal or factory folders. It then
 * builds the view model, and a ConfigurationsListView bound to it where the UI is read. Refresh
 * waits for the listing to finish before anything is asserted.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Tests.Nfc;
using ObvaVex.Tests.Workspace;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>
    /// These tests swap services in the shared IoC container and set static paths, so they belong
    /// to the Workspace collection. xUnit runs the tests of one collection one at a time, and every
    /// class in this document joins it.
    /// </summary>
    [Collection("Workspace")]
    public class ConfigurationsListTests
    {
        /// <summary>A workspace with no device, in a new app folder.</summary>
        private static MobileWorkspace NewWorkspace()
        {
            // Each call points the app data folder at a new empty temporary folder, so no
            // configuration written by an earlier test is listed.
            CommissioningConstants.ApplicationDataDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            IoC.Instance.Register<IPlatformService, OfflinePlatform>(true);
            IoC.Instance.Register<IDispatcherService, CallerThreadDispatcher>(true);
            IoC.Instance.Register<BaseNFCManager, TestNFCManager>(true);
            IoC.Instance.Register<WorkspaceDesignerViewModel, MobileWorkspace>(true);
            // Resolves the registered MobileWorkspace through its base type and casts it back, so
            // the tests can reach its Paths and PersonalPaths.
            return (MobileWorkspace)IoC.Instance.Resolve<WorkspaceDesignerViewModel>();
        }

        private static void Refresh(ConfigurationsListViewModel viewModel)
        {
            // The handler is attached before Execute, so a refresh that ends before Execute
            // returns still sets the event; the test fails if no RefreshEnd arrives within ten
            // seconds.
            var refreshed = new ManualResetEventSlim();
            viewModel.RefreshEnd += (sender, e) => refreshed.Set();
            viewModel.Refresh.Execute(null);
            Assert.True(refreshed.Wait(10000));
        }

        [Fact]
        public void Tabs_ShowTheConfigurationsOfTheirKind()
        {
            MobileWorkspaceTests.StartForms();
            var workspace = NewWorkspace();
            string personal = Directory.CreateDirectory(workspace.PersonalPaths.ConfigurationsFolder).FullName;
            string factory = Directory.CreateDirectory(workspace.Paths.ConfigurationsFolder).FullName;
            // Personal and clone configurations share the personal folder and differ only by their
            // type and file extension; the factory configuration has a folder of its own.
            new ConfigurationData("Mine") { Type = ConfigurationType.Personnal }.Save(Path.Combine(personal, "Mine.stconfiguration"), true);
            new ConfigurationData("Site") { Type = ConfigurationType.Clone }.Save(Path.Combine(personal, "Site.stclone"), true);
            new ConfigurationData("Default") { Type = ConfigurationType.Factory }.Save(Path.Combine(factory, "Default.stconfiguration"), false);

            var viewModel = new ConfigurationsListViewModel();
            var page = new ConfigurationsListView { BindingContext = viewModel };
            Refresh(viewModel);
            var lists = ((Xamarin.Forms.Layout)page.Content).Descendants().OfType<Xamarin.Forms.CollectionView>();
            // lists is a lazy query, so each call to Shown checks again which CollectionViews are
            // visible after a tab command, then joins the names of their items.
            string[] Shown() => lists.Where(l => l.IsVisible).SelectMany(l => (System.Collections.Generic.IEnumerable<ConfigurationListView_ElementAdapter>)l.ItemsSource).Select(e => e.Name).ToArray();

            // The page opens on the personal tab, so only Mine shows; each tab command then leaves
            // only the list of its own kind visible.
            Assert.Equal(new[] { "Mine" }, Shown());
            viewModel.CmdClonePage.Execute(null);
            Assert.Equal(new[] { "Site" }, Shown());
            viewModel.CmdFactoryPage.Execute(null);
            Assert.Equal(new[] { "Default" }, Shown());
            viewModel.CmdConfigurationPage.Execute(null);
            Assert.Equal(new[] { "Mine" }, Shown());
        }

        [Fact]
        public void FilterEntry_ShowsOnlyOnTheFactoryTab_WhereItFilters()
        {
            MobileWorkspaceTests.StartForms();
            NewWorkspace();
            var viewModel = new ConfigurationsListViewModel();
            var page = new ConfigurationsListView { BindingContext = viewModel };
            // Single fails the test unless the page holds exactly one Entry.
            var entry = ((Xamarin.Forms.Layout)page.Content).Descendants().OfType<Xamarin.Forms.Entry>().Single();

            Assert.False(entry.IsVisible);
            viewModel.CmdFactoryPage.Execute(null);
            Assert.True(entry.IsVisible);
            viewModel.CmdClonePage.Execute(null);
            Assert.False(entry.IsVisible);
        }

        [Fact]
        public void WarningsOk_EmptiesTheWarningsAndTakesThePageOffTheNavigation()
        {
            MobileWorkspaceTests.StartForms();
            NewWorkspace();
            // The recording navigator replaces the real one, so the test can read which pages were
            // pushed and popped.
            IoC.Instance.Register<IMobileNavigator, NavigationTests.RecordingNavigator>(true);
            var navigator = (NavigationTests.RecordingNavigator)IoC.Instance.Resolve<IMobileNavigator>();
            var diagnostics = new DiagnosticsContainer();
            diagnostics.Add("Setpoint: 150 is out of range");
            var warnings = new WarningsListViewModel();
            warnings.SetConfigurationsListViewModel(new ConfigurationsListViewModel { ImportDiagnosticContainer = diagnostics });

            // Appear must push exactly one page, a WarningsListView; its first Button is taken as
            // the OK button.
            warnings.Appear();
            var page = Assert.IsType<WarningsListView>(Assert.Single(navigator.Pushed).View);
            var ok = ((Xamarin.Forms.Layout)page.Content).Descendants().OfType<Xamarin.Forms.Button>().First();
            ok.Command.Execute(null);

            Assert.Null(warnings.Warnings);
            // Exactly one pop is expected, recorded with false as its argument.
            Assert.Equal(new[] { false }, navigator.Popped);
        }

        [Fact]
        public void RowMenu_ShowsOnlyOnTheRowsThatHaveMenuActions()
        {
            MobileWorkspaceTests.StartForms();
            string folder = NewWorkspace().PersonalPaths.ConfigurationsFolder;
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            new ConfigurationData("Root") { Type = ConfigurationType.Personnal }.Save(Path.Combine(folder, "Root.stconfiguration"), false);
            new ConfigurationData("Inner") { Type = ConfigurationType.Personnal }.Save(Path.Combine(folder, "sub", "Inner.stconfiguration"), false);
            var viewModel = new ConfigurationsListViewModel();
            var page = new ConfigurationsListView { BindingContext = viewModel };
            Refresh(viewModel);

            // Every row shares one item template, so MenuShown builds a fresh view from it for
            // each row. It binds the row to that view and reads whether the row's only Button is
            // visible.
            var template = ((Xamarin.Forms.CollectionView)((Xamarin.Forms.Layout)page.Content).Descendants().First(v => v is Xamarin.Forms.CollectionView)).ItemTemplate;
            bool MenuShown(ConfigurationListView_ElementAdapter row)
            {
                var view = (Xamarin.Forms.Layout)template.CreateContent();
                view.BindingContext = row;
                return view.Descendants().OfType<Xamarin.Forms.Button>().Single().IsVisible;
            }
            // Folders are listed before configurations and get no menu; Inner sits under sub, so
            // it is not listed at the root.
            Assert.Equal(new[] { ("sub", false), ("Root", true) }, viewModel.ListPersonal.Select(e => (e.Name, MenuShown(e))));
        }

        [Fact]
        public void OpenFolder_ListsItsConfigurationsAndTheWayBack_WhichReturnsToTheRoot()
        {
            // Forms is not started here, because this test reads only the view model's lists and
            // never builds a page.
            string folder = NewWorkspace().PersonalPaths.ConfigurationsFolder;
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            new ConfigurationData("Root") { Type = ConfigurationType.Personnal }.Save(Path.Combine(folder, "Root.stconfiguration"), false);
            new ConfigurationData("Inner") { Type = ConfigurationType.Personnal }.Save(Path.Combine(folder, "sub", "Inner.stconfiguration"), false);

            var viewModel = new ConfigurationsListViewModel();
            Refresh(viewModel);
            Assert.Equal(new[] { "sub", "Root" }, viewModel.ListPersonal.Select(e => e.Name));

            // Opening the sub folder lists a .. row first, then the folder's own configuration.
            viewModel.ExecuteOpenFolder(viewModel.ListPersonal[0]);
            Assert.Equal(new[] { "..", "Inner" }, viewModel.ListPersonal.Select(e => e.Name));
            Assert.False(viewModel.IsOnRootFolder);

            // The .. row at index 0 opens the parent folder and brings back the root listing.
            viewModel.ExecuteOpenFolder(viewModel.ListPersonal[0]);
            Assert.Equal(new[] { "sub", "Root" }, viewModel.ListPersonal.Select(e => e.Name));
            Assert.True(viewModel.IsOnRootFolder);
        }
    }
}
