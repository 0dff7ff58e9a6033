using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Serialization;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Communication;
using ObvaVex.Components;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// A view model where the user can see all the transmitted logs from its device. At the same time the user is able to 
    /// export the logs to a file for analysis purpose.
    /// </summary>
    public partial class LogManagementViewModel : BaseMobileNavigableViewModel
    {
        #region Variables
        private bool    forceDataRefresh;
        private bool    hasChanges;
        /// <summary>Flag to indicate the device supported pages</summary>
        private bool    isLiveTabSupported;
        private bool    isGraphTabSupported;
        private bool    isEventTabSupported;
        private string  selectedFilterName;
        private VisualizationType?  selectedPage;
        private IRegistryService    registryService;
        private IniDataFilter   selectedDataFilter;
        private List<LogItem>   logsForCurrentDevice;
        private List<IniDataFilter> iniFilters;
        private string          selectedTimeWindows;
        /// <summary>List of timestamps associated to periodical logs</summary>
        private List<TimestampGroupViewModel> timeStamps;
        private List<SerieViewModel> liveSeriesList;
        private List<SerieViewModel> logSeriesList;
        private List<SerieViewModel> liveAreaSeriesList;
        private List<SerieViewModel> logAreaSeriesList;
        private bool    isPaused;

        private ICommand cmdEventsPage;
        private ICommand cmdPeriodicalPage;
        private ICommand cmdLiveTrendsPage;
        private ICommand cmdEditFilter;
        private ICommand cmdExportLogs;
        private ICommand cmdRefreshData;
        private ICommand cmdRestorePresetDefaults;
        private ICommand cmdExecutePause;
        private ICommand cmdExecuteSelectTimeWindow;
        private ICommand cmdExecuteSelectFilterName;

        public bool RefreshLiveScript { get; set; } = false;
        public Task<Task> LiveTask { get; set; } = null;
        public System.Threading.CancellationTokenSource Cts { get; set; } = new System.Threading.CancellationTokenSource();

        // Bool used to skip an unspecified number of refresh calls.
        public bool SkipRefresh { get; set; } = false;

        #endregion

        #region Properties

        public bool IsEditEnabled => SelectedDataFilter?.IsCustom ?? false;

        /// <summary>
        /// Boolean property returning if visualization page is for Events.
        /// </summary>
        public bool IsEventSelected => SelectedPage == VisualizationType.EVENT;

        /// <summary>
        /// Boolean property returning if visualization page is for Periodicals.
        /// </summary>
        public bool IsPeriodicalSelected => SelectedPage == VisualizationType.GRAPH;

        /// <summary>
        /// Boolean property returning if visualization page is for LiveTrend.
        /// </summary>
        public bool IsLiveTrendSelected => SelectedPage == VisualizationType.LIVE;

        public string DateTimeFormat
        {
            get => dateTimeFormat;
            set => SetProperty(ref dateTimeFormat, value);
        }

        public bool ShowGraphic => IsLiveTrendSelected || IsPeriodicalSelected;

        public bool ShowTable => IsEventSelected;

        public bool MultipleVisualizationsSupported => 
            new bool[] { IsLiveTabSupported, IsGraphTabSupported, IsEventTabSupported }.Count(value => value) > 1;

        /// <summary>
        /// Property to define if the device is supporting live visualization.
        /// </summary>
        public bool IsLiveTabSupported
        {
            get => isLiveTabSupported;
            set => SetProperty(ref isLiveTabSupported, value);
        }

        /// <summary>
        /// Property to define if the device is supporting visualization by graph.
        /// </summary>
        public bool IsGraphTabSupported
        {
            get => isGraphTabSupported && MobileWorkspace.Channel is CommChannelBluetoothLE;
            set => SetProperty(ref isGraphTabSupported, value);
        }

        /// <summary>
        /// Property to define if the device is supporting event visualization.
        /// </summary>
        public bool IsEventTabSupported
        {
            get =>  isEventTabSupported && MobileWorkspace.Channel is CommChannelBluetoothLE;
            set => SetProperty(ref isEventTabSupported, value);
        }

        public string ExportLogsToolbarItemText
        {
            get
            {
                // Verify Page to show the proper text
                if (SelectedPage.HasValue)
                {
                    switch (SelectedPage.Value)
                    {
                        case VisualizationType.GRAPH:  return ApplicaStrings.LogFeatureExportPeriodicalLogs ?? "";
                        case VisualizationType.EVENT:  return ApplicaStrings.LogFeatureExportEventLogs ?? "";
                        case VisualizationType.LIVE:   return ApplicaStrings.LogFeatureExportLiveData ?? "";
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>Property to define the selected visualisation filter presets</summary>
        public string SelectedFilterName
        {
            get => selectedFilterName ?? VisualizationDataFilters.FirstOrDefault();
            set => SetSelectedFilterName(value, null);
        }
        public void SetSelectedFilterName(string value, LoadingOperation operation)
        {
            SetProperty(ref selectedFilterName, value, nameof(SelectedFilterName));
            hasChanges = true;
            SelectedDataFilter = IniFilters.FirstOrDefault(filter => filter.VisualizationType == SelectedPage && filter.FilterName == selectedFilterName);
            CachedFilter[(VisualizationType)SelectedPage] = selectedFilterName;
            OnPropertyChanged(nameof(IsEditEnabled));
            RefreshLiveScript = false;
            CheckandAndUpdateData(operation);
        }

        public string RestoreDefaultPresetsText
        {
            get
            {
                // Verify Page to show the proper text
                if (SelectedPage.HasValue)
                {
                    switch (SelectedPage.Value)
                    {
                        case VisualizationType.LIVE:   return ApplicaStrings.LogFeatureRestoreLivePresets;
                        case VisualizationType.GRAPH:  return ApplicaStrings.LogFeatureRestoreLogPresets;
                        case VisualizationType.EVENT:  return ApplicaStrings.LogFeatureRestoreEventPresets;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Property to get the value to find out whih page it has been previously selected.
        /// </summary>
        public VisualizationType? SelectedPage => selectedPage;
        private void SetSelectedPage(VisualizationType value, LoadingOperation operation)
        {
            if (SetProperty(ref selectedPage, value))
            {
                RefreshPage(operation);
            }
        }

        /// <summary>
        /// Property that defines the Registry service to use througout the view model.
        /// </summary>
        protected IRegistryService RegistryService => registryService ?? (registryService = IoC.Instance.Resolve<IRegistryService>());

        /// <summary>
        /// Property to get or set the selected DataIniFileFilter.
        /// </summary>
        public IniDataFilter SelectedDataFilter
        {
            get => selectedDataFilter;
            set => SetProperty(ref selectedDataFilter, value);
        }

        /// <summary>The list of logs available for the device.</summary>
        public List<LogItem> LogsForCurrentDevice
        {
            get => logsForCurrentDevice ?? (logsForCurrentDevice = new List<LogItem>());
            set => SetProperty(ref logsForCurrentDevice, value);
        }

        /// <summary>
        /// The list of logs available for the device filtered by the selected filter IniDataFilter.DataAssociation.
        /// If the SelectedDataFilter proeprty equals null then the logsFroCurrentDevice is provided without filters.
        /// </summary>
        public IEnumerable<LogItem> LogsForCurrentFilter
        {
            get
            {
                if (SelectedDataFilter == null)
                    return LogsForCurrentDevice;
                else
                    return LogsForCurrentDevice.Where(log => SelectedDataFilter.DataAssociation
                                                             .Where(assoc => assoc.LogName == log.LogName)
                                                             .SelectMany(assoc => assoc.Vars)
                                                             .Any(item => item.Value == log.VarName));
            }
        }

        /// <summary>
        /// A list of InDataFilters that are possible to select.
        /// </summary>
        public List<IniDataFilter> IniFilters
        {
            get => iniFilters ?? (iniFilters = new List<IniDataFilter>());
            set
            {
                if (SetProperty(ref iniFilters, value))
                {
                    OnPropertyChanged(nameof(VisualizationDataFilters));
                    OnPropertyChanged(nameof(SelectedFilterName));
                }
            }
        }

        /// <summary>The list of filters presets available for the device.</summary>
        public List<string> VisualizationDataFilters => IniFilters.Where(f => f.VisualizationType == SelectedPage)
                                                                  .Select(f => f.FilterName).ToList();

        public List<string> TimeWindows => new List<string> { ApplicaStrings.Hour, ApplicaStrings.Day, ApplicaStrings.Week, ApplicaStrings.Month };

        public string SelectedTimeWindows
        {
            get => selectedTimeWindows;
            set
            {
                selectedTimeWindows = value;
                OnPropertyChanged(nameof(SelectedTimeWindows));
            }
        }

        public string[] PresetFilter { get; set; } = null;

        public bool ShowTimeWindowsButton => IsPeriodicalSelected;

        /// <summary>The list of timestamps associated to a periodical log.</summary>
        public List<TimestampGroupViewModel> Timestamps
        {
            get => timeStamps;
            set => SetProperty(ref timeStamps, value);
        }

        /// <summary>
        /// This property set the information (time & values), to be plotted in the live page.
        /// </summary>
        public List<SerieViewModel> LiveSeriesList
        {
            get => liveSeriesList;
            set => liveSeriesList = value;
        }

        /// <summary>
        /// This property set the information (time & values), to be plotted in the Log page.
        /// </summary>
        public List<SerieViewModel> LogSeriesList
        {
            get => logSeriesList;
            set => logSeriesList = value;
        }
        
        public List<SerieViewModel> LiveAreaSeriesList
        {
            get => liveAreaSeriesList;
            set => liveAreaSeriesList = value;
        }

        public List<SerieViewModel> LogAreaSeriesList
        {
            get => logAreaSeriesList;
            set => logAreaSeriesList = value;
        }

        public bool IsPaused
        {
            get => isPaused;
            set => SetProperty(ref isPaused, value);
        }

        public ICommand CmdEventsPage => cmdEventsPage ?? (cmdEventsPage = new DelegateCommand(ExecuteShowEventsPage));
        public ICommand CmdPeriodicalPage => cmdPeriodicalPage ?? (cmdPeriodicalPage = new DelegateCommand(ExecuteShowPeriodicalPage));
        public ICommand CmdLiveTrendsPage => cmdLiveTrendsPage ?? (cmdLiveTrendsPage = new DelegateCommand(ExecuteShowLiveTrendPage));
        public ICommand CmdEditFilter => cmdEditFilter ?? (cmdEditFilter = new DelegateCommand(ExecuteEditFilter));
        public ICommand CmdExportLogs => cmdExportLogs ?? (cmdExportLogs = new DelegateCommand(ExecuteExportLog));
        public ICommand CmdRefreshData => cmdRefreshData ?? (cmdRefreshData = new DelegateCommand(ExecuteRefreshData));
        public ICommand CmdRestorePresetDefaults => cmdRestorePresetDefaults ?? (cmdRestorePresetDefaults = new DelegateCommand(ExecuteRestoreFilters));
        public ICommand CmdExecutePause => cmdExecutePause ?? (cmdExecutePause = new DelegateCommand(ExecutePause));
        public ICommand CmdExecuteSelectTimeWindow => cmdExecuteSelectTimeWindow ?? (cmdExecuteSelectTimeWindow = new DelegateCommand(ExecuteSelectTimeWindow));
        public ICommand CmdExecuteSelectFilterName => cmdExecuteSelectFilterName ?? (cmdExecuteSelectFilterName = new DelegateCommand(ExecuteSelectFilterName));

        #endregion

        #region Methods

        public void InitializeData(LoadingOperation operation = null)
        {
            if (SkipRefresh) return;
            SkipRefresh = true;  // One call handling both the asynch call and possibly a synch if OnAppearing is called at the same time.

            // Encapsulate initialization loghic within an action instead to be able to run it through Loading Service.
            Action<LoadingOperation> task = ((o) =>
            {
                var personals = LoadFiltersFromPath(MobileWorkspace.PersonalPaths.DataPresentationFolder);
                personals.ForEach(p => p.IsCustom = true);
                var defaults  = LoadFiltersFromPath(MobileWorkspace.Paths.DataPresentationFolder);
                // filter out any personal filters that does not exist as default
                personals.RemoveAll(p => !defaults.Select(d => d.FilterKey).Contains(p.FilterKey));
                // add the default filters that are missing in personal.
                personals.AddRange(defaults.Where(d => !personals.Any(p => p.FilterKey == d.FilterKey)));
                // Initialize visibility flags.
                personals.ForEach(p => p.IsHidden = defaults.FirstOrDefault(d => d.FilterKey == p.FilterKey)?.IsHidden ?? false);
                // Filter out the files in the folder with the specified in page filter
                personals = personals.Where(p => (PresetFilter == null && !p.IsHidden) || 
                                                 (PresetFilter != null && PresetFilter.Contains(p.FilterKey))).ToList();
                // Set the initialized data presentation files sorted by default order.
                IniFilters = personals.OrderBy(p => defaults.Select(d => d.FilterKey).IndexOf(k => k == p.FilterKey))
                                      .ToList();
                if (IniFilters.Count <= 0)
                {
                    // No DataFilters avaible for the device. Abort this operation.
                    Disappear();
                    return;
                }

                // Initialize the visualization pages (tabs) available for the device based on the DataFilters that are avaialble.
                IsLiveTabSupported  = ApplicationConstants.LiveSupport  && IniFilters.Any(f => f.VisualizationType == VisualizationType.LIVE);
                IsGraphTabSupported = ApplicationConstants.GraphSupport && IniFilters.Any(f => f.VisualizationType == VisualizationType.GRAPH);
                IsEventTabSupported = ApplicationConstants.EventSupport && IniFilters.Any(f => f.VisualizationType == VisualizationType.EVENT);
                OnPropertyChanged(nameof(MultipleVisualizationsSupported));

                if (SelectedPage == null)   // Page empty so far. Set the default visualization page.
                {
                    // Execute the first valid page to display.
                    if (IsLiveTabSupported)
                        ExecuteShowLiveTrendPage(o);
                    else if (IsGraphTabSupported)
                        ExecuteShowPeriodicalPage(o);
                    else if (IsEventTabSupported)
                        ExecuteShowEventsPage(o);
                }
                else  
                {   // Page already set but restart the refresh to get updated values.
                    RefreshPage(o);
                }
            });

            if (operation != null)
            {   // Execute in the provided loading context. 
                task(operation);
            }
            else
            {   // Executing in a independent context. Create a new loading context.
                operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                LoadingService.ExecuteOperationAsync(operation, () => task(operation));
            }
        }

        public async Task RefreshLive(System.Threading.CancellationToken token)
        {
            while (true)
            {
                try
                {
                    if (!IsLiveTrendSelected || token.IsCancellationRequested) break;
                    if (!IsPaused)
                    {
                        LiveSeriesList = GetSeries(LiveSeriesList);
                        LiveAreaSeriesList = GetAreaSeries(LiveAreaSeriesList, LiveSeriesList);
                        OnPropertyChanged(nameof(LiveSeriesList));
                    }
                    await System.Threading.Tasks.Task.Delay(1000);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex);
                    await System.Threading.Tasks.Task.Delay(1000);
                }
            }
        }

        /// <summary>
        /// Refresh the current visualization page by resetting the selected IniFilter and check for
        /// refreshing existing values available in this page.
        /// </summary>
        public void RefreshPage(LoadingOperation operation)
        {
            // Encapsulate initialization logic within an action instead to be able to run it through Loading Service.
            Action<LoadingOperation> task = ((o) =>
            {
                // Notify all properties triggered by update of IsEventSelected.
                OnPropertyChanged(nameof(IsEventSelected));
                OnPropertyChanged(nameof(IsPeriodicalSelected));
                OnPropertyChanged(nameof(IsLiveTrendSelected));
                OnPropertyChanged(nameof(ShowTimeWindowsButton));
                OnPropertyChanged(nameof(ShowGraphic));
                OnPropertyChanged(nameof(ShowTable));
                OnPropertyChanged(nameof(ExportLogsToolbarItemText));
                OnPropertyChanged(nameof(RestoreDefaultPresetsText));
                switch (SelectedPage)
                {
                    case VisualizationType.EVENT:
                        PageTitle = ApplicaStrings.LogFeatureEvents;
                        break;
                    case VisualizationType.GRAPH:
                        PageTitle = ApplicaStrings.LogFeaturePeriodical;
                        break;
                    case VisualizationType.LIVE:
                        PageTitle = ApplicaStrings.LogFeatureLiveTrend;
                        IsPaused = true;
                        RefreshLiveScript = false;
                        if (LiveTask == null || LiveTask.IsCanceled || LiveTask.IsCompleted)
                        {
                            Cts?.Cancel(); // Renew token source
                            Cts = new System.Threading.CancellationTokenSource();
                            LiveTask = TaskUtils.DoAction(() => RefreshLive(Cts.Token), nameof(RefreshPage), Cts.Token);
                        }
                        break;
                }

                OnPropertyChanged(nameof(VisualizationDataFilters));
                SetSelectedFilterName(CachedFilter[(VisualizationType)SelectedPage] ?? IniFilters.Where(f => f.VisualizationType == (VisualizationType)SelectedPage)
                                                                                                 .Select(f => f.FilterName).FirstOrDefault(), o);
            });

            if (operation != null)
            {   // Execute in the provided loading context. 
                task(operation);
            }
            else
            {   // Executing in a independent context. Create a new loading context.
                operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                LoadingService.ExecuteOperationAsync(operation, () => task(operation));
            }
        }
        /// <summary>
        /// For the selected visialisation tab, update the visulaisation data set and load defaults if empty.
        /// </summary>
        public void CheckandAndUpdateData(LoadingOperation operation = null)
        {
            // Encapsulate update logic within an action instead to be able to run it through Loading Service.
            Action<LoadingOperation> task = ((o) =>
            {
                // For the selected Visualization button (tab), check if the settings is empty and refresh the data page.
                switch (SelectedPage)
                {
                    case VisualizationType.EVENT:
                        if (Timestamps == null || Timestamps.Count <= 0 || forceDataRefresh)
                        {
                            RefreshAllData(o);
                            RefreshAllDataGraphic(o);
                        }
                        else
                        {
                            if (hasChanges)
                            {
                                RefreshAllData(o);
                                RefreshAllDataGraphic(o);
                            }
                        }
                        break;
                    case VisualizationType.GRAPH:
                        if (LogSeriesList == null || LogSeriesList.Count <= 0 || hasChanges || forceDataRefresh)
                        {
                            RefreshAllData(o);
                            RefreshAllDataGraphic(o);
                        }
                        break;
                    case VisualizationType.LIVE:
                        RefreshAllDataGraphic(o);
                        break;
                }
                hasChanges = false;
                forceDataRefresh = false;
            });

            if (operation != null)
            {   // Execute in the provided loading context. 
                task(operation);
            }
            else
            {   // Executing in a independent context. Create a new loading context.
                operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                LoadingService.ExecuteOperationAsync(operation, () => task(operation));
            }
        }
        /// <summary>
        /// Loads DataIniFileFilter instances from the specified folder.
        /// </summary>
        public List<IniDataFilter> LoadFiltersFromPath(string containingFolder)
        {
            // Get the ini files
            var dataIniFilePath = PathUtils.Combine(containingFolder, Constants.DATA_INI_FILE_NAME);
            var enDescrIniFilePath = PathUtils.Combine(containingFolder, Constants.DESCR_INI_FILE_NAME);
            string lang_filePath = null;
            try
            {
                if (Directory.Exists(containingFolder))
                {
                    Directory.GetFiles(containingFolder, "descr*.ini").ForEach(file => { if (file != enDescrIniFilePath) lang_filePath = file; });
                }
            }
            catch (Exception) { }
            var dataIniFile = new INIFile(File.Exists(dataIniFilePath) ? dataIniFilePath : null) { Encoding = Encoding.UTF8 };
            var enDescIniFile = new INIFile(File.Exists(enDescrIniFilePath) ? enDescrIniFilePath : null) { Encoding = Encoding.UTF8 };
            var langDescIniFile = new INIFile(File.Exists(lang_filePath) ? lang_filePath : null) { Encoding = Encoding.UTF8 };

            // Get the sections i.e. the filter name
            List<IniDataFilter> newFilters = new List<IniDataFilter>();
            IEnumerable<string> sections = dataIniFile.Sections;
            sections.ForEach(section =>
            {
                // Create new DataIniFileFilter for the section.
                var newDataIniFilter = new IniDataFilter(dataIniFile, enDescIniFile, langDescIniFile, containingFolder) { Section = section };
                newFilters.Add(newDataIniFilter);
            });
            return newFilters;
        }
        #endregion
    }
}
