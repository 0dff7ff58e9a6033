/*
 * Reads feature switches and service endpoints from the application settings INI file. Each
 * property builds a new INIFile on every access, so every read reflects the file as it is at that
 * moment. When the file is missing or cannot be opened, the read falls back to an empty INIFile.
 * Switches then read as false and strings as null.
 */
using System.IO;
using System.Text;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    public static class ApplicationSettings
    {
        private const string ENABLE_SECTION = "ENABLE";
        private const string LEGACY_SECTION = "LEGACY";
        private const string WELSALIA_SECTION = "WELSALIA";
        private const string TERA_SECTION = "TERA";

        private static INIFile Ini
        {
            get
            {
                try
                {
                    // A missing file is passed as null rather than as a path. The catch below
                    // covers any failure while opening it.
                    return new INIFile(File.Exists(WorkspacePathsProvider.ApplicationSettingsPath) ? WorkspacePathsProvider.ApplicationSettingsPath : null)
                    { Encoding = Encoding.UTF8 };
                }
                catch
                {
                    return new INIFile(null) { Encoding = Encoding.UTF8 };
                }
            }
        }

        /// <summary>
        /// Each setting is a key within one of the section constants above. Its default is used
        /// when the key is absent.
        /// </summary>
        public static bool EnableWebViewDebug => Ini.GetField(ENABLE_SECTION, "WebViewDebug", default(bool));

        public static bool EnableFirmwareUpdate => Ini.GetField(ENABLE_SECTION, "FirmwareUpdate", default(bool));

        public static string EnableLanguages => Ini.GetField(ENABLE_SECTION, "Languages", (string) null);

        public static string LegacyShadowLogsPath => Ini.GetField(LEGACY_SECTION, "ShadowLogsPath", (string) null);

        public static string WelsaliaBaseURL => Ini.GetField(WELSALIA_SECTION, "BaseURL", (string)null);
        public static string WelsaliaPublicTenant => Ini.GetField(WELSALIA_SECTION, "PublicTenant", (string) null);

        public static int ExcelExportMaxItemsCount => Ini.GetField(ENABLE_SECTION, "ExcelExportMaxItemsCount", 10000);

        public static string TeraBaseURL => Ini.GetField(TERA_SECTION, "BaseURL", (string)null);
    }
}
