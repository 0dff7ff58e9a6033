using System;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Paths of the content of a product version: under <see cref="AppFolder"/> each product has a folder
    /// "{oem}-{product}", which holds the version folder "[{machine}_]v{version}" with one folder per content
    /// category, and beside it the downloaded package, its info ("{version folder}.xml") and lock ("{version folder}.lock")
    /// </summary>
    public class WorkspacePathsProvider
    {
        #region Properties

        /// <summary>
        /// INI file of the feature switches and service endpoints of the app, in the app data folder
        /// </summary>
        public static string ApplicationSettingsPath => PathUtils.Combine(ObvaVex.Commissioning.CommissioningConstants.ApplicationDataDir, "ApplicationSettings.ini");

        /// <summary>
        /// Name of the app the folders belong to
        /// </summary>
        public static string AppName { get; set; }

        /// <summary>
        /// Root folder of the contents
        /// </summary>
        public string AppFolder { get; set; }

        public string OemId { get; private set; }

        public string ProductId { get; private set; }

        public string ProjectVersion { get; private set; }

        public string MachineCode { get; private set; }

        /// <summary>
        /// Name of the folder of the product of the connected device ("{oem}-{product}")
        /// </summary>
        public string ActiveDeviceName => this.OemId + "-" + this.ProductId;

        /// <summary>
        /// Folder of the product ("{oem}-{product}")
        /// </summary>
        public string ProductPath => PathUtils.Combine(this.AppFolder, this.ActiveDeviceName);

        /// <summary>
        /// Folder of the product version
        /// </summary>
        public string VersionFolder => PathUtils.Combine(this.ProductPath, (string.IsNullOrEmpty(this.MachineCode) ? string.Empty : this.MachineCode + "_") + "v" + this.ProjectVersion);

        /// <summary>
        /// Manifest of the extracted package
        /// </summary>
        public string ManifestFilePath => PathUtils.Combine(this.VersionFolder, "manifest.xml");

        /// <summary>
        /// Manifest of a downloaded package not extracted yet
        /// </summary>
        public string PackageInfoFilePath => this.VersionFolder + ".xml";

        /// <summary>
        /// Present while a package is being downloaded or extracted
        /// </summary>
        public string PackageLockFilePath => this.VersionFolder + ".lock";

        /// <summary>
        /// Root of the contents (the folder of the personal data for the personal paths)
        /// </summary>
        public string PersonalRootFolder => this.AppFolder;

        /// <summary>
        /// Logs kept on the phone: of the devices and of the app
        /// </summary>
        public string LogsFolder => PathUtils.Combine(this.AppFolder, "logs");

        public string DevicesLogsFolder => PathUtils.Combine(this.LogsFolder, "devices");

        public string SoftwareLogFolder => PathUtils.Combine(this.LogsFolder, "software");

        public string CloningFolder => PathUtils.Combine(this.VersionFolder, "cloning");

        public string ConfigurationsFolder => PathUtils.Combine(this.VersionFolder, "configurations");

        public string DocumentsFolder => PathUtils.Combine(this.VersionFolder, "docs");

        public string CustomFolder => PathUtils.Combine(this.VersionFolder, "custom");

        public string FirmwareFolder => PathUtils.Combine(this.VersionFolder, "firmware");

        public string LocalizationsFolder => PathUtils.Combine(this.VersionFolder, "i18n");

        public string MultistateFolder => PathUtils.Combine(this.VersionFolder, "multistate");

        public string ProfilesFolder => PathUtils.Combine(this.VersionFolder, "profiles");

        /// <summary>
        /// Data presentation filters (data.ini, descr.ini), with the layouts of each kind of screen below
        /// </summary>
        public string DataPresentationFolder => PathUtils.Combine(this.VersionFolder, "data-presentation");

        public string UIDesktopFolder => PathUtils.Combine(this.DataPresentationFolder, "desktop");

        public string UIMobileFolder => PathUtils.Combine(this.DataPresentationFolder, "mobile");

        public string UITabletFolder => PathUtils.Combine(this.DataPresentationFolder, "tablet");

        /// <summary>
        /// Memory layout of the application on the device: commissioning info (*.stc), external data (*.xml) and the CF file
        /// </summary>
        public string MemoryLayoutFolder => PathUtils.Combine(this.VersionFolder, "memory-layout");

        /// <summary>
        /// Reports and exports made for the product version
        /// </summary>
        public string ReportsFolder => PathUtils.Combine(this.VersionFolder, "reports");

        public string WizardFolder => PathUtils.Combine(this.VersionFolder, "wizard");

        public string WizardPath => PathUtils.Combine(this.WizardFolder, "wizard.xml");

        #endregion

        #region Methods

        /// <summary>
        /// Sets the product and the version the paths refer to
        /// </summary>
        public void SetProductPath(string oemId, string productId, string projectVersion, string machineCode)
        {
            this.OemId = oemId;
            this.ProductId = productId;
            this.ProjectVersion = projectVersion;
            this.MachineCode = machineCode;
        }

        /// <summary>
        /// Sets the product and the version from the path of a version folder relative to <see cref="AppFolder"/>
        /// ("{oem}-{product}/[{machine}_]v{version}"; the oem and product are split after the oem GUID when they are GUIDs)
        /// </summary>
        public void SetVersionFolder(string versionFolderPath)
        {
            var parts = versionFolderPath.Split('/', '\\');
            string product = parts[0], version = parts[1];
            int productSplit = product.Length == 73 && Guid.TryParse(product.Substring(0, 36), out _) ? 36 : product.IndexOf('-');
            int versionSplit = version.LastIndexOf("_v", StringComparison.Ordinal);
            this.SetProductPath(product.Substring(0, productSplit), product.Substring(productSplit + 1),
                version.Substring(versionSplit < 0 ? 1 : versionSplit + 2), versionSplit < 0 ? null : version.Substring(0, versionSplit));
        }

        /// <summary>
        /// Sets the product and the version the paths refer to
        /// </summary>
        public void SetProductPath(Guid oemId, Guid productId, string projectVersion, string machineCode)
        {
            this.SetProductPath(oemId.ToString(), productId.ToString(), projectVersion, machineCode);
        }

        #endregion
    }
}
