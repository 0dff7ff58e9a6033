using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components.Entities;
using ObvaVex.Targeting;
using Pribero.Compiler.DataModel;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Category of parameters
    /// </summary>
    public class Tag
    {
        public Tag(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Indicates whether only the parameters of the enabled tags are shown
        /// </summary>
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Parameter of a workspace: its definition, its current value (text and <see cref="ValueUnion"/>) kept up to date by its <see cref="Watch"/>, and its value in the active configuration
    /// </summary>
    public class Parameter : NotificableEntity
    {
        #region Fields

        private string value;
        private ValueUnion? valueUnion;
        private string configurationValue;
        private string description;
        private Watch watch;
        private bool isModified;

        #endregion

        public Parameter(ParameterData data)
        {
            this.Data = data;
            this.DataValue = new DataValue(this);
            this.value = data.Value;
            this.Tag = data.Tags.FirstOrDefault();
            this.Min = Limit(data.Min, data.DataKind);
            this.Max = Limit(data.Max, data.DataKind);
        }

        /// <summary>
        /// Creates the parameter of the device from its commissioning info, with its state saved in a mobile workspace file
        /// </summary>
        public Parameter(ParameterInfo info, bool ignore, bool visible, string lastAppliedValue, string lastSentValue)
            : this(Pribero.Compiler.Helpers.WorkspaceConverter.ToParameterData(info))
        {
            this.Ignore = ignore;
            this.Visible = visible;
            this.LastAppliedValue = lastAppliedValue;
            this.LastSentValue = lastSentValue;
        }

        #region Properties

        /// <summary>
        /// Definition of the parameter
        /// </summary>
        public ParameterData Data { get; }

        public string Name => this.Data.Name;

        /// <summary>
        /// Value as the workspace files keep it, with the place of the parameter in the advanced logger
        /// </summary>
        public DataValue DataValue { get; }

        public DataKind DataKind => this.Data.DataKind;

        public string DefaultValue => this.Data.DefaultValue;

        public bool ReadOnly => this.Data.ReadOnly;

        /// <summary>
        /// Name of the parameter that shows this one when true
        /// </summary>
        public string Visibility => this.Data.Visibility;

        /// <summary>
        /// Lower limit of the value: the parameter the definition names, or a constant parameter of the value it gives; null when none
        /// </summary>
        public Parameter Min { get; set; }

        /// <summary>
        /// Upper limit of the value, as <see cref="Min"/>
        /// </summary>
        public Parameter Max { get; set; }

        /// <summary>
        /// Range of the value as "min..max", null when it has no limits
        /// </summary>
        public string Limits => this.Min == null && this.Max == null ? null : $"{this.Min?.Value}..{this.Max?.Value}";

        /// <summary>
        /// The parameter named by <see cref="Visibility"/>
        /// </summary>
        public Parameter VisibilityParameter { get; set; }

        public virtual IEnumerable<ParameterAttributes> Attributes => this.Data.Attributes;

        public virtual List<Tag> Tags { get; } = new List<Tag>();

        /// <summary>
        /// Main category of the parameter (its first tag)
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Indicates whether the parameter is left out when the workspace is saved
        /// </summary>
        public bool Ignore { get; set; }

        #region Saved state (kept in Data)

        public bool Visible
        {
            get => this.Data.Visible;
            set => this.Data.Visible = value;
        }

        public bool NoValue
        {
            get => this.Data.NoValue;
            set => this.Data.NoValue = value;
        }

        public bool Capture
        {
            get => this.Data.Capture;
            set => this.Data.Capture = value;
        }

        public bool Changed
        {
            get => this.Data.Changed;
            set => this.Data.Changed = value;
        }

        /// <summary>
        /// Last value applied with a configuration
        /// </summary>
        public string LastAppliedValue
        {
            get => this.Data.LastAppliedValue;
            set => this.Data.LastAppliedValue = value;
        }

        /// <summary>
        /// Last value written to the device
        /// </summary>
        public string LastSentValue
        {
            get => this.Data.LastSentValue;
            set => this.Data.LastSentValue = value;
        }

        #endregion

        /// <summary>
        /// Name, description and help the user gave to the parameter, null when none
        /// </summary>
        public ObvaVex.Targeting.DataLogs.AlarmDataLog.CustomParameter Custom { get; set; }

        /// <summary>
        /// Unit of measure of the value as a Pribero ISAI_VarUoMT value, null when the parameter uses <see cref="UoMSymbol"/>
        /// </summary>
        public long? ISAI_UoM { get; set; }

        /// <summary>
        /// Description in the active language
        /// </summary>
        public string Description
        {
            get => this.description ?? this.Data.Description;
            set => this.SetProperty(ref this.description, value);
        }

        /// <summary>
        /// Current value as text (invariant culture)
        /// </summary>
        public virtual string Value
        {
            get => this.value;
            set
            {
                if (this.SetProperty(ref this.value, value))
                {
                    this.OnPropertyChanged(nameof(this.MultistateValue));
                }
            }
        }

        /// <summary>
        /// Current value, null until read
        /// </summary>
        public virtual ValueUnion? ValueUnion
        {
            get => this.valueUnion;
            set
            {
                if (this.SetProperty(ref this.valueUnion, value))
                {
                    this.Value = value?.ToText(this.DataKind);
                    this.OnPropertyChanged(nameof(this.BoolValue));
                }
            }
        }

        /// <summary>
        /// Current value of a BOOL parameter, false until read
        /// </summary>
        public bool BoolValue => this.ValueUnion?.BOOL == true;

        /// <summary>
        /// Current value as the text of its state, for a multistate parameter (the value itself in the unit of the chosen conversion zone otherwise)
        /// </summary>
        public string MultistateValue => IoC.Instance.Resolve<MultistateService>().GetEnumFromValue(this.Name, this.ConvertValue(this.Value, false), this.DataKind);

        /// <summary>
        /// Symbol of the unit of measure of the value, null when it has none
        /// </summary>
        public string UoMSymbol => this.Data.Unit;

        /// <summary>
        /// Symbol of the unit the value is shown in (that of the chosen conversion zone); <see cref="UoMSymbol"/> itself when it names no known unit
        /// </summary>
        public string ConvertedUoMSymbol => this.ISAI_UoM != null ? ISAIConversionService.GetConvertedSymbol((ISAI_VarUoMT)this.ISAI_UoM)
            : UnitOfMeasure.Parse(this.UoMSymbol) is UnitOfMeasure uom ? IoC.Instance.Resolve<ConversionService>().GetSymbol(uom) : this.UoMSymbol;

        /// <summary>
        /// Indicates whether the value was set while the device was not connected and is still to be written to it; set, it
        /// records <see cref="SavedValue"/>; cleared with the value set back to <see cref="SavedValue"/>, the change is given up
        /// and the watch gets that value back
        /// </summary>
        public virtual bool IsModified
        {
            get => this.isModified;
            set
            {
                if (value && !this.isModified)
                {
                    this.SavedValue = this.Watch?.Values.LastOrDefault()?.Value;
                }
                else if (!value && this.isModified && this.SavedValue is ValueUnion saved && saved.Equals(this.ValueUnion))
                {
                    this.Watch?.Revert(saved);
                }

                this.SetProperty(ref this.isModified, value);
            }
        }

        /// <summary>
        /// Value of the device variable before the value <see cref="IsModified"/> was set, to restore when the change is given up
        /// </summary>
        public virtual ValueUnion? SavedValue { get; internal set; }

        /// <summary>
        /// Value in the active configuration
        /// </summary>
        public string ConfigurationValue
        {
            get => this.configurationValue;
            set => this.SetProperty(ref this.configurationValue, value);
        }

        /// <summary>
        /// Link to the device variable, null while the parameter is passive (not on the device)
        /// </summary>
        public virtual Watch Watch
        {
            get => this.watch;
            set
            {
                if (this.watch != null)
                {
                    this.watch.ValueChanged -= this.OnWatchValueChanged;
                }

                this.watch = value;
                if (this.watch != null)
                {
                    this.watch.ValueChanged += this.OnWatchValueChanged;
                }
            }
        }

        #endregion

        #region Methods

        public bool HasAttribute(ParameterAttributes attribute)
        {
            return this.Attributes.Contains(attribute);
        }

        public bool HasTag(string tagName)
        {
            return this.Tags.Any(tag => tag.Name == tagName);
        }

        /// <summary>
        /// Gets the error of the value of a property (<see cref="Value"/> or <see cref="ConfigurationValue"/>), null when valid
        /// </summary>
        public string GetPropertyError(string propertyName)
        {
            string text = propertyName == nameof(this.ConfigurationValue) ? this.ConfigurationValue : this.Value;
            return this.ParseAndConvertValue(text, out _);
        }

        /// <summary>
        /// Parses a text of the data kind of the parameter and checks it against its limits
        /// </summary>
        /// <returns>The error, null when the text is valid</returns>
        public string ParseAndConvertValue(string text, out ValueUnion value)
        {
            return this.ParseAndConvertValue(text, true, out value);
        }

        /// <summary>
        /// Parses a text of the data kind of the parameter, checking it against its limits when asked
        /// </summary>
        /// <returns>The error, null when the text is valid</returns>
        public string ParseAndConvertValue(string text, bool checkLimits, out ValueUnion value)
        {
            string error = DataTypeConverter.TryParseValue(text, this.DataKind, out value);
            return error != null || !checkLimits ? error : DataTypeConverter.ValidateValue(value, this.DataKind, this.Min?.Value, this.Max?.Value, int.MaxValue);
        }

        /// <summary>
        /// Records the current value in the watch as the value of the device variable and marks it <see cref="IsModified"/> (after a value set while the device is not connected)
        /// </summary>
        public void UpdateWatchValue()
        {
            if (this.ValueUnion.HasValue && this.Watch != null)
            {
                this.IsModified = true;
                this.Watch.Update(this.ValueUnion.Value);
            }
        }

        /// <summary>
        /// Converts a value of the parameter (invariant text) from its unit to that of the chosen conversion zone, or back to its unit
        /// </summary>
        /// <returns>The converted text; the text itself when it is not a value of the parameter or its unit is not converted</returns>
        public string ConvertValue(string text, bool back)
        {
            if (DataTypeConverter.TryParseValue(text, this.DataKind, out ValueUnion value) != null)
            {
                return text;
            }

            var isaiUoM = (ISAI_VarUoMT?)this.ISAI_UoM;
            var service = IoC.Instance.Resolve<ConversionService>();
            ValueUnion converted = isaiUoM != null
                ? (back ? ISAIConversionService.ConvertValueTo(value, this.DataKind, isaiUoM) : ISAIConversionService.ConvertValueFrom(value, this.DataKind, isaiUoM))
                : (back ? service.ConvertValueTo(value, this.DataKind, UnitOfMeasure.Parse(this.UoMSymbol)) : service.ConvertValueFrom(value, this.DataKind, UnitOfMeasure.Parse(this.UoMSymbol)));
            return converted.Equals(value) ? text : converted.ToText(this.DataKind);
        }

        private static Parameter Limit(string value, DataKind dataKind)
        {
            return value == null ? null : new Parameter(new ParameterData { DataKind = dataKind, Value = value });
        }

        private void OnWatchValueChanged(object sender, WatchValue e)
        {
            this.ValueUnion = e.Value;
        }

        #endregion
    }
}
