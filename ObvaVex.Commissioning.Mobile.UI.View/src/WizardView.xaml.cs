/*
 * Runs the actions attached to a wizard element when the user taps it. ItemSelected takes the
 * WizardElementAdapter from the tapped element's binding context and passes it to ExecuteActions.
 * ExecuteActions works on a background task and splits the actions into four groups, run in a
 * fixed order: device and configuration actions under a loading operation, then document and
 * browser links, then sharing an exported file, then opening another wizard page. One error string
 * and the exported file path are shared across the groups. The first error is shown in a popup,
 * stops its group and skips every later group. ExportDocument carries out the share option the
 * user picks for the exported file.
 */
using Pribero.Compiler.DataModel;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OpenFileRequest = Xamarin.Essentials.OpenFileRequest;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class WizardView : BaseClasses.InitContentPage
    {
        #region Properties
        /// <summary>
        /// The binding context is cast on each access, so any binding context other than a
        /// WizardViewModel throws InvalidCastException. Every action below reaches its services and
        /// workspace through this property.
        /// </summary>
        private WizardViewModel ViewModel => (WizardViewModel)BindingContext;
        #endregion

        #region Constructor
        public WizardView()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
        private void ItemSelected(object sender, EventArgs e)
        {
            // Only elements bound to a wizard element adapter with a non-null action array trigger
            // anything, and other taps are ignored. Because ExecuteActions is async void, this
            // handler returns before the actions finish.
            if ((sender as VisualElement)?.BindingContext is ViewModels.WizardViewModel.WizardElementAdapter adapter)
                if (adapter.Element?.Actions != null)
                    ExecuteActions(adapter);
        }
        /// <summary>
        /// Each case catches its own exceptions and turns them into the shared error message, so
        /// failures show as popups and do not escape this async void method.
        /// </summary>
        private async void ExecuteActions(ViewModels.WizardViewModel.WizardElementAdapter adapter)
        {
            if (adapter?.Element?.Actions == null || adapter.Element.Actions.Length == 0) return;
            
            // The whole sequence runs off the UI thread, and all UI work inside it goes through
            // the popup and dispatcher services.
            await Task.Run(async () =>
            {
                // Export actions are not excluded here, so they appear both in this list and in
                // saveConfigurationAction. The first pass produces the file and the later pass
                // shares it.
                var normalActions = adapter.Element.Actions.Where(a => a.Type != ActionType.Doc && a.Type != ActionType.Browser && a.Type != ActionType.ViewPage).ToList();
                var websiteActions = adapter.Element.Actions.Where(a => a.Type == ActionType.Doc || a.Type == ActionType.Browser).ToList();
                var viewPageAction = adapter.Element.Actions.Where(a => a.Type == ActionType.ViewPage).ToList();
                var saveConfigurationAction = adapter.Element.Actions.Where(a => a.Type == ActionType.Export).ToList();
                // error is shared by all four groups and by the NFC cancel callback. path is set
                // by an Export action in the first pass and read by the share pass.
                string error = null;
                string path = null;

                if (normalActions.Count > 0)
                {
                    // The operation is not cancelable and shows no progress value.
                    // ApplyConfiguration rewrites its Message while it runs.
                    var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading) { Cancelable = false, Indeterminate = true };
                    await ViewModel.LoadingService.ExecuteOperationAsync(operation, async () =>
                    {
                        foreach (var action in normalActions)
                        {
                            switch (action.Type)
                            {
                                case ActionType.Configuration:
                                    try
                                    {
                                        string fileName = action.Value;

                                        // A blank Value makes the user type a name. The dialog is
                                        // prefilled with a generated default name, shown selected.
                                        if (string.IsNullOrWhiteSpace(fileName))
                                            fileName = ViewModel.DialogService.RequestInput(new DialogInputSettings(string.Format(ApplicaStrings.InsertConfigurationName, CommissioningStrings.Configuration.ToLower()), string.Format(ApplicaStrings.SaveConfiguration, CommissioningStrings.Configuration.ToLower()), DialogInputType.Normal, ApplicaStrings.Name) { DefaultValue = ViewModel.MobileWorkspace.GenerateDefaultConfigurationName(), IsTextSelected = true });

                                        // A null name returns from the operation delegate, so this
                                        // action and every remaining normal action are skipped
                                        // with no error, and the later groups still run. A name
                                        // with an extension or a directory part is rejected:
                                        // "plant.cfg" reduces to "plant" and "a/b" reduces to "b",
                                        // so neither matches itself.
                                        if (fileName == null) return;
                                        else if (string.IsNullOrWhiteSpace(fileName) || fileName != Path.GetFileNameWithoutExtension(fileName))
                                        {
                                            error = string.Format(ApplicaStrings.InvalidConfigurationName, CommissioningStrings.Configuration.ToLower());
                                            // A break inside a case leaves only the switch, not
                                            // the foreach. The error check after the switch is
                                            // what ends the loop.
                                            break;
                                        }
                                        else
                                        {
                                            // The silent save reports failure only through its
                                            // return value, and false becomes the generic saving
                                            // error.
                                            if (!ViewModel.MobileWorkspace.SaveCloudConfigurationSilent(fileName))
                                            {
                                                error = ApplicaStrings.SavingFailed;
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        error = ex.Message;
                                        break;
                                    }
                                    break;
                                case ActionType.ApplyConfiguration:
                                    try
                                    {
                                        // action.Value is a file name relative to the wizard
                                        // folder, and the loaded data is bound to the current
                                        // workspace.
                                        Configuration configuration = new Configuration(SecuredData<ConfigurationData>.Load(PathUtils.Combine(ViewModel.MobileWorkspace.Paths.WizardFolder, action.Value)), ViewModel.MobileWorkspace.Workspace);
                                        // The text of the loading dialog already on screen is
                                        // updated before applying starts. The same operation is
                                        // also passed to ApplyConfiguration.
                                        operation.Message = string.Format(ApplicaStrings.ApplyingConfiguration, CommissioningStrings.Configuration.ToLower());
                                        await ViewModel.MobileWorkspace.ApplyConfiguration(configuration, operation);
                                    }
                                    catch (Exception ex)
                                    {
                                        error = ex.Message;
                                        break;
                                    }
                                    break;
                                case ActionType.Write:
                                case ActionType.Parameter:
                                    try
                                    {
                                        // Parameters are matched by exact name. A missing
                                        // parameter, or a null anywhere along the chain, ends in
                                        // the unable-to-get error.
                                        Parameter param = ViewModel?.MobileWorkspace?.Workspace?.Parameters?.FirstOrDefault(p => p.Name == action.Param);

                                        if (param == null)
                                        {
                                            error = string.Format(CommissioningStrings.UnableToGetParameter_0, action.Param);
                                            break;
                                        }

                                        // When Value is given it is parsed and written directly.
                                        // When Value is blank, the user edits the parameter in a
                                        // popup instead.
                                        if (!string.IsNullOrWhiteSpace(action.Value))
                                        {
                                            error = param.ParseAndConvertValue(action.Value, true, out ValueUnion value);

                                            if (string.IsNullOrWhiteSpace(error))
                                            {
                                                // When the connection is down, the new value is
                                                // stored locally first, and the write through Watch
                                                // is still attempted.
                                                if (!ViewModel.MobileWorkspace.IsConnectionAlive)
                                                    param.ValueUnion = value;

                                                if (!param.Watch.Write(value))
                                                    error = string.Format(CommissioningStrings.UnableToSetParameter_0, action.Param);
                                            }
                                            // The OR-assignment can only set the flag. It is
                                            // raised while offline and left as it was while
                                            // online, so an earlier offline mark survives a later
                                            // online write.
                                            param.IsModified |= !ViewModel.MobileWorkspace.IsConnectionAlive;
                                        }
                                        else
                                        {
                                            await IoC.Instance.Resolve<IPopupService>().EditParam(param);
                                        }

                                        // The value is read back even when parsing or writing
                                        // failed. The adapter then shows what the parameter
                                        // actually holds, not what was requested.
                                        if (param.Watch.Read(out ValueUnion parameterValue))
                                        {
                                            param.ValueUnion = parameterValue;
                                            adapter.OnPropertyChanged("ParameterValue");
                                        }
                                        param = null;
                                    }
                                    catch (Exception ex)
                                    {
                                        error = ex.Message;
                                        break;
                                    }
                                    break;
                                case ActionType.Export:
                                    try
                                    {
                                        // The returned file path is kept for the share pass, which
                                        // runs after this loop.
                                        path = await (ViewModel?.MobileWorkspace?.ExportParametersList());
                                    }
                                    catch (Exception ex)
                                    {
                                        error = ex.Message;
                                        break;
                                    }
                                    break;
                                case ActionType.SaveConfiguration:
                                    try
                                    {
                                        // When Param is blank, the wizard's global status
                                        // parameter is used. When Value is blank, the text of
                                        // false ("False") is used. So a bare SaveConfiguration
                                        // action writes False to the status parameter.
                                        string parameterName = string.IsNullOrWhiteSpace(action.Param) ? ViewModel?.MobileWorkspace?.Wizard?.Global?.WizardStatus : action.Param;
                                        string parameterValue = !string.IsNullOrWhiteSpace(action.Value) ? action.Value : false.ToString();
                                        Parameter param = ViewModel?.MobileWorkspace?.Workspace?.Parameters?.FirstOrDefault(p => p.Name == parameterName);

                                        if (param == null)
                                        {
                                            error = string.Format(CommissioningStrings.UnableToGetParameter_0, parameterName);
                                        }
                                        else
                                        {
                                            error = param.ParseAndConvertValue(parameterValue, false, out ValueUnion value);

                                            if (string.IsNullOrWhiteSpace(error))
                                            {
                                                if (!ViewModel.MobileWorkspace.IsConnectionAlive)
                                                    param.ValueUnion = value;
                                                if (!param.Watch.Write(value))
                                                    error = string.Format(CommissioningStrings.UnableToSetParameter_0, parameterName);
                                            }
                                            param.IsModified |= !ViewModel.MobileWorkspace.IsConnectionAlive;
                                        }

                                        // The read-back is skipped only when no parameter was
                                        // found.
                                        if (param != null && param.Watch.Read(out ValueUnion pValue))
                                        {
                                            param.ValueUnion = pValue;
                                            adapter.OnPropertyChanged("ParameterValue");
                                        }
                                        // When offline, the pending values are written over NFC.
                                        // This loop blocks on the reset event until the modal
                                        // either completes or is cancelled.
                                        if (!ViewModel.MobileWorkspace.IsConnectionAlive)
                                        {
                                            NfcPopupViewModel nfcModal = IoC.Instance.Resolve<NfcPopupViewModel>();
                                            System.Threading.ManualResetEvent manualResetEvent = new System.Threading.ManualResetEvent(false);

                                            // Cancelling restores every modified parameter of the
                                            // active profile to its saved value and clears its
                                            // flag. It also sets an error, which stops the jump to
                                            // the home page below.
                                            nfcModal.CancelAction = () =>
                                            {
                                                foreach (var p in ViewModel.MobileWorkspace.ActiveProfile.Parameters.Select(linked => linked.Parameter).Where(parameter => parameter != null && parameter.IsModified))
                                                {
                                                    p.ValueUnion = p.SavedValue;
                                                    p.IsModified = false;
                                                }
                                                error = ApplicaStrings.UnableToCompleteOperation;
                                                manualResetEvent.Set();
                                            };
                                            // Completion keeps the new values and only clears the
                                            // modified flags.
                                            EventHandler operationCompleted = (sender, e) =>
                                            {
                                                foreach (var p in ViewModel.MobileWorkspace.ActiveProfile.Parameters.Select(linked => linked.Parameter).Where(parameter => parameter != null && parameter.IsModified))
                                                {
                                                    p.IsModified = false;
                                                }
                                                manualResetEvent.Set();
                                            };
                                            // The handler is attached only for this wait and
                                            // removed right after it, so a later NFC operation
                                            // does not run it again.
                                            nfcModal.OperationCompleted += operationCompleted;
                                            nfcModal.Title = ApplicaStrings.ApproachNFCToWrite;
                                            nfcModal.NfcRequest = NfcRequest.Write;
                                            // The progress overlay is hidden while the NFC modal
                                            // is shown and is shown again with the same operation
                                            // afterwards.
                                            IoC.Instance.Resolve<IPopupService>()?.HideProgress();
                                            nfcModal.Appear();
                                            await manualResetEvent.WaitOneAsync();
                                            nfcModal.OperationCompleted -= operationCompleted;
                                            IoC.Instance.Resolve<IPopupService>()?.ShowProgress(operation);
                                        }
                                        // The home page appears only if parsing, writing and the
                                        // NFC step all left no error.
                                        if(string.IsNullOrWhiteSpace(error))
                                            MasterPageViewModel.HomeViewModelFactory()?.Appear();
                                    }
                                    catch (Exception ex)
                                    {
                                        error = ex.Message;
                                    }
                                    break;
                                default:
                                    break;
                            }

                            // The first error is shown while the loading operation is still
                            // running and stops the remaining normal actions. Because error stays
                            // set, every later group is skipped as well.
                            if (!string.IsNullOrWhiteSpace(error))
                            {
                                await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(error, DialogMessageType.Info));
                                break;
                            }
                        }
                    });
                    // Waits 300 ms after the loading operation ends before any later group runs.
                    await Task.Delay(300);
                }

                // Link actions run only when the first pass ended without an error, and they stop
                // at the first failure.
                if (websiteActions.Count > 0 && string.IsNullOrWhiteSpace(error))
                {
                    foreach (var action in websiteActions)
                    {
                        switch (action.Type)
                        {
                            case ActionType.Doc:
                                try
                                {
                                    // Doc values are paths relative to the wizard folder, and a
                                    // null combined path becomes an empty path.
                                    string pathDoc = PathUtils.Combine(ViewModel.MobileWorkspace.Paths.WizardFolder, action.Value) ?? "";
                                    // Launcher and Browser calls are sent to the UI thread because
                                    // this code runs on a background task.
                                    await IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() => Launcher.OpenAsync(new OpenFileRequest() { File = new ReadOnlyFile(pathDoc) }));
                                }
                                catch (Exception ex)
                                {
                                    error = ex.Message;
                                }
                                break;
                            case ActionType.Browser:
                                try
                                {
                                    await IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() => Browser.OpenAsync(action.Value));
                                }
                                catch (Exception ex)
                                {
                                    error = ex.Message;
                                }
                                break;
                            default:
                                break;
                        }
                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(error, DialogMessageType.Info));
                            break;
                        }
                    }
                }

                // This pass depends on path from the first pass. When several Export actions
                // exist, they all share the path from the last one that ran.
                if (saveConfigurationAction.Count > 0 && string.IsNullOrWhiteSpace(error))
                {
                    foreach (var action in saveConfigurationAction)
                    {
                        if (action.Type == ActionType.Export)
                        {
                            try
                            {
                                // A null path, left when the export returned nothing, makes
                                // File.Exists return false and produces the file-not-found
                                // message.
                                if (!File.Exists(path))
                                {
                                    error = ApplicaStrings.FileNotFound;
                                }
                                else
                                {
                                    // A result without a value means no share option was picked,
                                    // and nothing happens. Otherwise Item2 holds the chosen export
                                    // type.
                                    var result = await IoC.Instance.Resolve<IPopupService>().ShowExport(new ExportRequest());
                                    if (result.HasValue)
                                        ExportDocument(result.Value.Item2, path);
                                }
                            }
                            catch (Exception ex)
                            {
                                error = ex.Message;
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(error, DialogMessageType.Info));
                            break;
                        }
                    }
                }

                // Page navigation runs last, so it happens only after every earlier group finished
                // without an error.
                if (viewPageAction.Count > 0 && string.IsNullOrWhiteSpace(error))
                {
                    foreach (var action in viewPageAction)
                    {
                        if (action.Type == ActionType.ViewPage)
                        {
                            try
                            {
                                // Each ViewPage action creates its own wizard model, with
                                // ShowInChildPage turned off, loads the page named by Value, and
                                // shows it.
                                var wizard = new WizardViewModel { ShowInChildPage = false };
                                wizard.LoadPage(action.Value);
                                wizard.Appear();
                            }
                            catch (Exception ex)
                            {
                                error = ex.Message;
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(error, DialogMessageType.Info));
                            break;
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Shares the exported file according to the chosen type. SendEmail passes the file name
        /// without its extension, with the file as the only attachment. ShareWith hands the file to
        /// the mobile dialog service's SaveFile. Any other type does nothing.
        /// </summary>
        private void ExportDocument(ExportType type, string path)
        {
            switch (type)
            {
                case ExportType.SendEmail:
                    IoC.Instance.Resolve<MobileWorkspace>().SendAttachmentsViaMail(Path.GetFileNameWithoutExtension(path), new string[] { path }, null, null);
                    break;
                case ExportType.ShareWith:
                    (IoC.Instance.Resolve<IDialogService>() as MobileDialogService).SaveFile(new string[] { path });
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
