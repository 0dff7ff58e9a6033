/*
 * Shows the visible parameters of the workspace as a list. The list is optionally narrowed to a
 * configuration and reordered by a name filter. FilteredParameters is rebuilt from
 * MobileWorkspace.VisibleParameters whenever that list gains, loses, reorders or resets items.
 * Toolbar commands open the filter page, the pending-changes page and a parameter export that can
 * be mailed or shared. The ListChanged subscription is made in the constructor and Initialize, and
 * dropped in Release and the finalizer.
 */
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Commands;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Contracts;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class VariableListViewModel : InteractionCommandsViewModel
    {
        private bool showFilterText = true;
        private string applyChangesImageSource = "ic_toolbar_apply.png";
        private bool? showFilterButton;
        private Parameter selectedParameter;
        private Configuration currentConfiguration;
        private IList<Parameter> filteredParameters;
        private ICommand applyChangesCommand;
        private ICommand exportParametersCommand;

        public bool ShowFilterButton
        {
            // Until a value is set explicitly, the button follows whether the workspace has tags
            // to filter on.
            get => showFilterButton ?? MobileWorkspace.HasAvailableTags;
            set => SetProperty(ref showFilterButton, value);
        }

        public bool ShowFilterText
        {
            get => showFilterText;
            set => SetProperty(ref showFilterText, value);
        }

        public string ApplyChangesImageSource
        {
            get => applyChangesImageSource;
            set => SetProperty(ref applyChangesImageSource, value);
        }

        public string[] OrderedParamFilter { get; set; }

        public Parameter SelectedParameter
        {
            get => selectedParameter;
            set
            {
                // Only a real change of selection runs this block.
                if (SetProperty(ref selectedParameter, value))
                {
                    if (selectedParameter != null)
                    {
                        // Pacotes de upload de firmware não disponibilizam valor algum
                        if (selectedParameter.ValueUnion != null)
                            IoC.Instance.Resolve<IPopupService>().EditParam(selectedParameter);
                    }

                    // The nested assignment of null comes back through this setter with a null
                    // value, so no popup opens. Because the selection is cleared, a later tap on
                    // the same row is a change again.
                    SelectedParameter = null;
                }
            }
        }

        public Configuration CurrentConfiguration
        {
            get => currentConfiguration;
            set
            {
                // The field is set before the list is rebuilt, so the FilteredParameters setter
                // already filters against the new configuration.
                currentConfiguration = value;
                FilteredParameters = MobileWorkspace.VisibleParameters.ToList();
            }
        }

        public IList<Parameter> FilteredParameters
        {
            get
            {
                // With a name filter, only the named parameters are kept, ordered by their
                // position in the filter. For example, filter ["B","A"] over [A,B,C] gives [B,A].
                if (OrderedParamFilter != null && OrderedParamFilter.Length != 0)
                {
                    var list = filteredParameters?
                        .Where(p => OrderedParamFilter.Contains(p.Name))
                        .OrderBy(p => OrderedParamFilter.IndexOf(p.Name)).ToList();
                    // When no list was set yet, an empty list is stored and returned.
                    return list ?? (filteredParameters = new List<Parameter>());
                }

                return filteredParameters ?? (filteredParameters = new List<Parameter>());
            }
            // With a configuration, only parameters whose names are keys of it are kept, each
            // replaced by the configuration's own instance from GetParameter. Without one, the
            // value is stored as given.
            set => SetProperty(ref filteredParameters,
                CurrentConfiguration != null
                    ? value.Where(parameter => CurrentConfiguration.Parameters.ContainsKey(parameter.Name)).Select(CurrentConfiguration.GetParameter).ToList()
                    : value);
        }

        /// <summary>
        /// The active profile's parameters, limited to the configuration's keys when a
        /// configuration is set.
        /// </summary>
        private List<Parameter> Parameters => CurrentConfiguration != null
            ? MobileWorkspace.ActiveProfile.Parameters.Where(p => CurrentConfiguration.Parameters.ContainsKey(p.Name)).ToList<Parameter>()
            : MobileWorkspace.ActiveProfile.Parameters.ToList<Parameter>();

        public ICommand OpenFiletersPage { get; }

        public ICommand ApplyChanges => applyChangesCommand ?? (applyChangesCommand = new DelegateCommand(ExecuteApplyChanges));

        public ICommand ExportParameters => exportParametersCommand ?? (exportParametersCommand = new DelegateCommand(ExecuteExportParameters));

        public VariableListViewModel()
        {
            // Starts with no search text and every tag disabled, so the first list built is
            // unfiltered.
            MobileWorkspace.SearchText = string.Empty;
            foreach (var tag in MobileWorkspace.AvailableTags)
            {
                tag.Enabled = false;
            }
            OpenFiletersPage = new DelegateCommand(ExecuteOpenFiletersPage);

            PageTitle = ApplicaStrings.ParameterList;

            // Processing runs before the first read of VisibleParameters, which fills the list.
            MobileWorkspace.ProcessParametersOperation(null);

            FilteredParameters = MobileWorkspace.VisibleParameters.ToList();
            MobileWorkspace.VisibleParameters.ListChanged += VisibleParameters_ListChanged;
        }

        ~VariableListViewModel()
        {
            MobileWorkspace.VisibleParameters.ListChanged -= VisibleParameters_ListChanged;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Removing before adding leaves exactly one handler, even when Initialize runs again
            // on the same instance.
            MobileWorkspace.VisibleParameters.ListChanged -= VisibleParameters_ListChanged;
            MobileWorkspace.VisibleParameters.ListChanged += VisibleParameters_ListChanged;
            FilteredParameters = MobileWorkspace.VisibleParameters.ToList();
        }

        public override void Release()
        {
            MobileWorkspace.VisibleParameters.ListChanged -= VisibleParameters_ListChanged;
            base.Release();
        }

        private void ExecuteOpenFiletersPage()
        {
            IoC.Instance.Resolve<FilterViewModel>().Appear();
        }

        private void ExecuteApplyChanges()
        {
            // The changes page gets the same configuration, so it works on the same set of
            // parameters.
            var changeListViewModel = MasterPageViewModel.ChangesListViewModelFactory();
            changeListViewModel.CurrentConfiguration = CurrentConfiguration;

            changeListViewModel.Appear();
        }

        private void ExecuteExportParameters()
        {
            // Runs off the calling thread; the loading operation covers only the export itself.
            Task.Run(async () =>
            {
                string filePath = null;

                var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                await LoadingService.ExecuteOperationAsync(operation, async () =>
                {
                    filePath = await MobileWorkspace.ExportParametersList();
                });

                // A null path means the export produced no file, so an error is shown and nothing
                // is offered.
                if (filePath == null)
                {
                    await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.UnknownError, ApplicaStrings.Error, DialogMessageType.Info));
                    return;
                }

                // A short pause after the loading operation before the export popup is shown.
                await Task.Delay(500);

                var result = await IoC.Instance.Resolve<IPopupService>().ShowExport(new ExportRequest());

                // A null result means the user closed the popup without choosing.
                if (result == null)
                    return;

                var deviceName = !string.IsNullOrEmpty(MobileWorkspace.BleDeviceName) ? MobileWorkspace.BleDeviceName : "no_name";

                switch (result?.Item2)
                {
                    case ExportType.SendEmail:
                        // The default recipients come from the registry as a comma-separated list;
                        // when the key is missing, address stays null and no recipients are
                        // passed.
                        IoC.Instance.Resolve<IRegistryService>().TryGetValue("LogExportDefaultMail", out string address);

                        // For example, device "VX1", machine code "M7" and version "2.1" give
                        // "<subject> VX1 [M7 v2.1]".
                        var subject = ApplicaStrings.DataExportMailSubject + " " + deviceName + " [" + MobileWorkspace.TargetOemInfo.OV_MachineCode + " v" + MobileWorkspace.Workspace.Info?.Version + "]";

                        MobileWorkspace.SendAttachmentsViaMail(subject, new[] { filePath }, address?.Split(','));

                        break;
                    case ExportType.ShareWith:

                        ((IoC.Instance.Resolve<IDialogService>() as MobileDialogService)).SaveFile(new[] { filePath });
                        break;
                }
            });
        }

        private void VisibleParameters_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                // Changes of these kinds rebuild the list; other kinds, such as ItemChanged, leave
                // it as it is.
                case ListChangedType.Reset:
                case ListChangedType.ItemAdded:
                case ListChangedType.ItemDeleted:
                case ListChangedType.ItemMoved:
                    FilteredParameters = MobileWorkspace.VisibleParameters.ToList();
                    break;
            }
        }
    }
}
