using System.Linq;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Unit scales of the devices: the conversion zones of <see cref="ConversionInfo"/>, by their value.
    /// </summary>
    public static class UnitScale
    {
        /// <summary>
        /// Gets the base unit of a unit in a unit scale: the unit the zone of the scale converts to it, or the unit itself.
        /// </summary>
        /// <param name="unit">Unit of a value in the scale.</param>
        /// <param name="unitScale">Unit scale (value of its conversion zone).</param>
        public static UnitOfMeasure GetBaseUnitType(UnitOfMeasure unit, int unitScale)
        {
            return GetZone(unitScale)?.Converters?.FirstOrDefault(converter => converter.ToUnit.Equals(unit))?.FromUnit ?? unit;
        }

        /// <summary>
        /// Gets the conversion zone of a value, null when there is none.
        /// </summary>
        internal static ConversionZone GetZone(int value)
        {
            return ConversionInfo.Default.Zones.FirstOrDefault(zone => zone.Value == value);
        }
    }
}
