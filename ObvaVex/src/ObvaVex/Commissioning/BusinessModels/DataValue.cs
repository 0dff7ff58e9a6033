using System;
using System.Globalization;
using ObvaVex.Targeting;
using static ObvaVex.Targeting.DataLogs.AlarmDataLog;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Value of a parameter as the workspace files keep it, with the place of the parameter in the advanced logger of the device
    /// </summary>
    public class DataValue
    {
        private readonly Parameter parameter;

        public DataValue(Parameter parameter)
        {
            this.parameter = parameter;
        }

        #region Properties

        /// <summary>
        /// IEC numeric type of the saved text of the value when it is not the data kind of the parameter, null when it is
        /// </summary>
        public DataKind? IecNumericType { get; set; }

        /// <summary>
        /// Slot of the parameter in the advanced logger
        /// </summary>
        public int Slot { get; set; }

        /// <summary>
        /// Log category of the parameter in the advanced logger
        /// </summary>
        public DataCategory Category { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the value, to read or change as a number
        /// </summary>
        public NumericValue GetValue()
        {
            return new NumericValue(this.parameter);
        }

        /// <summary>
        /// Sets the value from the text the mobile workspace files keep for a parameter whose value the device keeps in its own form
        /// </summary>
        public void SetMobilizedValue(string text)
        {
            this.parameter.Value = text;
        }

        /// <summary>
        /// Sets the value of a bit mask from its invariant text
        /// </summary>
        /// <exception cref="OverflowException">The mask does not fit in the data kind of the parameter</exception>
        public void SetValue(string text)
        {
            ulong mask = ulong.Parse(text, CultureInfo.InvariantCulture);
            int size = (int)this.parameter.DataKind.GetSizeBit();
            if (size > 0 && size < 64 && mask >> size != 0)
            {
                throw new OverflowException($"{text} does not fit in {this.parameter.DataKind}");
            }

            this.parameter.ValueUnion = new ValueUnion { ULINT = mask };
        }

        /// <summary>
        /// Sets the value from its invariant text in its IEC numeric type (<see cref="IecNumericType"/>), as the workspace files of the web tools keep it
        /// </summary>
        /// <param name="text">Saved text of the value</param>
        /// <param name="target">Features of the application the workspace is for</param>
        /// <param name="translator">Translator of the value to the data kind of the parameter</param>
        public void SetValueAsInweb(string text, WorkspaceTargetInformation target, NumericTypesTranslator translator)
        {
            this.parameter.ValueUnion = translator.Translate(text, this.IecNumericType ?? this.parameter.DataKind, this.parameter.DataKind);
        }

        #endregion
    }

    /// <summary>
    /// Value of a parameter as a number
    /// </summary>
    public class NumericValue
    {
        private readonly Parameter parameter;

        public NumericValue(Parameter parameter)
        {
            this.parameter = parameter;
        }

        /// <summary>
        /// Value of a REAL parameter
        /// </summary>
        public float FLOAT
        {
            get => this.parameter.ValueUnion?.REAL ?? 0;
            set => this.parameter.ValueUnion = new ValueUnion(value);
        }
    }
}
