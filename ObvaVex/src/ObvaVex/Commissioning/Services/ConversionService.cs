using System;
using System.Collections.Generic;
using System.Globalization;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Services
{
    /// <summary>
    /// Converts the values of the device to the unit system (conversion zone) chosen by the user.
    /// </summary>
    public class ConversionService
    {
        #region Fields

        /// <summary>
        /// Symbols shown for the units of the conversions, by unit identifier.
        /// </summary>
        private static readonly Dictionary<string, string> symbols = new Dictionary<string, string>
        {
            { "DEGREE_CELSIUS", "°C" }, { "DEGREE_FAHRENHEIT", "°F" }, { "KELVIN", "K" },
            { "DELTA_DEGREE_CELSIUS", "°C" }, { "DELTA_DEGREE_FAHRENHEIT", "°F" },
            { "BAR", "bar" }, { "BAR_G", "barg" }, { "PSI", "psi" }, { "PSI_G", "psig" }, { "PASCAL", "Pa" },
            { "METRE", "m" }, { "FOOT", "ft" }, { "LITRE", "l" }, { "GALLON", "gal" },
            { "SECOND", "s" }, { "MINUTE", "min" }, { "HOUR", "h" }, { "PERCENT", "%" },
            { "WATT", "W" }, { "VOLT", "V" }, { "AMPERE", "A" },
        };

        #endregion

        #region Properties

        /// <summary>
        /// Gets the conversion zones the user can choose from.
        /// </summary>
        public ConversionZone[] AvailableZones => ConversionInfo.Default.Zones;

        /// <summary>
        /// Gets or sets the conversion zone applied to the values (the first available zone, with no conversion, until one is chosen).
        /// </summary>
        public ConversionZone ConversionZone { get; set; } = ConversionInfo.Default.Zones[0];

        #endregion

        #region Methods

        /// <summary>
        /// Gets the symbol of the unit a value of the unit indicated is shown in, once converted.
        /// </summary>
        /// <param name="uom">Unit of measure of the device value.</param>
        /// <returns>The symbol, empty when the value has no unit.</returns>
        public string GetSymbol(UnitOfMeasure uom)
        {
            if (uom == null)
                return string.Empty;

            string id = (GetConverter(uom)?.ToUnit ?? uom).Id;
            return symbols.TryGetValue(id, out string symbol) ? symbol : id;
        }

        /// <summary>
        /// Converts a device value of the unit indicated to the unit of the conversion zone (value * factor + offset).
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="dataKind">Data kind of the value.</param>
        /// <param name="uom">Unit of measure of the value.</param>
        /// <returns>The converted value, of the same data kind, or the value itself when the zone has no converter for its unit.</returns>
        public ValueUnion ConvertValueFrom(ValueUnion value, DataKind dataKind, UnitOfMeasure uom)
        {
            return ConvertValue(value, dataKind, uom, false);
        }

        /// <summary>
        /// Converts a value in the unit of the conversion zone back to the device unit indicated ((value - offset) / factor).
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="dataKind">Data kind of the value.</param>
        /// <param name="uom">Unit of measure of the device value.</param>
        /// <returns>The device value, of the same data kind, or the value itself when the zone has no converter for its unit.</returns>
        public ValueUnion ConvertValueTo(ValueUnion value, DataKind dataKind, UnitOfMeasure uom)
        {
            return ConvertValue(value, dataKind, uom, true);
        }

        private ValueUnion ConvertValue(ValueUnion value, DataKind dataKind, UnitOfMeasure uom, bool back)
        {
            ConversionConverter converter = GetConverter(uom);
            if (converter == null || !dataKind.MatchWith(DataKind.ANY_NUM))
                return value;

            double number = Convert.ToDouble(value.ToObject(dataKind), CultureInfo.InvariantCulture);
            double converted = back ? (number - converter.Offset) / converter.Factor : number * converter.Factor + converter.Offset;
            var result = new ValueUnion();
            if (dataKind.MatchWith(DataKind.REAL))
                result.REAL = (float)converted;
            else if (dataKind.MatchWith(DataKind.LREAL))
                result.LREAL = converted;
            else if (dataKind.MatchWith(DataKind.ALL_SINT))
                result.LINT = (long)Math.Round(converted);
            else
                result.ULINT = (ulong)Math.Max(0, Math.Round(converted));
            return result;
        }

        /// <summary>
        /// Gets the converter of the conversion zone for the unit, null when there is none.
        /// </summary>
        private ConversionConverter GetConverter(UnitOfMeasure uom)
        {
            return uom == null || ConversionZone?.Converters == null ? null : ConversionZone.GetConverterFrom(uom);
        }

        #endregion
    }
}
