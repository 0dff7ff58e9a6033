using System.Globalization;

namespace ObvaVex.Commissioning.Utils
{
    /// <summary>
    /// Formats of the dates shown to the user.
    /// </summary>
    public static class DateUtils
    {
        /// <summary>
        /// Gets the format of a date and time in the current culture (short date and long time).
        /// </summary>
        public static string DateTimeFormat => CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;

        /// <summary>
        /// Gets the language tag of the current culture ("it-IT"), for the dates the web pages format
        /// </summary>
        public static string ISOLanguage => CultureInfo.CurrentCulture.Name;
    }
}
