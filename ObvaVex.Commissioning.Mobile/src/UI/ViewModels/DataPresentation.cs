/*
 * Reads a chart filter out of INI data and description files, and defines the objects that carry
 * log and chart data to the views. Setting Section on an IniDataFilter does all the reading at
 * once. It parses the type, custom and hidden flags of that section, takes the display name from
 * the local or English description file, and builds one IniDataAssociation for each log key.
 * Section must only be set on a filter built with a data file, because the parameterless
 * constructor leaves it null. TimestampGroup and TimestampGroupViewModel group log items under one
 * timestamp for list display. SerieViewModel holds one chart series with change notification.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Utils;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public partial class IniDataFilter
    {
        /// <summary>
        /// Holds one section per filter. Keys in a section are matched after lowering them, so
        /// their case does not matter.
        /// </summary>
        private readonly INIFile dataIniFile;
        /// <summary>
        /// Either description file may be null, since GetIniValue reads them only through
        /// null-conditional access.
        /// </summary>
        private readonly INIFile enDescIniFile;
        private readonly INIFile langDescIniFile;
        private string section;

        public IniDataFilter()
        {
        }

        /// <summary>
        /// Creates a filter read from the data presentation files: the data file and the english and local description files.
        /// </summary>
        public IniDataFilter(INIFile dataIniFile, INIFile enDescIniFile, INIFile langDescIniFile, string containingFolder)
        {
            this.dataIniFile = dataIniFile;
            this.enDescIniFile = enDescIniFile;
            this.langDescIniFile = langDescIniFile;
        }

        /// <summary>
        /// Gets or sets the section of the data file the filter is read from; setting it reads the filter and its logs.
        /// </summary>
        public string Section
        {
            get => section;
            set
            {
                // FilterKey always keeps the raw section name, while FilterName below may be
                // replaced by a description.
                section = FilterKey = value;
                // Parsing ignores case. A missing "type" key passes null, the parse fails, and
                // type keeps the default value of VisualizationType.
                Enum.TryParse(dataIniFile[value].FirstOrDefault(k => k.Item1.ToLower() == "type")?.Item2, true, out VisualizationType type);
                // A missing or unparsable "iscustom" or "ishidden" value leaves the flag false.
                bool.TryParse(dataIniFile[value].FirstOrDefault(k => k.Item1.ToLower() == "iscustom")?.Item2, out bool isCustom);
                bool.TryParse(dataIniFile[value].FirstOrDefault(k => k.Item1.ToLower() == "ishidden")?.Item2, out bool isHidden);
                // The extra "log" entry is written into the shared data file before the
                // associations are gathered, so the Where below includes it for LIVE filters.
                if (type == VisualizationType.LIVE)
                    dataIniFile.Add(value, "log", CommissioningStrings.Parameters);

                VisualizationType = type;
                IsCustom = isCustom;
                IsHidden = isHidden;
                // For example, section "Pressures" with the description "Pressure logs" gets
                // FilterName "Pressure logs". If neither description file has a non-blank entry,
                // FilterName is "Pressures".
                FilterName = GetIniValue(value) ?? value;
                // A key matches if it is exactly "log" or ends with ".log" after lowering, so
                // "Boiler.LOG" counts. Each matching pair gives one association, in section order.
                DataAssociation = dataIniFile[value].Where(pair => pair.Item1.ToLower().EndsWith(".log") || pair.Item1.ToLower().Equals("log"))
                                                    .Select(pair => ValidateLogCFG(pair, value, type)).ToList();
            }
        }

        /// <summary>
        /// The workspace is resolved again on every access. It is null when the registered view
        /// model is not a MobileWorkspace.
        /// </summary>
        private MobileWorkspace MobileWorkspace => IoC.Instance.Resolve<WorkspaceDesignerViewModel>() as MobileWorkspace;

        /// <summary>Gets the description of the key, from the local description file or else from the english one.</summary>
        private string GetIniValue(string key)
        {
            // Searches every section of the file and returns the first key that matches exactly,
            // with case. A blank local entry falls back to the English file.
            string value = langDescIniFile?.Source.SelectMany(s => s.Value).FirstOrDefault(f => f.Item1 == key)?.Item2;
            if (string.IsNullOrWhiteSpace(value))
                value = enDescIniFile?.Source.SelectMany(s => s.Value).FirstOrDefault(f => f.Item1 == key)?.Item2;
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        private static Dictionary<string, string> AssociateValues(Dictionary<string, string> vars, List<string> values) => LogManagementViewModel.MapWithSourceKeys(vars, values);

        /// <summary>A live variable is a parameter of the workspace, whose values are watched.</summary>
        private bool IsLiveVar(KeyValuePair<string, string> item) => MobileWorkspace?.ActiveProfile?.Parameters?.Any(p => p?.Name == item.Value) == true;

        /// <summary>
        /// Area references use the same parameter test as variables.
        /// </summary>
        private bool IsLiveAreaRef(KeyValuePair<string, string> areaRef) => IsLiveVar(areaRef);

        public bool IsCustom { get; set; }
        public bool IsHidden { get; set; }
        public string FilterKey { get; set; }
        public string FilterName { get; set; }
        public VisualizationType VisualizationType { get; set; }
        public List<IniDataAssociation> DataAssociation { get; set; }
    }

    /// <summary>
    /// Holds the settings of one log of a filter. Every dictionary starts empty, so callers can add
    /// entries without null checks.
    /// </summary>
    public class IniDataAssociation
    {
        public IniDataAssociation()
        {
        }

        public IniDataAssociation(string key, string logName)
        {
            LogName = logName;
        }

        public string LogName { get; set; }
        public string Description { get; set; }
        public Dictionary<string, string> Vars { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Labels { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Colors { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Mins { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Maxs { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> AreasRefs { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> AreasMaxs { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> AreasMins { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> AreasColors { get; set; } = new Dictionary<string, string>();
    }

    public class TimestampGroup : LogsForTimestamp
    {
        /// <summary>
        /// The first associated log decides the type and the name. An empty group gives 0 and an
        /// empty string.
        /// </summary>
        public int LogType => AssociatedLogs.FirstOrDefault()?.LogType ?? 0;
        public string LogName => AssociatedLogs.FirstOrDefault()?.LogName ?? string.Empty;
        public string LogDescription { get; set; }
    }

    /// <summary>
    /// Derives from List&lt;LogItem&gt;, so a grouped list can bind to the items directly while the
    /// header values come from the wrapped TimestampGroup.
    /// </summary>
    public class TimestampGroupViewModel : List<LogItem>
    {
        /// <summary>
        /// The timestamp is shown in local time using the shared date format.
        /// </summary>
        public string TimestampString => timestampLogSamples?.Timestamp.ToLocalTime().ToString(DateUtils.DateTimeFormat) ?? "";
        public string ElementDescription => timestampLogSamples?.LogDescription;
        public DateTime? TimeStamp => timestampLogSamples?.Timestamp;
        private TimestampGroup timestampLogSamples;

        public TimestampGroupViewModel(TimestampGroup logSamples)
        {
            // The items are copied into this list once, so logs added to the group later do not
            // appear here.
            this.AddRange(logSamples.AssociatedLogs);
            this.timestampLogSamples = logSamples;
        }
    }


    /// <summary>
    /// Holds one chart series. Every settable property goes through SetProperty of
    /// NotificableEntity.
    /// </summary>
    public class SerieViewModel : NotificableEntity
    {
        private string _name;
        public string Name { get => _name; set => SetProperty(ref _name, value); }

        private string _label;
        public string Label { get => _label; set => SetProperty(ref _label, value); }

        private List<BaseDataPresentationItem> _source;
        public List<BaseDataPresentationItem> Source { get => _source; set => SetProperty(ref _source, value); }

        private List<BaseDataPresentationItem> _source0;
        public List<BaseDataPresentationItem> Source0 { get => _source0; set => SetProperty(ref _source0, value); }

        private List<BaseDataPresentationItem> _source1;
        public List<BaseDataPresentationItem> Source1 { get => _source1; set => SetProperty(ref _source1, value); }

        private List<(DateTime, BaseDataPresentationItem, BaseDataPresentationItem)> _areaSource;
        public List<(DateTime, BaseDataPresentationItem, BaseDataPresentationItem)> AreaSource { get => _areaSource; set => SetProperty(ref _areaSource, value); }

        private double? _min;
        public double? Min { get => _min; set => SetProperty(ref _min, value); }

        private double? _max;
        public double? Max { get => _max; set => SetProperty(ref _max, value); }

        /// <summary>
        /// IsBoolean and IsInteger are computed from Source when read. Each is true if any item has
        /// the flag, and false when Source is null.
        /// </summary>
        public bool IsBoolean => Source?.Any(item => item.IsBoolean) ?? false;

        public bool IsInteger => Source?.Any(item => item.IsInteger) ?? false;

        private string _color;
        /// <summary>
        /// Returns the string "#00000000" until a color is set.
        /// </summary>
        public string Color { get => _color ?? "#00000000"; set => SetProperty(ref _color, value); }

        private string _uom;
        /// <summary>
        /// Never returns null, so bindings get an empty string when no unit is set.
        /// </summary>
        public string Uom { get => _uom ?? string.Empty; set => SetProperty(ref _uom, value); }

        private string _curve;
        public string Curve { get => _curve; set => SetProperty(ref _curve, value); }

        public SerieViewModel()
        {

        }
    }

    public class WatchValuePresentationItem : BaseDataPresentationItem
    {
        /// <summary>
        /// The date is converted to UTC before it reaches the base item. A DateTime of unspecified
        /// kind is treated as local time by ToUniversalTime.
        /// </summary>
        public WatchValuePresentationItem(DateTime date, ValueUnion? value, DataKind dataKind, UnitOfMeasure uom, Pribero.Compiler.DataModel.ISAI_VarUoMT? isai_uom)
            : base(date.ToUniversalTime(), value, dataKind, uom, isai_uom)
        {
        }
    }
}
