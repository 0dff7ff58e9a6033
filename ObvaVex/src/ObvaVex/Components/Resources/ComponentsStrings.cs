namespace ObvaVex.Components.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>Strings of ComponentsStrings.resx (one property a key, in the current UI culture).</summary>
    public static class ComponentsStrings
    {
        private static ResourceManager resourceManager;

        /// <summary>Gets the resource manager of the strings.</summary>
        public static ResourceManager ResourceManager => resourceManager ?? (resourceManager = new ResourceManager("ObvaVex.Components.Resources.ComponentsStrings", typeof(ComponentsStrings).Assembly));

        /// <summary>Gets or sets the culture of the strings (null: the current UI culture).</summary>
        public static CultureInfo Culture { get; set; }

        public static string Copy => ResourceManager.GetString(nameof(Copy), Culture);
        public static string Credits => ResourceManager.GetString(nameof(Credits), Culture);
        public static string Download => ResourceManager.GetString(nameof(Download), Culture);
        public static string Error => ResourceManager.GetString(nameof(Error), Culture);
    }
}
