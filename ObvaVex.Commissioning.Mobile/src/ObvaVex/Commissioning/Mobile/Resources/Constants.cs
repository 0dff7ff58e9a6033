namespace ObvaVex.Commissioning.Mobile.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>Strings of Constants.resx (one property a key, in the current UI culture).</summary>
    public static class Constants
    {
        private static ResourceManager resourceManager;

        /// <summary>Gets the resource manager of the strings.</summary>
        public static ResourceManager ResourceManager => resourceManager ?? (resourceManager = new ResourceManager("ObvaVex.Commissioning.Mobile.Resources.Constants", typeof(Constants).Assembly));

        /// <summary>Gets or sets the culture of the strings (null: the current UI culture).</summary>
        public static CultureInfo Culture { get; set; }

        public static string DATA_INI_FILE_NAME => ResourceManager.GetString(nameof(DATA_INI_FILE_NAME), Culture);
        public static string DESCR_INI_FILE_NAME => ResourceManager.GetString(nameof(DESCR_INI_FILE_NAME), Culture);
        public static string WorkspaceBinaryFilesExtension => ResourceManager.GetString(nameof(WorkspaceBinaryFilesExtension), Culture);
    }
}
