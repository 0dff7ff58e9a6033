using System.Globalization;

namespace ObvaVex.Commissioning.Extensions
{
    /// <summary>
    /// Facts about cultures.
    /// </summary>
    public static class CultureInfoExtensions
    {
        /// <summary>
        /// True when the culture writes times on a 24-hour clock (no AM/PM designator in its short time pattern);
        /// a null culture is the current one.
        /// </summary>
        public static bool Is24Hrs(this CultureInfo culture)
        {
            return !(culture ?? CultureInfo.CurrentCulture).DateTimeFormat.ShortTimePattern.Contains("t");
        }
    }
}
