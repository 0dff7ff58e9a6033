/*
 * Collects fixed identifiers, file extensions, report titles and sign-in constants, and works out
 * the folders where the app keeps its files. Install-relative paths (Databases, Data, Targets,
 * Debug_logs) hang off ApplicationDir and are only combined, never created. Per-user paths hang
 * off ApplicationDataDir, the platform service's documents directory or its reserved directory.
 * Each read of a per-user path tries to create the folder and swallows any failure, so the getter
 * still returns a path. Assigning ApplicationDir or ApplicationDataDir redirects every path built
 * from it. The only cached value is ApplicationDataDir's computed default.
 */
namespace ObvaVex.Commissioning
{
    using System;
    using System.IO;
    using System.Reflection;
    using CloudServices;
    using ObvaVex.Utils;
    using ObvaVex.Components.Services;

    /// <summary>
    /// Set of constants (string[s]) used in Commissioning Application
    /// </summary>
    public class CommissioningConstants
    {
        /// <summary>
        /// Null means no override, so ApplicationDir falls back to the AppDomain base directory.
        /// </summary>
        private static string applicationDir;

        /// <summary>
        /// Filled lazily on the first read of ApplicationDataDir, or directly by its setter.
        /// </summary>
        private static string applicationDataDir;

        /// <summary>
        /// Commissioning Application default synthetic Oem Id for business-logic use only
        /// </summary>
        public const string FactoryOemId = "8ADD804A-739B-4F33-BF4A-763EA3C19DA6";

        /// <summary>
        /// Commissioning Application default synthetic Oem name string for business-logic use only
        /// </summary>
        public const string FactoryName = "PRIBERO";

        /// <summary>
        /// Denomination for system of unit (mass, power, etc.) par excellence.
        /// </summary>
        public const string INTERNATIONAL_SYSTEM_OF_UNIT = "SI";

        /// <summary>
        /// String to be used when device is not connected (like an offline string)
        /// </summary>
        public const string OFFLINE_STRING = "--";

        /// <summary>
        /// The reserved name of the profile containing data for commissioning Pribero. 
        /// </summary>
        public const string PriberoProfile = "ReservedPriberoProfile";

        /// <summary>
        /// The default language in terms of database key.
        /// </summary>
        public const string DEFAULT_LANG_KEY = "DEFAULT";
        #region [misc] Filename extensions.

        /// <summary>
        /// Each extension includes its leading dot, so it is appended straight to a base name:
        /// "site" plus CloneFileExtension gives "site.stclone".
        /// </summary>
        public const string BinaryFileExtension = ".bin";
        public const string WorkspaceFileExtension = ".spark";
        public const string ProfileFileExtension = ".stprofile";
        public const string I18NFileExtension = ".sti18n";
        public const string ConfigurationFileExtension = ".stconfiguration";
        public const string CloneFileExtension = ".stclone";
        public const string SignExtension = ".sign";
        public const string DumpFileExtension = ".dump";
        public const string PackFileExtension = ".pack";
        public const string UserSetttingsExtension = ".user";
        public const string CsvFileExtension = ".csv";
        public const string ExcelFileExtension = ".xlsx";

        /// <summary>
        /// Plain-text titles used for reports. They are not file names or keys.
        /// </summary>
        public const string ReportsApplyConfiguration = "Apply Configuration";
        public const string ReportsApplyClonedConfiguration = "Apply Cloned Configuration";
        public const string ReportsImportConfiguration = "Import Configuration";
        #endregion

        #region [misc] Google constants.

        /// <summary>
        /// GoogleClientId, both redirect strings and GoogleSecretJson are concatenated from
        /// GoogleBaseClientId at compile time, so they change together. Because these are const,
        /// assemblies that reference them embed the values and must be rebuilt to see a change.
        /// </summary>
        public const string GoogleBaseClientId = "YOUR_GOOGLE_CLIENT_ID";
        public const string GoogleClientId = GoogleBaseClientId + ".apps.googleusercontent.com";
        public const string GoogleRedirectUrl = "com.googleusercontent.apps." + GoogleBaseClientId + ":/oauth2redirect";
        public const string GoogleDataSchemeRedirectUrl = "com.googleusercontent.apps." + GoogleBaseClientId;
        public const string GoogleClientSecret = "YOUR_GOOGLE_CLIENT_SECRET";
        public const string GoogleAppName = "Pribero Authorization";
        public const string GoogleSecretJson = "client_secret_" + GoogleClientId + ".json";
        public const int GooglePlusExpirationDays = 30;

