using System.Collections.Generic;

namespace ObvaVex.Commissioning
{
    /// <summary>
    /// Options of the application
    /// </summary>
    public static class ApplicationOptions
    {
        /// <summary>
        /// Languages of the application: display name and culture name
        /// </summary>
        public static Dictionary<string, string> AvailableLanguages { get; } = new Dictionary<string, string>
        {
            { "English", "en-US" },
            { "Italiano", "it-IT" },
        };
    }
}
