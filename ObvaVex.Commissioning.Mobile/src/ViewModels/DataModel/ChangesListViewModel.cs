using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.Services;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    /// <summary>
    /// Page that lists the values changed while the device is not connected, before they are written: to the device
    /// through NFC, or to the configuration being edited.
    /// </summary>
    public class ChangesListViewModel : BaseMobileNavigableViewModel
    {
        #region Internal class
        /// <summary>A changed value: the name of its parameter and the value with its unit.</summary>
        public class ChangeAdapter
        {
            public string Alias { get; }
            public string Value { get; }
            public ChangeAdapter(string alias, string value)
            {
                Alias = alias;
                Value = value;
            }
        }
        #endregion

        #region Fields
        private ICommand write;
        #endregion

        #region Properties
        /// <summary>Gets the NFC manager, whose actions the page holds back while it is shown.</summary>
        public BaseNFCManager BaseNFCManager => NFCManager;

        /// <summary>Gets or sets the configuration being edited (null when the changes go to the device).</summary>
        public Configuration CurrentConfiguration { get; set; }

        /// <summary>Gets the changed parameters of the active profile (as the configuration being edited holds them, if any).</summary>
        private IEnumerable<BusinessModels.Parameter> ChangedParameters => CurrentConfiguration == null
            ? MobileWorkspace.ActiveProfile.Parameters.Select(p => p.Parameter).Where(p => p != null && p.IsModified && p.Watch != null)
            : MobileWorkspace.ActiveProfile.Parameters.Where(p => CurrentConfiguration.Parameters.ContainsKey(p.Name)).Select(CurrentConfiguration.GetParameter)
                .Where(p => p.Value != CurrentConfiguration.Parameters[p.Name]);

        /// <summary>Gets the changes to write.</summary>
        public List<ChangeAdapter> Changes => ChangedParameters.Select(p => new ChangeAdapter(p.Name, $"{p.MultistateValue} {p.ConvertedUoMSymbol}".Trim())).ToList();

        /// <summary>Gets the command that writes the changes.</summary>
        public ICommand Write => write ?? (write = new DelegateCommand(ExecuteWrite));
        #endregion

        #region Construction
        public ChangesListViewModel()
        {
            PageTitle = ApplicaStrings.Write;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Writes the changes: into the configuration being edited, which is saved, or else to the device through NFC.
        /// </summary>
        private void ExecuteWrite()
        {
            if (CurrentConfiguration == null)
            {
                NfcPopupViewModel nfcPopupViewModel = IoC.Instance.Resolve<NfcPopupViewModel>();
                nfcPopupViewModel.Title = ApplicaStrings.ApproachNFCToWrite;
                nfcPopupViewModel.NfcRequest = NfcRequest.Write;
                nfcPopupViewModel.Appear();
                return;
            }

            foreach (var parameter in ChangedParameters.ToList())
                CurrentConfiguration.SetValue(parameter.Name, parameter.Value);
            bool saved = MobileWorkspace.SaveLocalConfiguration(CurrentConfiguration) != null;
            OnPropertyChanged(nameof(Changes));
            DialogService.ShowMessageAsync(new DialogMessageSettings(saved ? ApplicaStrings.Saved : ApplicaStrings.SavingFailed, null, DialogMessageType.Warning, DialogButton.OK), 2000);
        }
        #endregion
    }
}
