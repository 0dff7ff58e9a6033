/*
 * Exposes each string of a compiled resource table as a static property. Every property reads
 * through ResourceManager, which creates its manager on first use, and passes Culture, so setting
 * Culture before reading switches the language of all properties at once.
 */
namespace ObvaVex.Targeting.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>Strings of TargetingStrings.resx (one property a key, in the current UI culture).</summary>
    public static class TargetingStrings
    {
        /// <summary>
        /// Null until the ResourceManager getter first runs; from then on it holds the manager that
        /// every string property reads through.
        /// </summary>
        private static ResourceManager resourceManager;

        /// <summary>Gets the resource manager of the strings.</summary>
        public static ResourceManager ResourceManager => resourceManager ?? (resourceManager = new ResourceManager("ObvaVex.Targeting.Resources.TargetingStrings", typeof(TargetingStrings).Assembly));

        /// <summary>Gets or sets the culture of the strings (null: the current UI culture).</summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// The property name serves as the resource key through nameof, so renaming a property
        /// changes the key looked up; a key absent from the table yields null rather than an
        /// exception.
        /// </summary>
        public static string CRCErrorParsingLogHeader => ResourceManager.GetString(nameof(CRCErrorParsingLogHeader), Culture);
        public static string DataLogNotInitialized => ResourceManager.GetString(nameof(DataLogNotInitialized), Culture);
        public static string Error => ResourceManager.GetString(nameof(Error), Culture);
        public static string Firmware => ResourceManager.GetString(nameof(Firmware), Culture);
        public static string InvalidHeaderLength => ResourceManager.GetString(nameof(InvalidHeaderLength), Culture);
        public static string ItemNotInitialized => ResourceManager.GetString(nameof(ItemNotInitialized), Culture);
        public static string LayoutInfoNotFoundForLog => ResourceManager.GetString(nameof(LayoutInfoNotFoundForLog), Culture);
        public static string LogKindNotValid => ResourceManager.GetString(nameof(LogKindNotValid), Culture);
        public static string ReceivedNBytesInsteadOf => ResourceManager.GetString(nameof(ReceivedNBytesInsteadOf), Culture);
        public static string WrongGenericLogsHeaderCRC => ResourceManager.GetString(nameof(WrongGenericLogsHeaderCRC), Culture);
    }
}
