using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.ViewModels.Settings;
using ObvaVex.Commissioning.Services.DataModel;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Extensions;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class IniDataFilter
    {
        public bool IsCustom { get; set; }
        public bool IsHidden { get; set; }
        public string FilterKey { get; set; }
        public string FilterName { get; set; }
        public VisualizationType VisualizationType { get; set; }
        public List<IniDataAssociation> DataAssociation { get; set; }
    }

    public class IniDataAssociation
    {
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
        public int LogType => AssociatedLogs.FirstOrDefault()?.LogType ?? 0;
        public string LogName => AssociatedLogs.FirstOrDefault()?.LogName ?? string.Empty;
        public string LogDescription { get; set; }
    }

    public class TimestampGroupViewModel : List<LogItem>
    {
        public string TimestampString => timestampLogSamples?.Timestamp.ToLocalTime().ToString(DateUtils.DateTimeFormat) ?? "";
        public string ElementDescription => timestampLogSamples?.LogDescription;
        public DateTime? TimeStamp => timestampLogSamples?.Timestamp;
        private TimestampGroup timestampLogSamples;

        public TimestampGroupViewModel(TimestampGroup logSamples)
        {
            this.AddRange(logSamples.AssociatedLogs);
            this.timestampLogSamples = logSamples;
        }
    }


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

        public bool IsBoolean => Source?.Any(item => item.IsBoolean) ?? false;

        public bool IsInteger => Source?.Any(item => item.IsInteger) ?? false;

        private string _color;
        public string Color { get => _color ?? "#00000000"; set => SetProperty(ref _color, value); }

        private string _uom;
        public string Uom { get => _uom ?? string.Empty; set => SetProperty(ref _uom, value); }

        private string _curve;
        public string Curve { get => _curve; set => SetProperty(ref _curve, value); }

        public SerieViewModel()
        {

        }
    }

    public class WatchValuePresentationItem : BaseDataPresentationItem
    {
        public WatchValuePresentationItem(DateTime date, ValueUnion? value, DataKind dataKind, UnitOfMeasure uom, Pribero.Compiler.DataModel.ISAI_VarUoMT? isai_uom)
            : base(date.ToUniversalTime(), value, dataKind, uom, isai_uom)
        {
        }
    }
}
