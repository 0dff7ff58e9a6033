using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ObvaVex.Targeting;
using Pribero.Compiler.DataModel;

namespace ObvaVex.Commissioning.Services
{
    /// <summary>
    /// Units of measure of the variables of an ISAI application: the conversion zones its file defines and the one
    /// the user chose (none: values are shown in the units of the application)
    /// </summary>
    public static class ISAIConversionService
    {
        #region Fields
        private static Dictionary<ISAI_UoMZoneIndexT?, string> zoneNames = new Dictionary<ISAI_UoMZoneIndexT?, string>();
        #endregion

        #region Properties

        /// <summary>
        /// Gets the conversions of each zone, by the unit they convert from
        /// </summary>
        public static IReadOnlyDictionary<ISAI_UoMZoneIndexT?, IReadOnlyDictionary<ISAI_VarUoMT, ISAI_UoMConversion>> Zones { get; private set; } = new Dictionary<ISAI_UoMZoneIndexT?, IReadOnlyDictionary<ISAI_VarUoMT, ISAI_UoMConversion>>();

        /// <summary>
        /// Gets the zones the user can choose: none first, then the zones of the application
        /// </summary>
        public static IEnumerable<ISAI_UoMZoneIndexT?> AvailableZones => new ISAI_UoMZoneIndexT?[] { null }.Concat(Zones.Keys);

        /// <summary>
        /// Gets or sets the zone the values are shown in, null for none
        /// </summary>
        public static ISAI_UoMZoneIndexT? ConversionZone { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the conversion zones of the application
        /// </summary>
        public static void Load(ISAI_section_list isai)
        {
            var zones = isai?.isai_uom ?? new ISAI_UoMZone[0];
            Zones = zones.ToDictionary(z => (ISAI_UoMZoneIndexT?)(ISAI_UoMZoneIndexT)z.idx, z => (IReadOnlyDictionary<ISAI_VarUoMT, ISAI_UoMConversion>)(z.c ?? new ISAI_UoMConversion[0]).ToDictionary(c => c.From));
            zoneNames = zones.ToDictionary(z => (ISAI_UoMZoneIndexT?)(ISAI_UoMZoneIndexT)z.idx, z => z.n);
            ConversionZone = null;
        }

        /// <summary>
        /// Forgets the zones of the application
        /// </summary>
        public static void Unload()
        {
            Zones = new Dictionary<ISAI_UoMZoneIndexT?, IReadOnlyDictionary<ISAI_VarUoMT, ISAI_UoMConversion>>();
            zoneNames.Clear();
            ConversionZone = null;
        }

        /// <summary>
        /// Gets the name of a zone as the application gives it, its number else, "-" for none
        /// </summary>
        public static string GetLocalizedString(ISAI_UoMZoneIndexT? zone)
        {
            return zone == null ? "-" : zoneNames.TryGetValue(zone, out string name) && !string.IsNullOrEmpty(name) ? name : ((int)zone).ToString(CultureInfo.InvariantCulture);
        }

        public static string GetConvertedSymbol(ISAI_VarUoMT? uom)
        {
            var shown = GetConversion(uom)?.To ?? uom;
            return shown is null || shown == ISAI_VarUoMT.ISAI_VarUoM_adim ? string.Empty : shown.ToString();
        }

        /// <summary>
        /// Converts a value in the unit of the application to the unit of the chosen zone
        /// </summary>
        public static ValueUnion ConvertValueFrom(ValueUnion value, DataKind dataKind, ISAI_VarUoMT? uom)
        {
            return ConvertValue(value, dataKind, uom, false);
        }

        /// <summary>
        /// Converts a value in the unit of the chosen zone back to the unit of the application
        /// </summary>
        public static ValueUnion ConvertValueTo(ValueUnion value, DataKind dataKind, ISAI_VarUoMT? uom)
        {
            return ConvertValue(value, dataKind, uom, true);
        }

        private static ValueUnion ConvertValue(ValueUnion value, DataKind dataKind, ISAI_VarUoMT? uom, bool back)
        {
            var conversion = GetConversion(uom);
            if (conversion == null || !dataKind.MatchWith(DataKind.ANY_NUM))
                return value;

            double number = System.Convert.ToDouble(value.ToObject(dataKind), CultureInfo.InvariantCulture);
            double converted = back ? (number - conversion.Offset) / conversion.Factor : number * conversion.Factor + conversion.Offset;
            string text = (dataKind.MatchWith(DataKind.ANY_REAL) ? converted : System.Math.Round(converted)).ToString(CultureInfo.InvariantCulture);
            return ValueUnion.TryParse(text, dataKind, out ValueUnion result) ? result : value;
        }

        private static ISAI_UoMConversion GetConversion(ISAI_VarUoMT? uom)
        {
            return uom != null && ConversionZone != null && Zones.TryGetValue(ConversionZone, out var zone) && zone.TryGetValue(uom.Value, out var conversion) ? conversion : null;
        }

        #endregion
    }
}
