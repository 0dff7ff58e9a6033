/*
 * Holds app-wide settings as mutable static state: identity and portal defaults that must be
 * assigned before they are read, legal and info texts supplied as delegates, feature switches that
 * start off, and the supported culture names. Nothing here assigns the identity values, so startup
 * code has to write them first, and any earlier read throws. The flags and lists are public and
 * writable, so any code can change them at runtime and every later reader sees that change.
 */
using System;
using System.Collections.Generic;
using ObvaVex.Commissioning.Mobile.Resources;

namespace ObvaVex.Commissioning.Mobile
{
    public static class ApplicationConstants
    {
        private static string? _appName;
        private static string? _iosAppStoreId;
        private static string? _contentManagerApp;
        private static string? _contentManagerDefaultUrl;
        private static string? _contentManagerDefaultAutoFill;
        private static string? _teraPortalDefaultUrl;
        private static string? _teraPortalDefaultAutoFill;

        /// <summary>
        /// Every string property below follows one pattern: reading it before a value is set throws
        /// NullReferenceException, and assigning null returns it to that state.
        /// </summary>
        public static string AppName
        {
            get => _appName ?? throw new NullReferenceException();
            set => _appName = value;
        }
        public static string IOSAppStoreId
        {
            get => _iosAppStoreId ?? throw new NullReferenceException();
            set => _iosAppStoreId = value;
        }
        public static string ContentManagerApp
        {
            get => _contentManagerApp ?? throw new NullReferenceException();
            set => _contentManagerApp = value;
        }
        public static string ContentManagerDefaultUrl
        {
            get => _contentManagerDefaultUrl ?? throw new NullReferenceException();
            set => _contentManagerDefaultUrl = value;
        }
        public static string ContentManagerDefaultAutoFill
        {
            get => _contentManagerDefaultAutoFill ?? throw new NullReferenceException();
            set => _contentManagerDefaultAutoFill = value;
        }
        public static string TeraPortalDefaultUrl
        {
            get => _teraPortalDefaultUrl ?? throw new NullReferenceException();
            set => _teraPortalDefaultUrl = value;
        }
        public static string TeraPortalDefaultAutoFill
        {
            get => _teraPortalDefaultAutoFill ?? throw new NullReferenceException();
            set => _teraPortalDefaultAutoFill = value;
        }

        //change this page logo only for oem customization
        public static string? PageLogo = null;

        /// <summary>
        /// Each entry is a delegate invoked when the text is needed, so the resource string is read
        /// at that time rather than once when the list is built; more entries can be appended.
        /// </summary>
        public static List<Func<string>> Eula { get; } = new List<Func<string>> { () => ApplicaStrings.DisclaimerText };
        /// <summary>
        /// Each entry pairs title and description delegates with a list of labelled actions; the
        /// list starts empty, and any action slot may be null.
        /// </summary>
        public static List<
            (
                Func<string> title,
                Func<string> description,
                List<(Func<string> label, Action<object> action)?> actions
            )
        > AdditionalInfos { get; } = new();

        //changing the following flags affects the appearance of the app
        public static bool ShowTenantEntry = true;
        /// <summary>
        /// Apart from ShowTenantEntry, every switch defaults to off, so a feature shows only after
        /// its flag is set to true.
        /// </summary>
        public static bool NfcSupport = false;
        public static bool BleSupport = false;
        public static bool WifiSupport = false;
        public static bool RemoteSupport = false;
        public static bool AlarmsSupport = false;
        public static bool DataSupport = false;
        public static bool ParametersSupport = false;
        public static bool ConfigurationsSupport = false;
        public static bool ShareSupport = false;
        public static bool PgdxSupport = false;
        public static bool WifiGtwSupport = false;
        public static bool CpcoSupport = false;
        public static bool LiveSupport = false;
        public static bool GraphSupport = false;
        public static bool EventSupport = false;
        public static bool DynamicView_ShowSaveConfigurationButton = false;
        public static bool SettingsView_ShowRestartAppToChangeLanguage = false;

        /// <summary>
        /// Culture names in language-region form; the array is mutable, so its contents can be
        /// replaced at runtime.
        /// </summary>
        public static string[] SupportedLanguages = new string[] { "en-US", "it-IT", "ru-RU", "pl-PL",
            "de-DE", "zh-CN", "es-ES", "fr-FR", "ko-KR", "pt-PT", "el-GR" };
    }

}
