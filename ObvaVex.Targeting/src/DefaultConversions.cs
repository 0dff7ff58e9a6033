using System.Linq;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Conversions of values between the units of the converters of every conversion zone of <see cref="ConversionInfo"/>.
    /// </summary>
    public static class DefaultConversions
    {
        /// <summary>
        /// Converts a value from a unit to another, with a converter between them in either direction.
        /// </summary>
        /// <param name="from">Unit of the value.</param>
        /// <param name="value">Value to convert.</param>
        /// <param name="to">Unit to convert to.</param>
        /// <param name="converted">The converted value, the value itself when it is not converted.</param>
        /// <returns>The unit of the converted value, null when no converter joins the units.</returns>
        public static UnitOfMeasure TryConvert(UnitOfMeasure from, float value, UnitOfMeasure to, out float converted)
        {
            converted = value;
            if (from != null && from.Equals(to))
                return to;

            foreach (var converter in ConversionInfo.Default.Zones.SelectMany(zone => zone.Converters ?? new ConversionConverter[0]))
            {
                if (converter.FromUnit.Equals(from) && converter.ToUnit.Equals(to))
                {
                    converted = (float)(value * converter.Factor + converter.Offset);
                    return to;
                }

                if (converter.FromUnit.Equals(to) && converter.ToUnit.Equals(from))
                {
                    converted = (float)((value - converter.Offset) / converter.Factor);
                    return to;
                }
            }

            return null;
        }
    }
}
