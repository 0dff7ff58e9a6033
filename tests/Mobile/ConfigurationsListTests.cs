using System;
using System.IO;
using System.Linq;
using System.Threading;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Tests.Nfc;
using ObvaVex.Tests.Workspace;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    [Collection("Workspace")]
    public class ConfigurationsListTests
    {
        [Fact]
        public void OpenFolder_ListsItsConfigurationsAndTheWayBack_WhichReturnsToTheRoot()
        {
            CommissioningConstants.ApplicationDataDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            IoC.Instance.Register<IPlatformService, OfflinePlatform>(true);
            IoC.Instance.Register<IDispatcherService, CallerThreadDispatcher>(true);
            IoC.Instance.Register<BaseNFCManager, TestNFCManager>(true);
            IoC.Instance.Register<WorkspaceDesignerViewModel, MobileWorkspace>(true);
            string folder = ((MobileWorkspace)IoC.Instance.Resolve<WorkspaceDesignerViewModel>()).PersonalPaths.ConfigurationsFolder;
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            new ConfigurationData("Root") { Type = ConfigurationType.Personnal }.Save(Path.Combine(folder, "Root.stconfiguration"), false);
            new ConfigurationData("Inner") { Type = ConfigurationType.Personnal }.Save(Path.Combine(folder, "sub", "Inner.stconfiguration"), false);

            var viewModel = new ConfigurationsListViewModel();
            var refreshed = new ManualResetEventSlim();
            viewModel.RefreshEnd += (sender, e) => refreshed.Set();
            viewModel.Refresh.Execute(null);
            Assert.True(refreshed.Wait(10000));
            Assert.Equal(new[] { "sub", "Root" }, viewModel.ListPersonal.Select(e => e.Name));

            viewModel.ExecuteOpenFolder(viewModel.ListPersonal[0]);
            Assert.Equal(new[] { "..", "Inner" }, viewModel.ListPersonal.Select(e => e.Name));
            Assert.False(viewModel.IsOnRootFolder);

            viewModel.ExecuteOpenFolder(viewModel.ListPersonal[0]);
            Assert.Equal(new[] { "sub", "Root" }, viewModel.ListPersonal.Select(e => e.Name));
            Assert.True(viewModel.IsOnRootFolder);
        }
    }
}