        #endregion
        #region Paths

        /// <summary>
        /// Gets the Commissioning application directory.
        /// </summary>
        /// <value>
        /// The Commissioning application directory.
        /// </value>
        public static string ApplicationDir
        {
            get
            {
                // Not cached: with no override, every read asks the AppDomain again. Assigning
                // null restores that default.
                return applicationDir ?? AppDomain.CurrentDomain.BaseDirectory;
            }

            set
            {
                applicationDir = value;
            }
        }

        /// <summary>
        /// Gets the Commissioning application data directory.
        /// </summary>
        /// <value>
        /// The Commissioning data directory.
        /// </value>
        public static string ApplicationDataDir
        {
            get
            {
                // The default is the user's roaming application-data folder, then FactoryName,
                // then the entry assembly's name. For an entry assembly named Tool, that gives
                // ApplicationData\PRIBERO\Tool. The result is cached in the field, so later reads
                // skip the assembly lookup.
                if (applicationDataDir == null)
                {
                    applicationDataDir = PathUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), FactoryName, Assembly.GetEntryAssembly().GetName().Name);
                }

                // CreateDirectory runs on every read and does nothing when the folder already
                // exists. Any exception is swallowed, so the path comes back even when the folder
                // could not be made, and callers must cope with it being missing.
                try
                {
                    Directory.CreateDirectory(applicationDataDir);
                }
                catch
                {
                }

                return applicationDataDir;
            }

