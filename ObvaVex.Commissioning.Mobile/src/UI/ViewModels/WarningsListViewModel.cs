/*
 * Lists the issues found while importing a configuration, taken from the diagnostic container of a
 * ConfigurationsListViewModel. SetConfigurationsListViewModel must run before the list or the
 * commands are used, since they all read through that view model. The issues can be exported as a
 * CSV and mailed together with the imported file, or cleared, which drops the container and closes
 * the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using ObvaVex.Serialization;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class WarningsListViewModel : BaseMobileNavigableViewModel
    {
        private ObservableCollection<WarningAdapter> warnings;
        private readonly DelegateCommand clearCommand;
        private readonly DelegateCommand exportLogCommand;

        public ObservableCollection<WarningAdapter> Warnings => warnings;

        public ConfigurationsListViewModel ConfigurationsListViewModel { get; private set; }

        public DelegateCommand Clear => clearCommand;

        public DelegateCommand ExportLog => exportLogCommand;

        protected readonly IMailSender MailSender = IoC.Instance.Resolve<IMailSender>();

        public WarningsListViewModel()
        {
            clearCommand = new DelegateCommand(ExecuteClear);
            exportLogCommand = new DelegateCommand(ExecuteExportLog, CanExportLog);
            PageTitle = ApplicaStrings.Warning;
        }

        private void ExecuteClear()
        {
            // Clearing the container on the source view model discards the import diagnostics
            // there as well, not only on this page.
            ConfigurationsListViewModel.ImportDiagnosticContainer = null;
            // Warnings becomes null rather than empty, and the notification tells the bound list
            // to read it again.
            warnings = null;
            OnPropertyChanged(nameof(Warnings));
            Disappear();
        }

        private void ExecuteExportLog()
        {
            TaskUtils.DoAction(() =>
            {
                try
                {
                    var configurationAdapterWithDiagnostic = ConfigurationsListViewModel.ConfigurationAdapterWithDiagnostic;
                    // For configuration "Plant", the log is "Plant_import_logs.csv" in the reports
                    // folder.
                    var logFileName = configurationAdapterWithDiagnostic.Name + "_import_logs.csv";
                    var logFilePath = ObvaVex.Utils.PathUtils.Combine(MobileWorkspace.PersonalPaths.ReportsFolder, logFileName);
                    var csvConfig = CsvUtils.GetDefaultConfiguration();
                    // The folder is created first, so writing the CSV does not fail on a first
                    // export.
                    System.IO.Directory.CreateDirectory(MobileWorkspace.PersonalPaths.ReportsFolder);
                    CsvUtils.ToCsv(ConfigurationsListViewModel.ImportDiagnosticContainer.Issues, logFilePath, csvConfig);
                    SendEmail(logFilePath, configurationAdapterWithDiagnostic);
                }
                catch
                {
                    DialogService.ShowMessageAsync(new DialogMessageSettings(ApplicaStrings.Error), 2000);
                }
            }, nameof(ExecuteExportLog));
        }

        private void SendEmail(string logCsvFilePath, ConfigurationListView_ElementAdapter elementAdapter)
        {
            // Both the issue log and the imported configuration file are attached.
            string[] attachments = { logCsvFilePath, elementAdapter.Path };

            MailSender.ShowDraft(
                subject: string.Format(ApplicaStrings.ImportConfigurationErrorEmailSubject, elementAdapter.Name),
                body: string.Format(ApplicaStrings.ImportConfigurationErrorEmailMessage, elementAdapter.Name, elementAdapter.Path, System.IO.Path.GetFileName(logCsvFilePath)),
                html: false,
                to: new string[] { },
                cc: new string[] { },
                bcc: new string[] { },
                attachments: attachments);
        }

        public bool CanExportLog()
        {
            // Export is allowed only when the container holds at least one issue.
            return ConfigurationsListViewModel.ImportDiagnosticContainer.Issues.Count() > 0;
        }


        public void SetConfigurationsListViewModel(ConfigurationsListViewModel configurationsListViewModel)
        {
            ConfigurationsListViewModel = configurationsListViewModel;
            // Builds a snapshot of the container's issues at the time of the call; later changes
            // to the container are not reflected.
            warnings = new ObservableCollection<WarningAdapter>(ConfigurationsListViewModel.ImportDiagnosticContainer.Issues.Select(warning => new WarningAdapter(warning)));
        }


        /// <summary>
        /// Wraps one diagnostic for the list, exposing its description and an optional command for
        /// that row.
        /// </summary>
        public class WarningAdapter
        {
            public Diagnostic DiagnosticEntity { get; private set; }
            public string Description => DiagnosticEntity.Description;
            public DelegateCommand<WarningAdapter> Action { get; set; }

            public WarningAdapter(Diagnostic diagnosticEntity)
            {
                DiagnosticEntity = diagnosticEntity;
            }
        }
    }
}
