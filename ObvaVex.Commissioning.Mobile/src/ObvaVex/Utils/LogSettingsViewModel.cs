using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Settings of the device logs: how many days an export covers, the default recipients and attachment name, how far back a download reaches, and the deletion of the stored logs
    /// </summary>
    public class LogSettingsViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// A row of the log settings page
        /// </summary>
        public class LogAdapter : BaseViewModel
        {
            public string Name { get; set; }

            public string Value { get; set; }

            public Action<LogAdapter> OnClick { get; set; }
        }

        /// <summary>
        /// Gets the rows of the settings: the download of the logs on connection and the offer to send them, then the export
        /// period, recipients and attachment name, the download period and the deletion of the stored logs; a row changes its setting when it is clicked
        /// </summary>
        public List<LogAdapter> Logs { get; private set; }

        public override void Initialize()
        {
            base.Initialize();
            RefreshLogs();
        }

        private void RefreshLogs()
        {
            Logs = new List<LogAdapter>
            {
                SwitchRow(ApplicaStrings.Download, RegistryKeys.LogMgmtDownloadOnConnection),
                SwitchRow(ApplicaStrings.LogFeatureAskToSendExport, RegistryKeys.LogMgmtAskSendLogsOnConnection),
                InputRow($"{ApplicaStrings.Export} ({ApplicaStrings.Day})", DayCountToExport().ToString(), DialogInputType.Number, value => RegistryService.TrySetValue(RegistryKeys.LogMgmtExportPeriod, int.Parse(value))),
                InputRow(ApplicaStrings.LogExportFeatureSendEmail, GetDefaultMails(), DialogInputType.Email, value => RegistryService.TrySetValue(RegistryKeys.LogMgmtDefaultExportEMails, value)),
                InputRow(ApplicaStrings.Name, GetAttachmentSubtitle(), DialogInputType.Default, value => RegistryService.TrySetValue(RegistryKeys.LogMgmtDefaultExportAttachmentFileName, value)),
                ChoiceRow(ApplicaStrings.LogFeatureDownloadPeriod, RegistryKeys.LogMgmtDownloadPeriod, 3, ApplicaStrings.Day, ApplicaStrings.Week, ApplicaStrings.Month, ApplicaStrings.LogFeatureSixMonths),
                new LogAdapter { Name = ApplicaStrings.Delete, Value = ApplicaStrings.LogFeatureLogsWillBeDeletedDescription, OnClick = row => MobileWorkspace.ClearDataLogs() },
            };
            OnPropertyChanged(nameof(Logs));
        }

        private static IRegistryService RegistryService => IoC.Instance.Resolve<IRegistryService>();

        /// <summary>A row of a setting on or off, switched by a click</summary>
        private LogAdapter SwitchRow(string name, string key)
        {
            RegistryService.TryGetValue(key, out bool enabled, false);
            return new LogAdapter
            {
                Name = name,
                Value = enabled ? ApplicaStrings.Enabled : ApplicaStrings.Disabled,
                OnClick = row =>
                {
                    RegistryService.TrySetValue(key, !enabled);
                    RefreshLogs();
                }
            };
        }

        /// <summary>A row of a setting the user types in when clicking it (a number through the integer input dialog, which refuses any other text)</summary>
        private LogAdapter InputRow(string name, string value, DialogInputType inputType, Action<string> store)
        {
            return new LogAdapter
            {
                Name = name,
                Value = value,
                OnClick = row =>
                {
                    string input = inputType == DialogInputType.Number
                        ? DialogService.RequestInteger(new DialogInputIntegerSettings(name, PageTitle, int.Parse(value), 0))?.ToString()
                        : DialogService.RequestInput(new DialogInputSettings(name, PageTitle, inputType, null, null));
                    if (input == null)
                        return;
                    store(input);
                    RefreshLogs();
                }
            };
        }

        /// <summary>A row of a setting chosen in a list when clicking it, stored as the number of the choice counted from 1</summary>
        private LogAdapter ChoiceRow(string name, string key, int defaultChoice, params string[] choices)
        {
            RegistryService.TryGetValue(key, out int choice, defaultChoice);
            return new LogAdapter
            {
                Name = name,
                Value = choices.ElementAtOrDefault(choice - 1),
                OnClick = row =>
                {
                    string[] results = DialogService.SelectInput(new DialogInputSettings(name, PageTitle, choices, false, row.Value));
                    if (results == null || results.Length == 0)
                        return;
                    RegistryService.TrySetValue(key, Array.IndexOf(choices, results[0]) + 1);
                    RefreshLogs();
                }
            };
        }

        /// <summary>
        /// Gets the number of days before today that an export of the logs covers (setting LogMgmtExportPeriod, 7 when unset)
        /// </summary>
        public static int DayCountToExport()
        {
            IoC.Instance.Resolve<IRegistryService>().TryGetValue(RegistryKeys.LogMgmtExportPeriod, out int days, 7);
            return days;
        }

        /// <summary>
        /// Gets the comma separated recipients of the exported logs
        /// </summary>
        public static string GetDefaultMails()
        {
            IoC.Instance.Resolve<IRegistryService>().TryGetValue(RegistryKeys.LogMgmtDefaultExportEMails, out string mails, string.Empty);
            return mails;
        }

        /// <summary>
        /// Gets the name given to the exported log files
        /// </summary>
        public static string GetAttachmentSubtitle()
        {
            IoC.Instance.Resolve<IRegistryService>().TryGetValue(RegistryKeys.LogMgmtDefaultExportAttachmentFileName, out string name, string.Empty);
            return name;
        }
    }
}
