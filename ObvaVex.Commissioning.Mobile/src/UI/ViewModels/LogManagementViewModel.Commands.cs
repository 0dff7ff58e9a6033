/*
 * Command handlers of the log page: export, filter editing and restoring, pause, refresh, and
 * pickers for the time window and the preset. Most handlers run their dialog work through
 * TaskUtils.DoAction or the loading service. They end by changing state that the loading code
 * reads: SkipRefresh, RefreshLiveScript, forceDataRefresh, or a call to InitializeData. Export
 * builds its samples from live parameter history or from the current filter's logs, asks for a
 * name, type and period, writes the files and then mails or shares them.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Targeting.BusinessModels;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class LogManagementViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Set true whenever stored logs must be reloaded; RefreshAllData reloads them and clears
        /// the flag on the graph and event pages.
        /// </summary>
        private bool initRequired = true;

        /// <summary>
        /// Holds one cached entry per page type, all starting as null.
        /// </summary>
        private Dictionary<VisualizationType, string> CachedFilter { get; } = new Dictionary<VisualizationType, string>()
        {
            { VisualizationType.LIVE, null },
            { VisualizationType.GRAPH, null },
            { VisualizationType.EVENT, null },
        };

        /// <summary>
        /// Fallback band colors, indexed by band position in GetAreaSeries; the seven entries match
        /// its cap of seven bands.
        /// </summary>
        public string[] DefaultColors { get; } =
        {
            "#D50000",
            "#2962FF",
            "#00C853",
            "#6200EA",
            "#FFAB00",
            "#00BFA5",
            "#3E2723"
        };

        private string dateTimeFormat = string.Empty;

        private void ExecuteExportLog()
        {
            //Code to generae attachment
            if (string.IsNullOrWhiteSpace(SelectedDataFilter?.FilterKey) || !SelectedPage.HasValue)
            {
                return;
            }

            // Runs off the calling thread; attachments and exportType are filled inside the
            // loading operation and read after it ends.
            Task.Run(async () =>
            {
                IEnumerable<string> attachments = null;
                ExportType exportType = ExportType.SendEmail;
                await LoadingService.ExecuteOperationAsync(new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading), async () =>
                {
                    // Live exports come from the parameters' watch history, the other pages from
                    // the logs of the current filter.
                    IEnumerable<LogItem> samples = SelectedPage == VisualizationType.LIVE ? GetParametersHistory() : LogsForCurrentFilter;
                    // The request below offers no period on the live page. Otherwise the period
                    // runs from the earliest sample, or from today minus DayCountToExport days
                    // when there are no samples, to 23:59:59 today. The default start is the later
                    // of the earliest sample and today minus that day count, since Max skips
                    // nulls. Example: samples from ten days ago and a count of 7 give a default
                    // start seven days ago.
                    IPopupService exportService = ObvaVex.IoC.Instance.Resolve<IPopupService>();
                    (string fileName, ExportType exportType, (DateTime start, DateTime end) period)? selection = await exportService.ShowExport(new ExportRequest
                    {
                        AskForName = true,
                        DefaultFileName = LogSettingsViewModel.GetAttachmentSubtitle(),
                        PeriodLimit = SelectedPage == VisualizationType.LIVE ? ((DateTime, DateTime)?)null : (samples?.Count() > 0 ? samples.Min(l => l.LocalDate) : DateTime.Today.AddDays(-LogSettingsViewModel.DayCountToExport()), DateTime.Today.AddDays(1).AddSeconds(-1)),
                        DefaultStart = new DateTime?[] { samples?.Min(l => (DateTime?)l.LocalDate), DateTime.Today.AddDays(-LogSettingsViewModel.DayCountToExport()) }.Max(),
                    });

                    // A cancelled dialog leaves attachments null, so the method returns after the
                    // loading operation without sending anything.
                    if (selection == null) return;
                    exportType = selection.Value.exportType;
                    switch (SelectedPage)
                    {
                        case VisualizationType.LIVE:
                            attachments = MobileWorkspace.GenerateLogsFiles(selection?.fileName, samples, true);
                            break;
                        case VisualizationType.EVENT:
                        case VisualizationType.GRAPH:
                            // Graph and event samples are cut to the chosen period, with both ends
                            // inclusive; live samples are exported whole.
                            samples = samples.Where(s => s.LocalDate >= selection?.period.start && s.LocalDate <= selection?.period.end).ToList();
                            attachments = MobileWorkspace.GenerateLogsFiles(selection?.fileName, samples, false);
                            break;
                    }

                    // Paths whose file was not written are dropped; if none are left, nothing is
                    // sent.
                    attachments = attachments?.Where(filePath => File.Exists(filePath))?.ToList();
                });
                if (attachments == null || attachments.Count() == 0) return;

                await Task.Delay(500);

                switch (exportType)
                {
                    case ExportType.SendEmail:
                        {
                            // The subject is the export title and device name, followed in
                            // brackets by the machine code and target version; recipients are the
                            // comma-separated default mails.
                            string machineCode = MobileWorkspace.TargetOemInfo.OV_MachineCode;
                            string targetVersion = ((WorkspaceManagerViewModel)MobileWorkspace).Workspace.Info?.Version;
                            string mailSubject = ApplicaStrings.DataExportMailSubject + " " + MobileWorkspace.BleDeviceName + " [" + machineCode + " v" + targetVersion + "]";
                            string mails = LogSettingsViewModel.GetDefaultMails();

                            MobileWorkspace.SendAttachmentsViaMail(mailSubject, attachments, mails?.Split(','), null, null);
                        };
                        break;
                    // Sharing hands all the files to the dialog service's SaveFile.
                    case ExportType.ShareWith:
                        (ObvaVex.IoC.Instance.Resolve<IDialogService>() as MobileDialogService).SaveFile(attachments.ToArray());
                        break;
                    default:
                        break;
                }
            });
        }

        private void ExecuteEditFilter()
        {
            // Only custom filters can be edited.
            if (SelectedDataFilter?.IsCustom != true) return;

            TaskUtils.DoAction(() =>
            {
                EditLogFilterViewModel layoutListViewModel = ObvaVex.IoC.Instance.Resolve<EditLogFilterViewModel>();
                layoutListViewModel.SelectedDataFilter = SelectedDataFilter;
                // The editor is offered the filters saved in the data presentation folder whose
                // keys belong to the current page; off the live page, only those with at least one
                // variable in some association.
                IEnumerable<string> filterKeysForCurrentPage = IniFilters.Where(f => f.VisualizationType == SelectedPage).Select(f => f.FilterKey);
                IEnumerable<IniDataFilter> loadedFilter = LoadFiltersFromPath(MobileWorkspace.Paths.DataPresentationFolder).Where(f => filterKeysForCurrentPage.Contains(f.FilterKey));
                if (SelectedPage != VisualizationType.LIVE)
                    loadedFilter = loadedFilter.Where(f => f.DataAssociation.Any(assoc => assoc.Vars.Count > 0));
                layoutListViewModel.LoadedFilters = loadedFilter.ToList();
                layoutListViewModel.LogsForCurrentDevice = LogsForCurrentDevice;
                // After a save, the page reloads inside a loading operation and a saved message
                // shows for 2000 ms.
                layoutListViewModel.OnSave = () =>
                {
                    LoadingOperation operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                    LoadingService.ExecuteOperationAsync(operation, () =>
                    {
                        SkipRefresh = false;
                        RefreshLiveScript = false;
                        InitializeData(operation);
                        ObvaVex.IoC.Instance.Resolve<IDialogService>().ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.Saved, DialogMessageType.Info), 2000);
                    });
                };
                // SkipRefresh stays true while the editor is open and is cleared in OnSave before
                // InitializeData runs.
                SkipRefresh = true;
                layoutListViewModel.Appear();
            }, "ExecuteEditFilter");
        }

        private void ExecuteRestoreFilters() => TaskUtils.DoAction(() =>
        {
            // Nothing is reset unless the user answers Yes.
            if (ObvaVex.IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.LogFeatureRestoreFiltersDefaultsDescription, ApplicaStrings.AreYouSure, DialogMessageType.Info, DialogButton.YesNo)) != DialogResult.Yes) return;

            // Only the custom presets of the current page are reset, and their count is reported
            // in the message.
            List<string> filterKeysForCurrentPage = IniFilters.Where(f => f.IsCustom && f.VisualizationType == SelectedPage).Select(f => f.FilterKey).ToList();
            MobileWorkspace.ResetLogPresets(filterKeysForCurrentPage);
            ObvaVex.IoC.Instance.Resolve<IDialogService>().ShowMessageAsync(new DialogMessageSettings(string.Format(ApplicaStrings.LogFeatureNPresetRestored, filterKeysForCurrentPage.Count), DialogMessageType.Info), 2000);

            SkipRefresh = false;
            InitializeData(null);
            RefreshLiveScript = false;
        }, "ExecuteRestoreFilters");

        /// <summary>
        /// Pairs keys and values by position: the n-th key of variablesDictionary gets the n-th
        /// source string. Example: keys a,b,c and source x,y give {a:x, b:y}; extra source items
        /// are dropped by Take.
        /// </summary>
        internal static Dictionary<string, string> MapWithSourceKeys(Dictionary<string, string> variablesDictionary, List<string> source) => source
            .Take(variablesDictionary.Count)
            .Select((m, index) => new { variablesDictionary.ElementAt(index).Key, Value = m })
            .ToDictionary(x => x.Key, x => x.Value);

        private void ExecutePause()
        {
            IsPaused = !IsPaused;
        }

        private void ExecuteRefreshData()
        {
            // forceDataRefresh makes RefreshAllData check for new logs and retrieve them without
            // asking.
            forceDataRefresh = true;
            CheckandAndUpdateData(null);
        }

        private void ExecuteSelectTimeWindow() => TaskUtils.DoAction(() =>
        {
            string[] response = ObvaVex.IoC.Instance.Resolve<IDialogService>().SelectInput(new DialogInputSettings(ApplicaStrings.View, null, TimeWindows));
            // A null response means the picker was cancelled; otherwise the first selection
            // becomes the time window.
            if (response != null)
                SelectedTimeWindows = response[0];
        }, "ExecuteSelectTimeWindow");

        private void ExecuteSelectFilterName() => TaskUtils.DoAction(() =>
        {
            string[] response = base.DialogService.SelectInput(new DialogInputSettings(null, ApplicaStrings.PresetPickerTitle, VisualizationDataFilters));
            // A cancelled or empty selection leaves the preset unchanged.
            if (response == null || response.FirstOrDefault() == null) return;
            SelectedFilterName = response.First();
            RefreshLiveScript = false;
        }, "ExecuteSelectFilterName");
    }
}
