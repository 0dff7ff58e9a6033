using File2CFHelper;
using GalaSoft.MvvmLight.Command;
using ICSharpCode.SharpZipLib.Zip;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.ViewModels.PopUps;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels {
    using Utils = ObvaVex.Utils;
    /// <summary>
    /// This view model lists the stored configurations. It allows the user to browse, import,
    /// apply, compare, edit, share and delete them.
    /// </summary>
    /// <seealso cref="ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses.BaseMobileNavigableViewModel" />
    public class ConfigurationsListViewModel: Commissioning.Mobile.ViewModels.BaseClasses.BaseMobileNavigableViewModel {

        private const string CONFIGURATIONS_FOLDER_NAME = "configurations";

        private ICommand cmdConfigurationPage;       
        private ICommand cmdClonePage;        
        private ICommand cmdFactoryPage;
        private RelayCommand warningCommand;
        private DelegateCommand refreshCommand;
        private DelegateCommand browseCommand;

        #region Warning Events

        /// <summary>
        /// Handler for the change in the information of the <see cref="ConfigurationListView_ElementAdapter"/>
        /// </summary>
        public event EventHandler WarningCommandCanExecuteChanged;

        /// <summary>
        /// Notifies the command can execute event that some information has been changed.
        /// </summary>
        /// <param name="importConfigurationDiagnosticContainer">The new <see cref="DiagnosticsContainer"/> information</param>
        /// <param name="importedConfigurationWithDiagnostic">The new <see cref="ConfigurationListView_ElementAdapter"/></param>
        private void NotifyWarningCommandCanExecuteChanged(DiagnosticsContainer importConfigurationDiagnosticContainer, ConfigurationListView_ElementAdapter importedConfigurationWithDiagnostic) {
            ImportDiagnosticContainer = importConfigurationDiagnosticContainer;
            ConfigurationAdapterWithDiagnostic = importedConfigurationWithDiagnostic;
            this.DispatcherService.ExecuteOnUiThread(() => {
                (this.Warning as RelayCommand).RaiseCanExecuteChanged();
                WarningCommandCanExecuteChanged?.Invoke(this, EventArgs.Empty);
            });
        }
        #endregion

        #region Events

        /// <summary>
        /// Event raised when the refresh operation ends
        /// </summary>
        public event EventHandler RefreshEnd;

        /// <summary>
        /// Notifies the refresh operation ends
        /// </summary>
        private void NotifyRefreshEnd() {
            this.DispatcherService.ExecuteOnUiThread(() => {
                RefreshEnd?.Invoke(this, EventArgs.Empty);
            });
        }
        #endregion

        #region Commands

        /// <summary>
        /// Gets the command that opens the Configurations page.
        /// </summary>
        public ICommand CmdConfigurationPage => cmdConfigurationPage ?? (cmdConfigurationPage = new DelegateCommand(ShowConfigurationPage));

        /// <summary>
        /// Gets the command that opens the Clone page.
        /// </summary>
        public ICommand CmdClonePage => cmdClonePage ?? (cmdClonePage = new DelegateCommand(ShowClonePage));

        /// <summary>
        /// Gets the command that opens the Factory page.
        /// </summary>
        public ICommand CmdFactoryPage => cmdFactoryPage ?? (cmdFactoryPage = new DelegateCommand(ShowFactoryPage));

        /// <summary>
        /// Gets the command that opens the <see cref="WarningsListViewModel"/> page.
        /// </summary>
        public ICommand Warning => warningCommand ?? (warningCommand = new RelayCommand(ExecuteWarning, CanWarning));

        /// <summary>
        /// Gets the command that reloads the configurations list.
        /// </summary>
        public ICommand Refresh => refreshCommand ?? (refreshCommand = new DelegateCommand(ExecuteRefresh));

        /// <summary>
        /// Gets the command that allows browse and import a configuration file.
        /// </summary>
        public ICommand Browse => browseCommand ?? (browseCommand = new DelegateCommand(ExecuteBrowse));
        #endregion        

        #region Page selection support

        /// <summary>
        /// Returns true if the <see cref="SelectedType"/> is <see cref="ConfigurationType.Factory"/>.
        /// False in any other case.
        /// </summary>
        public bool IsFactorySelected {
            get => SelectedType == ConfigurationType.Factory;
        }        

        /// <summary>
        /// Returns true if the <see cref="SelectedType"/> is <see cref="ConfigurationType.Personnal"/>.
        /// False in any other case.
        /// </summary>
        public bool IsPersonalSelected {
            get => SelectedType == ConfigurationType.Personnal;
        }

        /// <summary>
        /// Returns true if the <see cref="SelectedType"/> is <see cref="ConfigurationType.Clone"/>.
        /// False in any other case.
        /// </summary>
        public bool IsCloneSelected {
            get => SelectedType == ConfigurationType.Clone;
        }
        #endregion

        #region Filter Text & Breadcrumb properties
        /// <summary>
        /// The private field for text used to filter configurations
        /// </summary>
        private string filterText;

        /// <summary>
        /// The private field for breadcrumbText
        /// </summary>
        private string breadcrumbText;

        /// <summary>
        /// Gets a value indicating whether this instance is breadcrumb text visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is breadcrumb text visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsBreadcrumbTextVisible {
            get => SelectedType == ConfigurationType.Factory && string.IsNullOrWhiteSpace(FilterText) && !IsOnRootFolder;
        }

        private bool isOnRootFolder;

        /// <summary>
        /// Gets the OnRootFolder
        /// </summary>
        public bool IsOnRootFolder {
            get => isOnRootFolder;
            private set {
                if (SetProperty(ref isOnRootFolder, value))
                    OnPropertyChanged(nameof(IsBreadcrumbTextVisible));
            }
        }

        /// <summary>
        /// Gets or sets the text used to filter configurations
        /// </summary>
        public string FilterText {
            get { return filterText; }
            set {
                SetProperty(ref filterText, value);
                ExecuteChangeList(SelectedType);
            }
        }

        /// <summary>
        /// Gets or sets the breadcrumb text.
        /// </summary>
        public string BreadcrumbText {
            get { return breadcrumbText; }
            set { SetProperty(ref breadcrumbText, value); }
        }

        private ConfigurationType selectedType = ConfigurationType.Personnal;

        /// <summary>
        /// Gets or sets the selected type
        /// </summary>
        public ConfigurationType SelectedType {
            get { return selectedType; }
            private set {
                if (SetProperty(ref selectedType, value)) {
                    OnPropertyChanged(nameof(IsFactorySelected));
                    OnPropertyChanged(nameof(IsPersonalSelected));
                    OnPropertyChanged(nameof(IsCloneSelected));
                    OnPropertyChanged(nameof(IsBreadcrumbTextVisible));
                }
            }
        }

        /// <summary>
        /// The private Communication status object
        /// </summary>
        private CommunicationStatusService communicationStatus;

        /// <summary>
        /// Gets the CommunicationStatus object used to show a message when a configuration is applied in popup.        
        /// </summary>
        protected CommunicationStatusService CommunicationStatus {
            get => communicationStatus ?? (communicationStatus = ObvaVex.IoC.Instance.Resolve<CommunicationStatusService>());
        }
        #endregion

        /// <summary>
        /// Gets or sets the diagnostic container of the configuration imported.
        /// </summary>
        public DiagnosticsContainer ImportDiagnosticContainer { get; set; }
        /// <summary>
        /// Gets or sets the imported configuration adaped view model 
        /// </summary>
        public ConfigurationListView_ElementAdapter ConfigurationAdapterWithDiagnostic { get; private set; }

        /// <summary>
        /// Gets or sets the configurations.
        /// </summary>
        public List<ConfigurationListView_ElementAdapter> ElementsList {
            get => elementsList ?? (elementsList = new List<ConfigurationListView_ElementAdapter>());
            private set {
                if (SetProperty(ref elementsList, value))
                    ExecuteChangeList();
            }
        }
        private List<ConfigurationListView_ElementAdapter> elementsList;

        /// <summary>
        /// Gets or sets the list personal.
        /// </summary>
        /// <value>
        /// The list personal.
        /// </value>
        public List<ConfigurationListView_ElementAdapter> ListPersonal {
            get => listPersonal ?? (listPersonal = new List<ConfigurationListView_ElementAdapter>());
            set => SetProperty(ref listPersonal, value);
        }

        private List<ConfigurationListView_ElementAdapter> listPersonal;

        /// <summary>
        /// Gets or sets the list factory.
        /// </summary>
        /// <value>
        /// The list factory.
        /// </value>
        public List<ConfigurationListView_ElementAdapter> ListFactory {
            get => listFactory ?? (listFactory = new List<ConfigurationListView_ElementAdapter>());
            set => SetProperty(ref listFactory, value);
        }

        private List<ConfigurationListView_ElementAdapter> listFactory;

        /// <summary>
        /// Gets or sets the list clone.
        /// </summary>
        /// <value>
        /// The list clone.
        /// </value>
        public List<ConfigurationListView_ElementAdapter> ListClone {
            get => listClone ?? (listClone = new List<ConfigurationListView_ElementAdapter>());
            set => SetProperty(ref listClone, value);
        }

        private List<ConfigurationListView_ElementAdapter> listClone;

        /// <summary>
        /// Dictionary that contains the index of relevant paths for the folder structure of the configurations
        /// </summary>
        public Dictionary<ConfigurationType, List<string>> PathIndex {
            get => pathIndex ?? (pathIndex = new Dictionary<ConfigurationType, List<string>>());
            set => SetProperty(ref pathIndex, value);
        }
        private Dictionary<ConfigurationType, List<string>> pathIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationsListViewModel"/> class.
        /// </summary>
        public ConfigurationsListViewModel() : base() {

            this.PageTitle = ApplicaStrings.Configurations;

            PathIndex = new Dictionary<ConfigurationType, List<string>>();

            PathIndex.Add(ConfigurationType.Personnal, new List<string> { MobileWorkspace.PersonalPaths.ConfigurationsFolder });
            PathIndex.Add(ConfigurationType.Clone, new List<string> { MobileWorkspace.PersonalPaths.ConfigurationsFolder });
            PathIndex.Add(ConfigurationType.Factory, new List<string> { MobileWorkspace.Paths.ConfigurationsFolder });

            NotifyWarningCommandCanExecuteChanged(null, null);
        }

        /// <summary>
        /// Copies the stream to the specified destination file.
        /// </summary>
        /// <param name="dest">The destination file.</param>
        /// <param name="inputStream">The input stream.</param>
        /// <returns><c>true</c> if is succeded; otherwise, <c>false</c>.</returns>
        private bool CopyFileStream(string dest, Stream inputStream) {
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                using (var outputStream = File.Create(dest)) {
                    byte[] buffer = new byte[1024];
                    int bytesRead;
                    while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                        outputStream.Write(buffer, 0, bytesRead);
                    outputStream.Flush();
                    outputStream.Close();
                    return true;
                }
            } catch {
            }
            return false;
        }

        /// <summary>
        /// Initializes the configuration list.
        /// </summary>
        private void InitConfigurationList() {
            var elementSupp = new List<ConfigurationListView_ElementAdapter> {
                new ConfigurationListView_ElementAdapter(MobileWorkspace.PersonalPaths.ConfigurationsFolder,null,ConfigurationType.Personnal) { IsRootFolder = true },
                new ConfigurationListView_ElementAdapter(MobileWorkspace.PersonalPaths.ConfigurationsFolder,null,ConfigurationType.Clone) { IsRootFolder = true },
                new ConfigurationListView_ElementAdapter(MobileWorkspace.Paths.ConfigurationsFolder,null,ConfigurationType.Factory) { IsRootFolder = true }
            };

            try {
                MobileWorkspace.GetAllConfigurations()
                    .Where(confPath => confPath.Contains(CONFIGURATIONS_FOLDER_NAME + "/"))
                        .ForEach(confPath => {
                            var conf = MobileWorkspace.LoadConfiguration(confPath);
                            if (conf != default) {
                                var subbed = confPath.Split(new[] { CONFIGURATIONS_FOLDER_NAME + "/" }, StringSplitOptions.None);
                                string parentPath = subbed[0] + CONFIGURATIONS_FOLDER_NAME;
                                var pieces = subbed[1].Split('/');
                                for (int i = 0; i < pieces.Length; i++) {
                                    string curPath = Path.Combine(parentPath, pieces[i]);
                                    if (i == pieces.Length - 1) {
                                        elementSupp.Add(new ConfigurationListView_ElementAdapter(curPath, conf, conf.Type) {
                                            GetMenuActions = GetMenuActions
                                        });
                                    } else {
                                        if (!elementSupp.Any(f => f.Path == curPath)) {
                                            if (i == 0 && SelectedType == ConfigurationType.Personnal) {
                                                // Ensure that the root configurations folder of the selected page ends in the list
                                                if (!elementSupp.Any(e => e.IsRootFolder && e.Path == parentPath)) {
                                                    elementSupp.Add(new ConfigurationListView_ElementAdapter(parentPath, null, SelectedType) { IsRootFolder = true });
                                                    PathIndex[SelectedType].Add(parentPath);
                                                }
                                            }
                                            elementSupp.AddRange(new List<ConfigurationListView_ElementAdapter> {
                                                new ConfigurationListView_ElementAdapter ( curPath, null, conf.Type),
                                                new ConfigurationListView_ElementAdapter ( curPath +"/..", null, conf.Type) { IsBackFolder = true}
                                            });
                                        }
                                        parentPath = curPath;
                                    }
                                }
                            }
                        });
            } catch { }

            this.ElementsList = elementSupp;
        }

        /// <summary>
        /// Refresh the lists when some parameter changes
        /// </summary>
        private void ExecuteChangeList(ConfigurationType? type = null) {
            if (!type.HasValue) {
                ExecuteChangeList(ConfigurationType.Personnal);
                ExecuteChangeList(ConfigurationType.Factory);
                ExecuteChangeList(ConfigurationType.Clone);
                return;
            }

            if (PathIndex.Count > 0) {
                UpdateBreadcrumb();
                var list = ElementsList
                    .Where(element => !element.IsRootFolder)
                    .Where(element => {
                        if (type.HasValue && type.Value == ConfigurationType.Personnal) {
                            return element.Type == ConfigurationType.Personnal || element.Type == ConfigurationType.Factory;
                        } else {
                            return element.Type == type;
                        }

                    })
                    .Where(element => {
                        if (IsFactorySelected && !string.IsNullOrWhiteSpace(FilterText))
                            return element.Name.ToLower().Contains(FilterText.ToLower())
                                && element.ParentPath.StartsWith(MobileWorkspace.Paths.ConfigurationsFolder);
                        return PathIndex[type.Value].Contains(element.ParentPath);
                    })
                    .OrderByDescending(e => e.IsFolder)
                    .ThenBy(e => e.Name)
                    .ToList();

                switch (type) {
                    case ConfigurationType.Personnal:
                        ListPersonal = list;
                        break;
                    case ConfigurationType.Factory:
                        ListFactory = list;
                        break;
                    case ConfigurationType.Clone:
                        ListClone = list;
                        break;
                }
            }
        }

        /// <summary>
        /// Update the breadcrumb with the /Factory part of the current path
        /// </summary>
        private void UpdateBreadcrumb() {
            string[] subbed = PathIndex[ConfigurationType.Factory].First().Split(new[] { CONFIGURATIONS_FOLDER_NAME + "/" }, StringSplitOptions.None);

            BreadcrumbText = subbed.Length > 1 ?
                string.Join(" > ", subbed[1].Split('/'))
                : string.Empty;

            OnPropertyChanged(nameof(IsBreadcrumbTextVisible));
        }

        /// <summary>
        /// Shows the configuration page.
        /// </summary>
        private void ShowConfigurationPage() {
            SelectedType = ConfigurationType.Personnal;
        }

        /// <summary>
        /// Shows the clone page.
        /// </summary>
        private void ShowClonePage() {
            SelectedType = ConfigurationType.Clone;
        }


        /// <summary>
        /// Shows the factory page.
        /// </summary>
        private void ShowFactoryPage() {
            SelectedType = ConfigurationType.Factory;
        }

        /// <summary>
        /// Executes the warning.
        /// </summary>
        private void ExecuteWarning() {
            var warningsList = ObvaVex.IoC.Instance.Resolve<WarningsListViewModel>();
            warningsList.SetConfigurationsListViewModel(this);
            warningsList.Appear();
        }

        /// <summary>
        /// Executes the refresh.
        /// </summary>
        private void ExecuteRefresh() {
            Utils.TaskUtils.DoAction(() => {
                InitConfigurationList();
                NotifyRefreshEnd();
            });
        }

        /// <summary>
        /// Executes the browse.
        /// </summary>
        private void ExecuteBrowse() {
            Utils.TaskUtils.DoAction(() => {
                string drop = null;
                var s = (DialogService as ObvaVex.Mobile.Contracts.IMobileDialogService)?.BrowseFile(ApplicaStrings.ImportConfiguration, null, "*.stconfiguration", out drop);
                if (drop == null)
                    return;

                if (s != null) {
                    var path = Utils.PathUtils.Combine(MobileWorkspace.PersonalPaths.ConfigurationsFolder, drop);
                    bool copied;
                    using (s)
                        copied = CopyFileStream(path, s);
                    if (copied)
                        DialogService.ShowMessageAsync(new Components.Services.DialogMessageSettings(string.Format(ApplicaStrings.ConfClone0_ImportSucceded, IsCloneSelected ? ApplicaStrings.Clone : ApplicaStrings.Configurations), null, Components.Services.DialogMessageType.Warning, Components.Services.DialogButton.Ok), 2000);
                    else
                        DialogService.ShowMessageAsync(new Components.Services.DialogMessageSettings(ApplicaStrings.ImportFailed, null, Components.Services.DialogMessageType.Warning, Components.Services.DialogButton.Ok), 2000);

                    InitConfigurationList();
                } else {
                    DialogService.ShowMessageAsync(new Components.Services.DialogMessageSettings(ApplicaStrings.ImportFailed, null, Components.Services.DialogMessageType.Information, Components.Services.DialogButton.Ok), 2000);
                }
            });

        }

        /// <summary>
        /// Gets the menu actions.
        /// </summary>
        /// <param name="configurationAdapter">The configuration element the menu is built for.</param>
        /// <returns>The menu entries with their actions.</returns>
        private Dictionary<string, Action<ConfigurationListView_ElementAdapter>> GetMenuActions(ConfigurationListView_ElementAdapter configurationAdapter) {
            var actions = new Dictionary<string, Action<ConfigurationListView_ElementAdapter>> {
                { ApplicaStrings.Apply, ExecuteApply },
                { ApplicaStrings.CompareAction, ExecuteCompare },
            };

            if (configurationAdapter.Configuration.Type != ConfigurationType.Clone) {
                actions.Add(ApplicaStrings.Edit, ExecuteEdit);
            }

            if (configurationAdapter.Path.StartsWith(MobileWorkspace.PersonalPaths.ProductPath)) {
                actions.Add(ApplicaStrings.ShareConfiguration, ExecuteSaveConfiguration);
                actions.Add(ApplicaStrings.LogExportFeatureSendEmail, ExecuteShareConfiguration);
            }

            if (configurationAdapter.Path.StartsWith(MobileWorkspace.PersonalPaths.ProductPath)) {
                actions.Add(ApplicaStrings.Delete, ExecuteDelete);
            }
            return actions;
        }

        /// <summary>
        /// Method that allow change the state of the application to edit mode
        /// </summary>
        /// <param name="element">The configuration element to edit.</param>
        private void ExecuteEdit(ConfigurationListView_ElementAdapter element) {
            Utils.TaskUtils.DoAction(() => {
                if (!MobileWorkspace.FirstMonitoringCompleted) {
                    DialogService.ShowMessage(new Components.Services.DialogMessageSettings(ApplicaStrings.InitializingParameters, Components.Services.DialogMessageType.Warning, Components.Services.DialogButton.Ok));
                    return;
                }

                int count = MobileWorkspace.ActiveProfile.Parameters
                    .Where(parameter => parameter.IsModified && parameter.Watch != null)
                    .ToList()
                    .Count;
                if (count > 0) {
                    DialogService.ShowMessage(new Components.Services.DialogMessageSettings(ApplicaStrings.UnableToCompleteOperation + Environment.NewLine + ApplicaStrings.PleaseApplyOrRevertChanges, null, Components.Services.DialogMessageType.Warning, Components.Services.DialogButton.Ok));
                    return;
                }

                if (DialogService.ShowMessage(new Components.Services.DialogMessageSettings(ApplicaStrings.OpenConfigurationRequest, null, Components.Services.DialogMessageType.Question, Components.Services.DialogButton.YesNo)) == Components.Services.DialogResult.Yes) {
                    var operation = new Components.Services.LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.OpenConfigurations, 0, -1) { Cancelable = false, Indeterminate = true };
                    LoadingService.ExecuteOperationAsync(operation, () => {
                        var parameterListVM = new VariableListViewModel(); // a page of its own: the parameter list (one instance in IoC) stays on the device values
                        parameterListVM.CurrentConfiguration = element.Configuration; // First we load the configuration
                        parameterListVM.ShowInChildPage = true;
                        parameterListVM.PageTitle = ApplicaStrings.Edit;
                        parameterListVM.Appear();
                    });
                }
            });


        }

        private void ExecuteSaveConfiguration(ConfigurationListView_ElementAdapter element) {
            Utils.TaskUtils.DoAction(async () => {
                await (ObvaVex.IoC.Instance.Resolve<Components.Services.IDialogService>() as Commissioning.Mobile.Services.MobileDialogService)
                    .SaveFile(new[] { element.Path });
            });
        }

        /// <summary>
        /// Shares the configuration file by mail.
        /// </summary>
        /// <param name="element">The configuration element to share.</param>
        private void ExecuteShareConfiguration(ConfigurationListView_ElementAdapter element) {
            Utils.TaskUtils.DoAction(() => {
                string subject = ($"{MobileWorkspace.BleDeviceName} [{MobileWorkspace.TargetOemInfo.OV_MachineCode} v{MobileWorkspace.Workspace.Info?.Version}]");

                SendAttachmentsViaMail(subject, new[] { element.Path });


            });
        }

        private void SendAttachmentsViaMail(string subject, IEnumerable<string> attachments, string[] to = null, string[] cc = null, string[] bcc = null) {
            if (attachments != null && attachments.Count() > 0) {
                ObvaVex.IoC.Instance.Resolve<IMailSender>().ShowDraft(
                    subject: subject ?? string.Empty,
                    body: string.Empty,
                    html: false,
                    to: to ?? new string[0],
                    cc: cc ?? new string[0],
                    bcc: bcc ?? new string[0],
                    attachments: attachments);
            }
        }

        private void ExecuteDelete(ConfigurationListView_ElementAdapter element) {
            Utils.TaskUtils.DoAction(() => {
                if (DialogService.ShowMessage(new Components.Services.DialogMessageSettings(ApplicaStrings.DeleteConfigurationRequest, null, Components.Services.DialogMessageType.Question, Components.Services.DialogButton.YesNo)) != Components.Services.DialogResult.Yes)
                    return;

                if (MobileWorkspace.DeleteLocalConfiguration(element.Path)) {
                    if (ElementsList.Remove(element))
                        ExecuteChangeList(SelectedType);
                }
            });
        }

        /// <summary>
        /// Inits the configuration list asynchronously.
        /// </summary>
        public void InitConfigurationListAsync() {
            var operation = new Components.Services.LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Updating, 0, -1);
            LoadingService.ExecuteOperationAsync(operation, () => {
                InitConfigurationList();
            });
        }

        /// <summary>
        /// Apply the current configuration.
        /// </summary>
        /// <param name="element">The configuration element to apply.</param>
        public void ExecuteApply(ConfigurationListView_ElementAdapter element) {
            Utils.TaskUtils.DoAction(() => {
                if (!MobileWorkspace.FirstMonitoringCompleted) {
                    DialogService.ShowMessage(new Components.Services.DialogMessageSettings(ApplicaStrings.InitializingParameters, Components.Services.DialogMessageType.Warning, Components.Services.DialogButton.Ok));
                    return;
                }

                int count = MobileWorkspace.ActiveProfile.Parameters
                    .Where(parameter => parameter.IsModified && parameter.Watch != null)
                    .ToList()
                    .Count;
                if (count > 0) {
                    DialogService
                        .ShowMessage(new Components.Services.DialogMessageSettings(ApplicaStrings.UnableToCompleteOperation + Environment.NewLine + ApplicaStrings.PleaseApplyOrRevertChanges, null, Components.Services.DialogMessageType.Warning, Components.Services.DialogButton.Ok));
                    return;
                }

                if (DialogService.ShowMessage(new Components.Services.DialogMessageSettings(string.Format(ApplicaStrings.ApplyConfigurationRequest, IsCloneSelected ? ApplicaStrings.Clone.ToLower() : CommissioningStrings.Configuration.ToLower()), null, Components.Services.DialogMessageType.Question, Components.Services.DialogButton.YesNo)) == Components.Services.DialogResult.Yes) {
                    var operation = new Components.Services.LoadingOperation(ApplicaStrings.PleaseWait, string.Format(ApplicaStrings.ApplyingConfiguration, IsCloneSelected ? ApplicaStrings.Clone.ToLower() : CommissioningStrings.Configuration.ToLower()), 0, -1) { Cancelable = false, Indeterminate = true };
                    LoadingService.ExecuteOperationAsync(operation, async () => {
                        var (all, warnings) = await MobileWorkspace.ApplyConfiguration(element.Configuration, operation);
                        NotifyWarningCommandCanExecuteChanged(warnings, element);
                        if (all) {
                            CommunicationStatus.UpdateStatus(string.Format(Resources.ApplicaStrings.NfcStatusLoadConfiguration, element.Configuration.Name));
                            if (!MobileWorkspace.IsConnectionAlive) {
                                var nfcVM = ObvaVex.IoC.Instance.Resolve<NfcPopupViewModel>();
                                nfcVM.CancelAction = () => {
                                    // resets the editions into the values read
                                    foreach (var param in MobileWorkspace.ActiveProfile.Parameters.Select(param => param.Parameter).Where(param => param != null)) {
                                        if (param.IsModified) {
                                            param.ValueUnion = param.SavedValue;
                                            param.IsModified = false;
                                        }
                                    }
                                };
                                nfcVM.Title = ApplicaStrings.ApproachNFCToWrite;
                                nfcVM.NfcRequest = NfcRequest.Write;
                                nfcVM.Appear();
                            } else
                                DialogService.ShowMessageAsync(new Components.Services.DialogMessageSettings(ApplicaStrings.OperationComplete, Components.Services.DialogMessageType.Warning, Components.Services.DialogButton.Ok), 2000);
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Compares the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        public void ExecuteCompare(ConfigurationListView_ElementAdapter element) {
            Utils.TaskUtils.DoAction(() => {
                if (!MobileWorkspace.FirstMonitoringCompleted) {
                    DialogService.ShowMessage(new Components.Services.DialogMessageSettings(ApplicaStrings.InitializingParameters, Components.Services.DialogMessageType.Warning, Components.Services.DialogButton.Ok));
                    return;
                }

                int count = MobileWorkspace.ActiveProfile.Parameters
                    .Where(parameter => parameter.IsModified && parameter.Watch != null)
                    .ToList()
                    .Count;
                if (count > 0) {
                    DialogService
                        .ShowMessage(new Components.Services.DialogMessageSettings(ApplicaStrings.UnableToCompleteOperation + Environment.NewLine + ApplicaStrings.PleaseApplyOrRevertChanges, null, Components.Services.DialogMessageType.Warning, Components.Services.DialogButton.Ok));
                    return;
                }


                var operation = new Components.Services.LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1) { Cancelable = false, Indeterminate = true };
                LoadingService.ExecuteOperationAsync(operation, () => {
                    var parametersCompareVM = new ParametersCompareViewModel() {
                        ShowInChildPage = true,
                        CurrentConfiguration = element.Configuration
                    };
                    parametersCompareVM.UpdateChanges(false);
                    parametersCompareVM.Appear();
                });
            });
        }

        /// <summary>
        /// Go to the folder content.
        /// </summary>
        /// <param name="element">The element.</param>
        public void ExecuteOpenFolder(ConfigurationListView_ElementAdapter element) {
            PathIndex[SelectedType][0] = element.TargetPath;
            IsOnRootFolder = ElementsList.FirstOrDefault(e => e.Type == SelectedType && e.Path == element.TargetPath)?.IsRootFolder ?? false;
            ExecuteChangeList(SelectedType);
        }

        /// <summary>
        /// Determines whether this instance can warning the specified import diagnostic container.
        /// </summary>
        /// <returns><c>true</c> if the imported configuration has issues; otherwise, <c>false</c>.</returns>
        public bool CanWarning() {
            return ImportDiagnosticContainer != default && ImportDiagnosticContainer.Issues.Count() > 0;
        }
    }
}
