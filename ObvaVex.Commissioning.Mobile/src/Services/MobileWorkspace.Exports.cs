/*
 * Produces export artifacts for the workspace: CSV files of alarm and info rows, PDF reports
 * rendered from inline HTML, a combined export that is zipped and handed to the share sheet, and
 * raw reads of legacy log data from the connected device. The CSV helpers write under
 * PersonalPaths.ReportsFolder and return the written path, or null on empty input or any
 * exception. The three PDF methods build a file name from the device name, machine code, workspace
 * version, a title and a sanitized timestamp. They then fill an HTML template with HTML-encoded
 * rows and pass it to the resolved IToPdfService. ExportAll resolves which categories to include,
 * runs ApplicationUtils.ExportAll under a loading operation, and shares the resulting zip.
 */
using CsvHelper;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Commissioning.Extensions;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Modbus;
using ObvaVex.Services;
using ObvaVex.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Xml.Serialization;
using Xamarin.Essentials;
using static ObvaVex.Commissioning.Mobile.UI.ViewModels.InfoViewModel;
using ObvaVex.Commissioning.Mobile.ViewModels.PopUps;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// Columns come only from the class map: Alarm Name and Description, plus Time Start and
        /// Time Stop when hasTimestamps is true. Callers must handle null, which means the source
        /// was null or empty, or something threw while mapping, serializing or writing.
        /// </summary>
        public string CreateAlarmsCSV(IEnumerable<AlarmInfoModel> source, string fileName, bool hasTimestamps)
        {
            try
            {
                // Count() walks the whole sequence just to test for emptiness; an empty sequence
                // gives null rather than a header-only file.
                if (source == null || source.Count() == 0) return null;
                // OrderBy is deferred, so the sort runs when ToCsv enumerates; rows come out
                // oldest start time first.
                source = source.OrderBy(alarm => alarm.DateTimeStart);

                var config = ObvaVex.Utils.CsvUtils.GetDefaultConfiguration();
                config.HasHeaderRecord = true;

                // The builder chain returns the same map type after each Name call, which lets the
                // optional columns below be appended to it.
                var name = new CsvHelper.Factory().CreateClassMapBuilder<AlarmInfoModel>().Map(a => a.AlarmName).Name("Alarm Name").Map(a => a.Description).Name("Description");
                // The text forms of the start and end times are written, and they follow
                // Description in column order.
                if (hasTimestamps) name = name.Map(a => a.DateTimeStartText).Name("Time Start").Map(a => a.DateTimeEndText).Name("Time Stop");
                config.RegisterClassMap(name.Build());

                var csvData = ObvaVex.Utils.CsvUtils.ToCsv<AlarmInfoModel>(source, config);

                // fileName is combined as given, so an existing file of the same name in the
                // reports folder is overwritten by WriteAllText.
                var filePath = Path.Combine(PersonalPaths.ReportsFolder, fileName);
                // CreateDirectory does nothing if the folder exists; without it, WriteAllText
                // would throw for a missing folder and the method would return null.
                Directory.CreateDirectory(PersonalPaths.ReportsFolder);
                File.WriteAllText(filePath, csvData, System.Text.Encoding.UTF8);
                return filePath;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same flow as CreateAlarmsCSV with two fixed columns, Info Name and Value; rows keep the
        /// input order because nothing sorts them.
        /// </summary>
        public string CreateInfoCSV(IEnumerable<InfoAdapter> source, string fileName)
        {
            try
            {
                if (source == null || source.Count() == 0) return null;

                var config = ObvaVex.Utils.CsvUtils.GetDefaultConfiguration();
                config.HasHeaderRecord = true;

                var name = new CsvHelper.Factory().CreateClassMapBuilder<InfoAdapter>().Map(a => a.Name).Name("Info Name").Map(a => a.Value).Name("Value");
                config.RegisterClassMap(name.Build());

                var csvData = ObvaVex.Utils.CsvUtils.ToCsv<InfoAdapter>(source, config);

                var filePath = Path.Combine(PersonalPaths.ReportsFolder, fileName);
                Directory.CreateDirectory(PersonalPaths.ReportsFolder);
                File.WriteAllText(filePath, csvData, System.Text.Encoding.UTF8);
                return filePath;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Renders VisibleParameters into an A4 PDF with 10 mm margins and returns whatever path
        /// string the PDF service yields.
        /// </summary>
        public async Task<string> ExportParametersList()
        {
            var resources = IoC.Instance.Resolve<IResourcesDictionaryService>();
            // The BLE name falls back to "no_name" only for the file name; for example "Unit1",
            // machine code "M42" and version "1.0" give "Unit1_M42_1.0_<title>_<timestamp>.pdf".
            // The timestamp goes through RemoveInvalidCharacters before it becomes part of the
            // name.
            var fileName = PathUtils.Combine(PersonalPaths.ReportsFolder, (!string.IsNullOrEmpty(BleDeviceName) ? BleDeviceName : "no_name") + "_" + TargetOemInfo.OV_MachineCode + "_" + Workspace.Info.Version + "_" + CommissioningStrings.Parameters + "_" + ApplicationUtils.RemoveInvalidCharacters(DateTime.Now.ToString(DateUtils.DateTimeFormat)) + ".pdf");

            // Computed once and reused for headings, spans, header cells and the first column in
            // the template below.
            var fontWeight = ApplicationUtils.GetFontWeight();
            // CSS braces are doubled so the interpolated string emits literal braces, and colours
            // come from resource keys. The header shows BleDeviceName, or WelsaliaDeviceName only
            // when the BLE name is null. Each cell is HTML-encoded. The value cell appends the
            // unit with a space only when the symbol isn't blank, so "12" and "bar" give "12 bar".
            // After the rows are joined, every "16#" becomes "0x", so "16#FF" shows as "0xFF".
            var html = $@"<html>
    <head>
        <style type='text/css'>
            @font-face {{font-family: 'Roboto';src: url('Roboto-Regular.ttf')}}
            @font-face {{font-family: 'RobotoBold';src: url('Roboto-Bold.ttf')}}
            *{{font-family: 'Roboto'; color: {resources.Get("Export_TextColor")};}}
            body{{padding: 1em;background-color: {resources.Get("Export_PrimaryBackgroundColor")};}}
            h1, span{{text-align: left;font-family: 'RobotoBold';font-weight: {fontWeight};}}  
            table{{width:100%;border-spacing: 0;text-align: center;}}
            tr{{height: 3em;}}
            tr:nth-child(even){{background-color: {resources.Get("Export_SecondaryBackgroundColor")};}}
            th{{border-bottom: solid 2px {resources.Get("Export_PrimaryLineColor")};vertical-align: bottom;}}
            td{{border-bottom: solid 1px {resources.Get("Export_SecondaryLineColor")};}}
            th:nth-child(1), th:nth-child(2), td:nth-child(1), td:nth-child(2){{text-align: left;}}
            td:nth-child(1), th{{font-family: 'RobotoBold';font-weight: {fontWeight};}}
            td:nth-child(1){{width: 20%;}}
            td:nth-child(3){{width: 20%;}}
        </style>
    </head>
    <body>
        <h1>{ApplicaStrings.ParametersStateTitle}</h1>
        <p>&nbsp;</p>
        <p>{ApplicaStrings.Device}: <span>{BleDeviceName ?? WelsaliaDeviceName}</span></p>
        <p>{ApplicaStrings.DateTime}: <span>{DateTime.Now.ToString(DateUtils.DateTimeFormat)}</span></p>
        <p>&nbsp;</p>
        <table>
            <thead>
                <tr>
                    <th>{ApplicaStrings.Parameter}</th>
                    <th>{ApplicaStrings.Description}</th>
                    <th>{CommissioningStrings.Value}</th>
                </tr>
            </thead>
            <tbody>{string.Join(string.Empty, VisibleParameters.Select(p =>
                $@"<tr>
                    <td>{(HttpUtility.HtmlEncode(p?.Name ?? ""))}</td>
                    <td>{(HttpUtility.HtmlEncode(p?.Description ?? ""))}</td>
                    <td>{(HttpUtility.HtmlEncode((p?.MultistateValue) + (string.IsNullOrWhiteSpace(p?.ConvertedUoMSymbol) ? "" : " " + p?.ConvertedUoMSymbol)))}</td>
                </tr>")).Replace("'", "'").Replace("16#", "0x")}
            </tbody>
        </table>
    </body>
</html>";

            // A4 page with 10 mm margins; the path returned by the PDF service is passed straight
            // back to the caller.
            return await IoC.Instance.Resolve<IToPdfService>()?.ToPdfAsync(html, fileName, PageSize.IsoA4, PageMargin.CreateInMillimeters(10));
        }

        /// <summary>
        /// Builds a PDF table that sets each differing parameter's stored configuration value
        /// beside the device's current value. configuration.Name is null-coalesced for the file
        /// name, but configuration itself is dereferenced there.
        /// </summary>
        public async Task<string> ExportConfigurationParametersCompare(Configuration configuration)
        {
            var resources = IoC.Instance.Resolve<IResourcesDictionaryService>();
            var fileName = PathUtils.Combine(PersonalPaths.ReportsFolder, (!string.IsNullOrEmpty(BleDeviceName) ? BleDeviceName : "no_name") + "_" + TargetOemInfo.OV_MachineCode + "_" + Workspace.Info.Version + "_" + ApplicationUtils.RemoveInvalidCharacters(configuration.Name ?? string.Empty) + "_" + ApplicaStrings.ParameterCompareTitle + "_" + ApplicationUtils.RemoveInvalidCharacters(DateTime.Now.ToString(DateUtils.DateTimeFormat)) + ".pdf");
            // ShowInChildPage and CurrentConfiguration are set before UpdateChanges runs, and
            // model.Changes is read only after that call, so the rows reflect what it computed.
            var model = new ParametersCompareViewModel { ShowInChildPage = true, CurrentConfiguration = configuration };
            model.UpdateChanges(true);

            var fontWeight = ApplicationUtils.GetFontWeight();
            // Rows use Alias rather than Name. The value and unit are always joined with a space,
            // so an empty unit leaves a trailing space. When ParameterValue differs from
            // ConfigurationValue, the current-value cell gets inline style with text and
            // background colours swapped. For example, config "5", current "7" and unit "s" render
            // "5 s" plainly and "7 s" highlighted.
            var html = $@"<html>
    <head>
        <style type='text/css'>
            @font-face {{font-family: 'Roboto';src: url('Roboto-Regular.ttf')}}
            @font-face {{font-family: 'RobotoBold';src: url('Roboto-Bold.ttf')}}
            *{{font-family: 'Roboto';color: {resources.Get("Export_TextColor")};}}
            body{{padding: 1em;background-color: {resources.Get("Export_PrimaryBackgroundColor")};}}
            h1, span{{text-align: left;font-family: 'RobotoBold';font-weight: {fontWeight};}}  
            table{{width:100%;border-spacing: 0;text-align: center;}}
            tr{{height: 3em;}}
            tr:nth-child(even){{background-color: {resources.Get("Export_SecondaryBackgroundColor")};}}
            th{{border-bottom: solid 2px {resources.Get("Export_PrimaryLineColor")};vertical-align: bottom;}}
            td{{border-bottom: solid 1px {resources.Get("Export_SecondaryLineColor")};}}
            th:nth-child(1), th:nth-child(2), td:nth-child(1), td:nth-child(2){{text-align: left;}}
            td:nth-child(1), th{{font-family: 'RobotoBold';font-weight: {fontWeight};}}
            td:nth-child(1){{width: 20%;}}
            td:nth-child(3), td:nth-child(4){{width: 20%;}}
        </style>
    </head>
    <body>
        <h1>{ApplicaStrings.CompareParameters}</h1>
        <p>&nbsp;</p>
        <p>{ApplicaStrings.Device}: <span>{BleDeviceName ?? WelsaliaDeviceName}</span></p>
        <p>{ApplicaStrings.CompareConfiguration}: <span>{configuration?.Name}</span></p>
        <p>{ApplicaStrings.DateTime}: <span>{DateTime.Now.ToString(DateUtils.DateTimeFormat)}</span></p>
        <p>&nbsp;</p>
        <table>
            <thead>
                <tr>
                    <th>{ApplicaStrings.Parameter}</th>
                    <th>{ApplicaStrings.Description}</th>
                    <th>{CommissioningStrings.ExportConfigTitle}</th>
                    <th>{CommissioningStrings.ExportCurrentTitle}</th>
                </tr>
            </thead>
            <tbody>{string.Join(string.Empty, model.Changes.Select(p =>
                $@"<tr>
                    <td>{(HttpUtility.HtmlEncode(p?.Alias ?? ""))}</td>
                    <td>{(HttpUtility.HtmlEncode(p?.Description ?? ""))}</td>
                    <td>{(HttpUtility.HtmlEncode(p?.ConfigurationValue + " " + p?.Uom))}</td>
                    <td{((p?.ParameterValue != p?.ConfigurationValue) ? " style = '" + HttpUtility.HtmlEncode(string.Format("background: {0};color: {1}", resources.Get("Export_TextColor"), resources.Get("Export_PrimaryBackgroundColor"))) + "'" : "")}>{HttpUtility.HtmlEncode(p?.ParameterValue + " " + p?.Uom)}</td>
                </tr>")).Replace("'", "'").Replace("16#", "0x")}
            </tbody>
        </table>
    </body>
</html>";

            // Same PDF settings as the parameter list export.
            return await IoC.Instance.Resolve<IToPdfService>()?.ToPdfAsync(html, fileName, PageSize.IsoA4, PageMargin.CreateInMillimeters(10));
        }

        /// <summary>
        /// The caller's list is mutated: a Position row may be appended to deviceInfo before
        /// rendering, and it remains there after the call returns.
        /// </summary>
        public async Task<string> ExportDeviceInfo(IList<InfoAdapter> deviceInfo)
        {
            var resources = IoC.Instance.Resolve<IResourcesDictionaryService>();
            var fileName = PathUtils.Combine(PersonalPaths.ReportsFolder, (!string.IsNullOrEmpty(BleDeviceName) ? BleDeviceName : "no_name") + "_" + TargetOemInfo.OV_MachineCode + "_" + Workspace.Info.Version + "_" + ApplicaStrings.DeviceInfo + "_" + ApplicationUtils.RemoveInvalidCharacters(DateTime.Now.ToString(DateUtils.DateTimeFormat)) + ".pdf");

            // The share-position answer is stored in the registry service, so the question is
            // asked only while no value is stored. A "No" is cached as false and also suppresses
            // future prompts.
            IoC.Instance.Resolve<IRegistryService>().TryGetValue<bool?>("CachedExportPositionAnswer.2", out var cachedAnswer, null);
            if (cachedAnswer == null)
            {
                // Any dialog result other than Yes counts as a refusal, and that boolean is
                // persisted immediately.
                cachedAnswer = IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.SharePosition, null, DialogMessageType.QuestionImportant, DialogButton.YesNo)) == DialogResult.Yes;
                IoC.Instance.Resolve<IRegistryService>().TrySetValue("CachedExportPositionAnswer.2", cachedAnswer.Value);
            }
            if (cachedAnswer.HasValue && cachedAnswer.Value)
            {
                // The permission request is run through the dispatcher on the UI thread; if it
                // isn't granted, the export continues without a position row.
                if (await IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(async () =>
                {
                    return await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }) == PermissionStatus.Granted)
                {
                    // 5000 is passed as the timeout; the row value is latitude and longitude
                    // joined by a pipe, for example "45.1|9.2".
                    var position = await IoC.Instance.Resolve<IGeolocationService>().TryGetPositionAsync(5000);
                    var value = position.Latitude + "|" + position.Longitude;
                    deviceInfo.Add(new InfoAdapter(ApplicaStrings.Position, value));
                }
            }

            var fontWeight = ApplicationUtils.GetFontWeight();
            // Two left-aligned columns of 50% each. The same encoding and "16#" replacement as the
            // other reports are applied to the joined rows.
            var html = $@"<html>
    <head>
        <style type='text/css'>
            @font-face {{font-family: 'Roboto';src: url('Roboto-Regular.ttf')}}
            @font-face {{font-family: 'RobotoBold';src: url('Roboto-Bold.ttf')}}
            *{{font-family: 'Roboto';color: {resources.Get("Export_TextColor")};}}
            body{{padding: 1em;background-color: {resources.Get("Export_PrimaryBackgroundColor")};}}
            h1, span{{text-align: left;font-family: 'RobotoBold';font-weight: {fontWeight};}}         
            table{{width:100%;border-spacing: 0;text-align: left;}}
            tr{{height: 3em;}}
            tr:nth-child(even){{background-color: {resources.Get("Export_SecondaryBackgroundColor")};}}
            th{{border-bottom: solid 2px {resources.Get("Export_PrimaryLineColor")};vertical-align: bottom;}}
            td{{border-bottom: solid 1px {resources.Get("Export_SecondaryLineColor")};}}
            td:nth-child(1), th{{font-family: 'RobotoBold';font-weight: {fontWeight};}}
            td:nth-child(1){{width: 50%;}}
            td:nth-child(2){{width: 50%;}}
        </style>
    </head>
    <body>
        <h1>{ApplicaStrings.DeviceInfo}</h1>
        <p>&nbsp;</p>
        <p>{ApplicaStrings.Device}: <span>{BleDeviceName ?? WelsaliaDeviceName}</span></p>
        <p>{ApplicaStrings.DateTime}: <span>{DateTime.Now.ToString(DateUtils.DateTimeFormat)}</span></p>
        <p>&nbsp;</p>
        <table>
            <thead>
                <tr>
                    <th>{ApplicaStrings.Info}</th>
                    <th>{ApplicaStrings.Value}</th>
                </tr>
            </thead>
            <tbody>{string.Join(string.Empty, deviceInfo.Select(p =>
                $@"<tr>
                    <td>{(HttpUtility.HtmlEncode(p?.Name ?? ""))}</td>
                    <td>{(HttpUtility.HtmlEncode(p?.Value ?? ""))}</td>
                </tr>")).Replace("'", "'").Replace("16#", "0x")}
            </tbody>
        </table>
    </body>
</html>";

            return await IoC.Instance.Resolve<IToPdfService>()?.ToPdfAsync(html, fileName, PageSize.IsoA4, PageMargin.CreateInMillimeters(10));
        }

        /// <summary>
        /// When initialFlags is null, every category is exported and no dialog appears, even if
        /// showDialog is true. With flags, the user either edits them in a checkbox popup or they
        /// are used directly.
        /// </summary>
        public async void ExportAll(bool showDialog, Dictionary<string, bool> initialFlags = null)
        {
            var exportParametersList = true;
            var exportActiveAlarms = true;
            var exportHistoryAlarms = true;
            var exportLogs = true;
            var exportInfo = true;

            if (initialFlags != null)
            {
                Dictionary<string, bool> result = null;
                if (showDialog)
                    result = await IoC.Instance.Resolve<IPopupService>().RequestMultipleCheckbox(null, ApplicaStrings.ExportOptions, initialFlags);
                else
                    result = initialFlags;
                // A null result means the popup was dismissed without confirming, so nothing is
                // exported.
                if (result == null)
                    return;
                // Keys are the localized label strings, so initialFlags must use the same strings.
                // TryGetValue sets the flag to false when a key is missing, which drops that
                // category.
                result.TryGetValue(ApplicaStrings.ParameterList, out exportParametersList);
                result.TryGetValue(ApplicaStrings.ActiveAlarms, out exportActiveAlarms);
                result.TryGetValue(ApplicaStrings.AlarmHistory, out exportHistoryAlarms);
                result.TryGetValue(CommissioningStrings.Logs, out exportLogs);
                result.TryGetValue(ApplicaStrings.Info, out exportInfo);
                // If every category is deselected, the method returns silently without showing the
                // loading operation.
                if (!exportParametersList && !exportActiveAlarms && !exportHistoryAlarms && !exportLogs && !exportInfo)
                    return;
            }

            string zipFilePath = null;

            // The loading operation wraps the whole export; zipFilePath is captured by the lambda
            // and read after it completes.
            var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Export, 0, -1);
            await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                // Trends are never included; the other five categories follow the resolved flags.
                zipFilePath = await ApplicationUtils.ExportAll(TargetsManager, this, trends: false, parameters: exportParametersList, alarms: exportActiveAlarms, alarmsHistory: exportHistoryAlarms, logs: exportLogs, device: exportInfo);
            });

            // A null path is the only failure signal, and it shows a generic error popup instead
            // of sharing.
            if (zipFilePath == null)
            {
                await IoC.Instance.Resolve<IPopupService>().ShowMessage(new DialogMessageSettings(ApplicaStrings.UnknownError, ApplicaStrings.Error, DialogMessageType.Error, DialogButton.Ok));
                return;
            }

            // Sharing is scheduled after a 500 delay under the key nameof(ExportAll).
            // Share.RequestAsync isn't awaited, so the delayed action ends without waiting for the
            // share sheet.
            await TaskUtils.DoActionDelayed(500, () =>
            {
                var file = new ShareFile(zipFilePath);
                Share.RequestAsync(new ShareFileRequest
                {
                    Title = ApplicaStrings.Export,
                    File = file
                });
            }, nameof(ExportAll));
        }

        /// <summary>
        /// Reads size bytes starting at offset from the current slave address, passing 1000 and the
        /// optional progress values through to ReadLog. On success it returns (null, data). A null
        /// read gives (CommunicationError, null), and any exception gives (LogFileError, null). In
        /// the default unchecked context, offset or size above int.MaxValue become negative after
        /// the cast.
        /// </summary>
        private (string Error, byte[] Contents) HandleReadLegacyLogData(uint offset, uint size, LoadingOperation operation = null, long operationOffset = 0, long operationTot = 0, CancellationToken token = default)
        {
            try
            {
                var logData = LegacyManager.ReadLog((int)size, (int)offset, CurrentSlaveIdResponse.SlaveAddress, 1000, operation, operationOffset, operationTot, token);
                return (logData == null ? ApplicaStrings.CommunicationError : null, logData);
            }
            catch (Exception)
            {
                return (ApplicaStrings.LogFileError, null);
            }
        }

        /// <summary>
        /// Same contract as HandleReadLegacyLogData, except it passes 3000 instead of 1000 and
        /// requires the progress and cancellation arguments.
        /// </summary>
        public (string Error, byte[] Contents) HandleReadLegacyAlarmsLogData(uint offset, uint size, LoadingOperation operation, long operationOffset, long operationTot, CancellationToken token)
        {
            try
            {
                var logData = LegacyManager.ReadLog((int)size, (int)offset, CurrentSlaveIdResponse.SlaveAddress, 3000, operation, operationOffset, operationTot, token);
                return (logData == null ? ApplicaStrings.CommunicationError : null, logData);
            }
            catch (Exception)
            {
                return (ApplicaStrings.LogFileError, null);
            }
        }
    }
}
