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
        /// Root folder of the contents
        /// </summary>
        public string AppFolder { get; set; }

        public string OemId { get; private set; }

        public string ProductId { get; private set; }

        public string ProjectVersion { get; private set; }

        public string MachineCode { get; private set; }

        /// <summary>
        /// Folder of the product ("{oem}-{product}")
        /// </summary>
        public string ProductPath => PathUtils.Combine(this.AppFolder, this.OemId + "-" + this.ProductId);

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

        public string CloningFolder => PathUtils.Combine(this.VersionFolder, "cloning");

        public string ConfigurationsFolder => PathUtils.Combine(this.VersionFolder, "configurations");

        public string DocumentsFolder => PathUtils.Combine(this.VersionFolder, "docs");

        public string LocalizationsFolder => PathUtils.Combine(this.VersionFolder, "i18n");

        public string MultistateFolder => PathUtils.Combine(this.VersionFolder, "multistate");

        public string ProfilesFolder => PathUtils.Combine(this.VersionFolder, "profiles");

        public string UIDesktopFolder => PathUtils.Combine(this.VersionFolder, "data-presentation", "desktop");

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
        /// Sets the product and the version the paths refer to
        /// </summary>
        public void SetProductPath(Guid oemId, Guid productId, string projectVersion, string machineCode)
        {
            this.SetProductPath(oemId.ToString(), productId.ToString(), projectVersion, machineCode);
        }

        #endregion
    }
}
