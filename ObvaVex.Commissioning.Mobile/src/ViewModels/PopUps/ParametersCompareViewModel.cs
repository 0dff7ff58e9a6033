/*
 * Backs a page that compares the parameter values stored in a configuration with the values of the
 * active profile, and exports that comparison. Changes reflects CurrentConfiguration only after
 * UpdateChanges runs; it rebuilds the rows, formatting both values the same way so the comparison
 * is on displayed text. The Export command runs on a background task, refuses while parameters are
 * still loading or have unapplied changes, asks the workspace to write the comparison file, then
 * lets the user mail or share it.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services;
using ObvaVex.Targeting;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.Commissioning;
using static ObvaVex.IoC;
using System;
using ObvaVex.Commissioning.Mobile.Resources;
using System.IO;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using Xamarin.Essentials;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.ViewModels.PopUps
{
    public class ParametersCompareViewModel : BaseMobileNavigableViewModel
    {
        #region Fields
        private List<ChangeAdapter> changes;
        private Configuration currentConfiguration;
        private ConversionService conversionService;
        #endregion

        #region Paramenter	Campo parametro	Valore parametro	Valore configurazione	Descrizione	UOM
        #region internal class
        /// <summary>
        /// One row of the comparison: parameter name, value on the device, value in the
        /// configuration, description and unit symbol, all already formatted as text.
        /// </summary>
        public class ChangeAdapter
        {
            public string Alias { get; }
            public string ParameterValue { get; }
            public string ConfigurationValue { get; }
            public string Description { get; }
            public string Uom { get; }
            public ChangeAdapter(string alias, string parameterValue, string configurationValue, string description, string uom)
            {
                Alias = alias;
                ParameterValue = parameterValue;
                ConfigurationValue = configurationValue;
                Description = description;
                Uom = uom;
            }
        }
        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// Created on first read and reused; UpdateChanges clears and refills this same list, which
        /// raises no property change of its own.
        /// </summary>
        public List<ChangeAdapter> Changes => changes ?? (changes = new List<ChangeAdapter>());
        public Configuration CurrentConfiguration
        {
            get => currentConfiguration;
            // Plain setter without change notification; Changes is not updated until UpdateChanges
            // runs.
            set => currentConfiguration = value;
        }
        private ConversionService ConversionService => conversionService ?? (conversionService = IoC.Instance.Resolve<ConversionService>());

        #region Commands

        private ICommand ExportCommand;
        public ICommand Export => ExportCommand ?? (ExportCommand = new DelegateCommand(ExecuteExport));
        #endregion
        #endregion

        #region Construction
        public ParametersCompareViewModel()
        {
            PageTitle = ApplicaStrings.ParameterCompareTitle;
        }
       
        #endregion

        /// <summary>
        /// Fills <see cref="Changes"/> with the parameters of <see cref="CurrentConfiguration"/>, their values in the unit of the
        /// conversion zone: all of them, or only the ones whose value on the device differs from the configuration.
        /// </summary>
        /// <param name="all">True to list also the parameters whose value equals the configuration.</param>
        public void UpdateChanges(bool all)
        {
            Changes.Clear();
            // A null configuration or a null parameter set leaves Changes empty.
            foreach (var configurationValue in CurrentConfiguration?.Parameters ?? new Dictionary<string, string>())
            {
                var parameter = MobileWorkspace?.ActiveProfile?.Parameters?.FirstOrDefault(p => p.Name == configurationValue.Key);
                // Configuration entries naming a parameter the active profile lacks are skipped.
                if (parameter == null)
                    continue;

                UnitOfMeasure uom = UnitOfMeasure.Parse(parameter.UoMSymbol);
                string parameterValue = ToDisplayText(parameter.Value, parameter.DataKind, uom);
                // The configuration value is parsed with the profile parameter's data kind and
                // unit, so both sides go through the same conversion before the text comparison.
                string value = ToDisplayText(configurationValue.Value, parameter.DataKind, uom);
                if (all || parameterValue != value)
                    Changes.Add(new ChangeAdapter(parameter.Name, parameterValue, value, parameter.Description, ConversionService.GetSymbol(uom)));
            }
        }

        /// <summary>
        /// A blank result from TryParseValue means the text parsed: the value is converted to the
        /// target unit and formatted for its data kind. Any other result keeps the original text,
        /// so unparsable values are shown and compared as stored.
        /// </summary>
        private string ToDisplayText(string text, DataKind dataKind, UnitOfMeasure uom) =>
            string.IsNullOrWhiteSpace(DataTypeConverter.TryParseValue(text, dataKind, out ValueUnion value))
                ? ConversionService.ConvertValueFrom(value, dataKind, uom).ToText(dataKind)
                : text;

        private void ExecuteExport()
        {
            Task.Run(async () =>
            {
                // Refused until the workspace reports that its first monitoring has completed.
                if (!MobileWorkspace.FirstMonitoringCompleted)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.InitializingParameters, DialogMessageType.Question, DialogButton.OK));
                    return;
                }
                // Modified parameters that are being watched count as unapplied changes; any one
                // of them blocks the export until the user applies or reverts it.
                var list = MobileWorkspace.ActiveProfile.Parameters.Where(
                            (parameter) => parameter.IsModified && parameter.Watch != null).ToList();
                var count= list.Count();
               
                if (count > 0)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.UnableToCompleteOperation + Environment.NewLine + ApplicaStrings.PleaseApplyOrRevertChanges, null, DialogMessageType.Question, DialogButton.OK));
                    return;
                }
                string fileName = null;

                var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading);
                await LoadingService.ExecuteOperationAsync(
                  operation,
                    async () => fileName = await MobileWorkspace?.ExportConfigurationParametersCompare(CurrentConfiguration));
                     
                await Task.Delay(500);
                // A null file name is reported as an unknown error; an empty or blank one passes
                // here but skips the export at the check below.
                if (fileName == null)
                {
                    await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.UnknownError, ApplicaStrings.Error, DialogMessageType.Error, DialogButton.OK));
                    return;
                }
                
                var result = await IoC.Instance.Resolve<IPopupService>()
                    .ShowExport(new ExportRequest());
                // A null result sends nothing; otherwise its second item picks the export type.
                if (!string.IsNullOrWhiteSpace(fileName) && result != null)
                {
                    ExportDocument(result.Value.Item2, fileName);
                }

            });
        }
        private void ExportDocument(ExportType type, string path)
        {
            // Only the two handled types act and any other export type does nothing; email passes
            // the file name without extension and the file as the only attachment.
            switch (type)
            {
                case ExportType.SendEmail:
                    IoC.Instance.Resolve<MobileWorkspace>().SendAttachmentsViaMail(Path.GetFileNameWithoutExtension(path), new[] { path });
                    break;
                case ExportType.ShareWith:
                    (IoC.Instance.Resolve<IDialogService>() as MobileDialogService)
                        .SaveFile(new[] { path });
                    break;
            }
        }
   
    }

}
