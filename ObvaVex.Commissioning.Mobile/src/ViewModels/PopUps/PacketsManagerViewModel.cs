/*
 * Builds the list of locally stored content packages shown in a popup and offers update, download
 * and delete actions for each. InitList walks every locally managed path, loads its manifest,
 * wraps it in a ManifestPackageAdapter holding one PackageAdapter, checks for updates when the
 * device is online, and replaces PackageList in one assignment at the end. InitListAsync runs that
 * rebuild on a background task behind a loading overlay, while the Refresh command runs it with
 * IsRefreshing set instead. Each adapter receives GetMenuActions, which offers actions only for
 * packages not in use by the open workspace; Delete and Update rebuild the list when they finish.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Presenters;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components;

namespace ObvaVex.Commissioning.Mobile.ViewModels.PopUps
{
    public class PacketsManagerViewModel : BaseMobileNavigableViewModel
    {
        #region Fields
        private DelegateCommand refreshCommand;
        private IRegistryService registryService;
        private ObservableCollection<ManifestPackageAdapter> packageList;
        private bool isRefreshing;
        #endregion

        #region Properties

        #region Ids
        #region Input
        public ICommand Refresh => refreshCommand ?? (refreshCommand = new DelegateCommand(ExecuteRefresh));
        #endregion
        #endregion

        #region Services
        protected IRegistryService RegistryService => registryService ?? (registryService = IoC.Instance.Resolve<IRegistryService>());
        #endregion

        public ObservableCollection<ManifestPackageAdapter> PackageList
        {
            // Created empty on first read, so bindings see a collection before the first load;
            // InitList replaces the whole instance rather than editing it.
            get => packageList ?? (packageList = new ObservableCollection<ManifestPackageAdapter>());
            private set => SetProperty(ref packageList, value);
        }
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }
        #endregion

        #region Construction
        public PacketsManagerViewModel()
        {
            PageTitle = ApplicaStrings.PacketsManager;
        }
        /// <summary>
        /// Fire and forget: the task is not returned, so callers carry on before the list is
        /// rebuilt.
        /// </summary>
        public void InitListAsync() => Task.Run(async () => {
            var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Updating);
            await LoadingService.ExecuteOperationAsync(
              operation,
                async () => await InitList());
        });
        private async Task InitList()
        {
            var list = new List<ManifestPackageAdapter>();
            try
            {
                #region List
                // Connectivity is checked once, with an argument of 5000, and the result is reused
                // for every package below; when offline no update check runs and UpdateAvailable
                // keeps its default.
                var isConnected = PlatformService.IsConnected(5000);
                foreach (var paths in WorkspacePackageProvider.GetAllLocalManagedPaths())
                {
                    // A package counts as connected only when workspace data is loaded and its
                    // manifest path equals the workspace's; with no workspace paths it is compared
                    // with an empty string and does not match.
                    var package = new PackageAdapter
                    {
                        OemID = paths.OemId,
                        ProjectGuid = paths.ProductId,
                        Version = paths.ProjectVersion,
                        MachineCode = paths.MachineCode,
                        PathProvider = paths,
                        IsConnected = MobileWorkspace.DataLoaded && paths.ManifestFilePath.Equals(MobileWorkspace.Paths?.ManifestFilePath ?? string.Empty)
                    };
                    // Falls back to the package info file when the manifest file yields nothing;
                    // if both yield null the adapter's identifying fields stay null.
                    var manifest = ProductManifest.Load(paths.ManifestFilePath) ?? ProductManifest.Load(paths.PackageInfoFilePath);
                    var manifestElement = new ManifestPackageAdapter()
                    {
                        OemID = manifest?.OemID,
                        ProjectGuid = manifest?.ProjectID,
                        Version = manifest?.ProjectVersion,
                        MachineCode = manifest?.MachineCode,
                        GetMenuActions = GetMenuActions
                    };
                    manifestElement.PackageAdapterList.Add(package);
                    // PackageAdapterList holds just the one package added above, so this copies
                    // that package's connection flag.
                    manifestElement.IsConnected = manifestElement.PackageAdapterList.Any(packageElement => packageElement.IsConnected);
                    #region Check for updates
                    foreach (var elem in manifestElement.PackageAdapterList)
                    {
                        if (!isConnected) continue;
                        int value = 0;
                        var update = WorkspacePackageProvider.UpdateAvailable(
                            elem.PathProvider,
                            out value,
                            MobileWorkspace.GetEnvironment(),
                            MobileWorkspace.GetTenant(),
                            await MobileWorkspace.GetToken());
                        if (update)
                        {
                            elem.UpdateAvailable = true;
                            // Stores the value returned by the update check under a key built from
                            // the product's OEM id, product id and project version.
                            RegistryService.TrySetValue(RegistryKeys.GetProductKey("ContentUpdateCheck", elem.PathProvider.OemId, elem.PathProvider.ProductId, elem.PathProvider.ProjectVersion), value);
                        }
                        
                    }
                    #endregion
                    list.Add(manifestElement);
                }
                #endregion
            }
            catch (Exception ex)
            {
                var st = ex.StackTrace;
                // Any failure stops the loop and is shown as a warning without waiting for it; the
                // packages built before the failure are still published below.
                DialogService.ShowMessageAsync(new DialogMessageSettings(ex.Message, DialogMessageType.Warning));
            }
            // Assigning a new collection instead of adding items one by one replaces the whole
            // bound list at once.
            PackageList = new ObservableCollection<ManifestPackageAdapter>(list);
        }
        private void ExecuteRefresh()
        {
            TaskUtils.DoAction(async () =>
            {
                IsRefreshing = true;
                await InitList();
                IsRefreshing = false;
            }, "ExecuteRefresh");
        }

        private Dictionary<string, Action<ManifestPackageAdapter>> GetMenuActions(ManifestPackageAdapter packageAdapter)
        {
            var actions = new Dictionary<string, Action<ManifestPackageAdapter>>();
            // The package in use by the open workspace gets an empty dictionary, so it can be
            // neither updated nor deleted from this list.
            if (packageAdapter.IsConnected)
            {
                #region connected
                return actions;
                #endregion
            }
            if (packageAdapter.IsUpdateAvailable)
            {
                // The label is Update when the package already has a revision, otherwise Download;
                // both run the same Update method.
                actions.Add(packageAdapter.Revision != null ? ApplicaStrings.Update : ComponentsStrings.Download, Update);
            }
            actions.Add(ApplicaStrings.Delete, Delete);
            return actions;
        }

        private void Delete(ManifestPackageAdapter packageAdapter) => TaskUtils.DoAction(() =>
        {
            if (DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.DeleteConfirmation, DialogMessageType.Question, DialogButton.YesNo)) != DialogResult.Yes) return;
            packageAdapter.PackageAdapterList.ForEach(provider =>
            {
                // Removes the version folder and then any file in the product folder whose full
                // path without its extension equals that folder, for example a file named like the
                // version folder plus an extension.
                if (Directory.Exists(provider.PathProvider.VersionFolder))
                {
                    Directory.Delete(provider.PathProvider.VersionFolder,true);
                }
                Directory.GetFiles(provider.PathProvider.ProductPath)
                    .Where((file) => Path.ChangeExtension(file, null) == provider.PathProvider.VersionFolder)
                    .ForEach((file) =>
                    {
                        File.Delete(file);
                    });
                // This return ends the lambda only for the current provider; the removal is posted
                // to the UI thread because the collection is bound to the view.
                if (!PackageList.Contains(packageAdapter)) return;
                DispatcherService.ExecuteOnUiThreadAsync(() => PackageList.Remove(packageAdapter));
            }
            );
            // Rebuilds the list from disk afterwards, so the shown list matches what remains even
            // when the removal above was skipped.
            InitListAsync();
        }, "Delete");

        private void Update(ManifestPackageAdapter packageAdapter)
        {
            // The overlay text is Update if any provider has a manifest file path, otherwise
            // Download.
            var operation = new LoadingOperation(ApplicaStrings.PleaseWait, packageAdapter.PackageAdapterList.Any((package) => package.PathProvider.ManifestFilePath != null) ? ApplicaStrings.Update : ComponentsStrings.Download);
            LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                foreach (var provider in packageAdapter.PackageAdapterList)
                {
                    WorkspacePackageProvider.EnsureWorkspacePackage(
                        provider.PathProvider,
                        operation,
                        true,
                        MobileWorkspace.GetDeviceIdiom(),
                        MobileWorkspace.GetCategoryTargetToDownload(),
                        MobileWorkspace.GetCategoriesToDownload(),
                        MobileWorkspace.GetLanguagesToDownload(),
                        MobileWorkspace.GetEnvironment(),
                        MobileWorkspace.GetTenant(),
                        await MobileWorkspace.GetToken()
                        );
                }

                // Reloads the list after every provider of the package has been processed.
                InitListAsync();
            });
        }
        #endregion
    }
}