            set
            {
                // Assigning a path replaces the cached one. Assigning null makes the next read
                // recompute the default.
                applicationDataDir = value;
            }
        }

        /// <summary>
        /// Gets the CloudCache directory.
        /// </summary>
        /// <value>
        /// The Cloud Cache directory.
        /// </value>
        public static string CloudCacheDir
        {
            get
            {
                // CloudCache sits under ApplicationDataDir, and reading that property first
                // ensures the parent folder. Only then is this subfolder created, again ignoring
                // failure.
                string path = PathUtils.Combine(ApplicationDataDir, "CloudCache");
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                }

                return path;
            }
        }

        /// <summary>
        /// Gets the Personal directory.
        /// </summary>
        /// <value>
        /// The Personal directory.
        /// </value>
        public static string PersonalDir
        {
            get
            {
                string path = PathUtils.Combine(ApplicationDataDir, "Personal");
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                }

                return path;
            }
        }

        /// <summary>
        /// Gets the Databases directory.
        /// </summary>
        /// <value>
        /// The Databases directory.
        /// </value>
        public static string DatabasesDir
        {
            get
            {
                // Only combines paths. Unlike the per-user folders, nothing is created on read, so
                // Databases must already exist under the install directory.
                return PathUtils.Combine(ApplicationDir, "Databases");
            }
        }

        /// <summary>
        /// Gets the data directory.
        /// </summary>
        /// <value>
        /// The data directory.
        /// </value>
        public static string DataDir
        {
            get
            {
                return PathUtils.Combine(ApplicationDir, "Data");
            }
        }

        /// <summary>
        /// Gets the Targets directory.
        /// </summary>
        public static string TargetsDir
        {
            get
            {
                // Nested under DataDir, so it moves whenever ApplicationDir is overridden. It is
                // not created here either.
                return PathUtils.Combine(DataDir, "Targets");
            }
        }
        
        /// <summary>
        /// Gets the debug logs directory.
        /// </summary>
        /// <value>
        /// The debug logs directory.
        /// </value>
        public static string DebugLogsDir
        {
            get
            {
                return PathUtils.Combine(ApplicationDir, "Debug_logs");
            }
        }

        /// <summary>
        /// Gets the Commissioning application directory into user My Documents directory for binaries.
        /// </summary>
        /// <value>
        /// The Commissioning application directory.
        /// </value>
        public static string BinaryDir
        {
            get
            {
                // The platform service is resolved from the IoC container on every read. The path
                // therefore follows whatever DocumentsDirectory the service reports at that
                // moment.
                string path = PathUtils.Combine(IoC.Instance.Resolve<IPlatformService>().DocumentsDirectory, "Binary");
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                }

                return path;
            }
        }

        /// <summary>
        /// Gets the Reports directory.
        /// </summary>
        /// <value>
        /// The Commissioning Reports directory.
        /// </value>
        public static string ReportsDir
        {
            get
            {
                string path = PathUtils.Combine(IoC.Instance.Resolve<IPlatformService>().DocumentsDirectory, "Reports");
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                }

                return path;
            }
            
        }

        /// <summary>
        /// Gets the cache directory (files made to be shared, such as exported logs).
        /// </summary>
        public static string CachePath
        {
            get
            {
                string path = PathUtils.Combine(ApplicationDataDir, "Cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Gets the snapshot directory.
        /// </summary>
        public static string SnapshotsDir
        {
            get
            {
                string path = PathUtils.Combine(IoC.Instance.Resolve<IPlatformService>().DocumentsDirectory, "Snapshots");
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                }

                return path;
            }
        }
        /// <summary>
        /// Gets the Commissioning application directory into user My Documents directory.
        /// </summary>
        /// <value>
        /// The Commissioning application directory.
        /// </value>
        public static string BinaryAppDir
        {
            get
            {
                // Reading BinaryDir creates Binary first, and Apps is then created inside it.
                // BinaryPackDir, BinaryFwDir and BinaryBootDir build their Packs, Firmware and
                // Bootloader folders the same way.
                string path = PathUtils.Combine(CommissioningConstants.BinaryDir, "Apps");
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                }

                return path;
            }
        }

        /// <summary>
        /// Gets the Commissioning application directory into user My Documents directory for Packs.
        /// </summary>
        /// <value>
        /// The Commissioning application directory for packs.
        /// </value>
        public static string BinaryPackDir
        {
            get
            {
                string path = PathUtils.Combine(CommissioningConstants.BinaryDir, "Packs");
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                }

                return path;
            }
        }
        
        /// <summary>
        /// Gets the Commissioning application directory into user My Documents directory.
        /// </summary>
        /// <value>
        /// The Commissioning application directory for firmware.
        /// </value>
        public static string BinaryFwDir
        {
            get
            {
                string path = PathUtils.Combine(CommissioningConstants.BinaryDir, "Firmware");
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                }

                return path;
            }
        }

        /// <summary>
        /// Gets the Commissioning application directory into user My Documents directory.
        /// </summary>
        /// <value>
        /// The Commissioning application directory for bootloaders.
        /// </value>
        public static string BinaryBootDir
        {
            get
            {
                string path = PathUtils.Combine(CommissioningConstants.BinaryDir, "Bootloader");
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {
                }

                return path;
            }
        }

        /// <summary>
        /// Gets the log queue directory.
        /// </summary>
        /// <value>
        /// The log queue directory.
        /// </value>
        public static string LogQueueDirectory
        {
            get
            {
                // Uses the platform service's reserved directory instead of the documents
                // directory, so the log queue sits apart from the user-visible Binary, Reports and
                // Snapshots folders.
                string path = PathUtils.Combine(IoC.Instance.Resolve<IPlatformService>().ApplicationReservedDirectory, "LogsQueue");
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch
                {

                }

                return path;
            }
        }
        /// <summary>
        /// Gets the optionsFilePath.
        /// </summary>
        /// <value>
        /// OptionsFilePath.
        /// </value>
        public static string OptionsFilePath
        {
            get
            {
                // Returns only the file path; the file is not created. Reading ApplicationDataDir
                // here still ensures the containing folder.
                return PathUtils.Combine(CommissioningConstants.ApplicationDataDir, "Options.xml");
            }
        }

        /// <summary>
        /// Gets the device system errors file path.
        /// </summary>
        /// <value>
        /// DeviceSystemErrorFilePath.
        /// </value>
        public static string DeviceSystemErrorFilePath
        {
            get
            {
                // Same pattern as OptionsFilePath: a fixed file name under ApplicationDataDir,
                // with only the folder ensured.
                return PathUtils.Combine(CommissioningConstants.ApplicationDataDir, "DeviceSystemErrors.xml");
            }
        }
        #endregion
    }
}
