using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Components.Entities;
using ObvaVex.Targeting;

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

        #endregion

        public Parameter(ParameterData data)
        {
            this.Data = data;
            this.value = data.Value;
        }

        #region Properties

        /// <summary>
        /// Definition of the parameter
        /// </summary>
        public ParameterData Data { get; }

        public string Name => this.Data.Name;

        public DataKind DataKind => this.Data.DataKind;

        public string DefaultValue => this.Data.DefaultValue;

        public bool ReadOnly => this.Data.ReadOnly;

        /// <summary>
        /// Name of the parameter that shows this one when true
        /// </summary>
        public string Visibility => this.Data.Visibility;

        /// <summary>
        /// The parameter named by <see cref="Visibility"/>
        /// </summary>
        public Parameter VisibilityParameter { get; set; }

        public virtual IEnumerable<ParameterAttributes> Attributes => this.Data.Attributes;

        public virtual List<Tag> Tags { get; } = new List<Tag>();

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
            set => this.SetProperty(ref this.value, value);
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
                }
            }
        }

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
            if (!Targeting.ValueUnion.TryParse(text, this.DataKind, out value))
            {
                return $"'{text}' is not a valid {this.DataKind} value";
            }

            if (this.DataKind.MatchWith(DataKind.ANY_NUM) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
                && (this.IsBeyond(this.Data.Min, number, -1) || this.IsBeyond(this.Data.Max, number, 1)))
            {
                return $"{text} is out of range [{this.Data.Min};{this.Data.Max}]";
            }

            return null;
        }

        private bool IsBeyond(string limit, double number, int side)
        {
            return double.TryParse(limit, NumberStyles.Float, CultureInfo.InvariantCulture, out double bound) && Math.Sign(number - bound) == side;
        }

        private void OnWatchValueChanged(object sender, WatchValue e)
        {
            this.ValueUnion = e.Value;
        }

        #endregion
    }
}
