using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Page of the alarms of the device, on two tabs: the active alarms (tab 0) and the alarm history (tab 1). Each tab has
    /// its report to send and its device command (reset of the alarms, erase of the history).
    /// </summary>
    public class AlarmListViewModel : BaseMobileNavigableViewModel
    {
        #region Internal class
        /// <summary>Tells the tab shown.</summary>
        public class TabChangedEventArgs : EventArgs
        {
            public int TabIndex { get; }
            public TabChangedEventArgs(int tabIndex)
            {
                TabIndex = tabIndex;
            }
        }
        #endregion

        #region Constants
        /// <summary>Index of the alarm history tab.</summary>
        public const int HISTORY_TAB = 1;
        #endregion

        #region Fields
        private int tabIndex;
        private List<AlarmInfoModel> alarms = new List<AlarmInfoModel>();
        private AlarmInfoModel selectedAlarm;
        #endregion

        #region Events
        /// <summary>Raised when another tab is shown, with <see cref="TabChangedEventArgs"/>.</summary>
        public event EventHandler TabChanged;
        #endregion

        #region Properties
        /// <summary>Gets or sets the tab shown; the alarms of the tab are loaded.</summary>
        public int TabIndex
        {
            get => tabIndex;
            set
            {
                if (!SetProperty(ref tabIndex, value))
                    return;
                LoadAlarms();
                OnPropertyChanged(nameof(ClearResetToolbarItemText));
                TabChanged?.Invoke(this, new TabChangedEventArgs(value));
            }
        }

        /// <summary>Gets the alarms of the tab shown.</summary>
        public List<AlarmInfoModel> Alarms { get => alarms; private set => SetProperty(ref alarms, value); }

        /// <summary>Gets or sets the alarm chosen, which is shown in the alarm dialog.</summary>
        public AlarmInfoModel SelectedAlarm
        {
            get => selectedAlarm;
            set
            {
                selectedAlarm = value;
                if (value != null)
                    IoC.Instance.Resolve<IPopupService>().ShowAlarm(value);
            }
        }

        /// <summary>Gets the parameter of the device command of the tab shown (reset of the alarms, erase of the history).</summary>
        private BusinessModels.Parameter ClearResetParameter => MobileWorkspace.ActiveProfile?.Parameters
            .FirstOrDefault(p => p.HasAttribute(TabIndex == HISTORY_TAB ? ParameterAttributes.ResetLogs : ParameterAttributes.ResetAlarms));

        /// <summary>Gets the text of the device command of the tab shown.</summary>
        public string ClearResetToolbarItemText => ClearResetParameter?.Description ?? ClearResetParameter?.Name;

        /// <summary>Gets the command that shows a tab (its index as parameter).</summary>
        public ICommand SelectTab => new DelegateCommand<string>(index => TabIndex = int.Parse(index));

        /// <summary>Gets the command that runs the device command of the tab shown.</summary>
        public ICommand ClearResetCommand => new DelegateCommand(ExecuteClearReset);

        /// <summary>Gets the command that loads the alarms again.</summary>
        public ICommand RefreshCommand => new DelegateCommand(LoadAlarms);

        /// <summary>Gets the command that sends the alarms of the tab shown as a CSV report.</summary>
        public ICommand SendReportCommand => new DelegateCommand(ExecuteSendReport);
        #endregion

        #region Construction
        public AlarmListViewModel()
        {
            PageTitle = ApplicaStrings.Alarms;
        }
        #endregion

        #region Methods
        public override void Initialize()
        {
            base.Initialize();
            LoadAlarms();
        }

        /// <summary>Loads the alarms of the tab shown: the active ones, or the history.</summary>
        public void LoadAlarms()
        {
            Alarms = TabIndex == HISTORY_TAB ? MobileWorkspace.LoadAlarmsDataHistory() : MobileWorkspace.LoadAlarmsDataActive();
        }

        private void ExecuteClearReset()
        {
            if (TabIndex == HISTORY_TAB)
                MobileWorkspace.WipeHistory();
            else
                MobileWorkspace.ResetAlarms();
            LoadAlarms();
        }

        private void ExecuteSendReport()
        {
            Task.Run(async () =>
            {
                string path = TabIndex == HISTORY_TAB ? MobileWorkspace.ExportAlarmHistory() : MobileWorkspace.ExportActiveAlarms();
                var export = await IoC.Instance.Resolve<IPopupService>().ShowExport(new ExportRequest());
                switch (export?.exportType)
                {
                    case ExportType.SendEmail:
                        IoC.Instance.Resolve<IRegistryService>().TryGetValue("LogExportDefaultMail", out string address, string.Empty);
                        MobileWorkspace.SendAttachmentsViaMail(Path.GetFileNameWithoutExtension(path), new[] { path }, address?.Split(','));
                        break;
                    case ExportType.ShareWith:
                        await ((MobileDialogService)DialogService).SaveFile(path);
                        break;
                }
            });
        }
        #endregion
    }
}
