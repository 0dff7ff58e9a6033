/*
 * Builds workspace packages on disk from test data and opens them through SampleWorkspace. The
 * test folders are a zip at VersionFolder plus ".zip" and a package.xml at PackageInfoFilePath.
 * Ensure returns null on success and an error message otherwise. The tests cover extraction,
 * localized labels, visibility that depends on a watched value, personal configurations when the
 * package has none, and the offline error when the package is missing.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Xunit;

namespace ObvaVex.Tests.Workspace
{
    [Collection("Workspace")]
    public class WorkspacePackageTests
    {
        private const string Oem = "OEM1", Product = "PRD1";
        private readonly WorkspacePathsProvider paths = new WorkspacePathsProvider();

        public WorkspacePackageTests()
        {
            // Each test gets its own temporary data directory and the offline platform, so nothing
            // can be downloaded.
            CommissioningConstants.ApplicationDataDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            IoC.Instance.Register<IPlatformService, OfflinePlatform>(true);
            // The package paths sit under the cloud cache for this OEM and product at version 1.0,
            // with no machine code.
            this.paths.AppFolder = CommissioningConstants.CloudCacheDir;
            this.paths.SetProductPath(Oem, Product, "1.0", null);
        }

        private string Ensure() => WorkspacePackageProvider.EnsureWorkspacePackage(this.paths, null, false, "desktop", "applica", new[] { "profiles" }, new[] { "en" }, null, null, null);

        [Fact]
        public void SamplePackage_IsExtractedAndOpensWithLabelsCategoriesAndVisibility()
        {
            Directory.CreateDirectory(this.paths.ProductPath);
            // Zipping with the base directory included keeps the package's top folder inside the
            // archive.
            ZipFile.CreateFromDirectory(Path.Combine("Data", "SamplePackage"), this.paths.VersionFolder + ".zip", CompressionLevel.Fastest, true);
            File.Copy(Path.Combine("Data", "package.xml"), this.paths.PackageInfoFilePath);
            // A null result means the package was found locally and extracted.
            Assert.Null(this.Ensure());
            // The revision comes from the copied package.xml.
            Assert.Equal("r1", WorkspacePackageProvider.GetCurrentRevision(this.paths).PackageRevision);

            // The Italian UI culture is why the Setpoint description below is the Italian label.
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("it-IT");
            var workspace = new SampleWorkspace(Oem, Product);
            var data = workspace.TryGetWorkspaceData(CommissioningInfo.Load(Path.Combine("Data", "Commissioning.stc")));
            Assert.True(workspace.Open(data));

            Assert.Equal(new[] { "Installer" }, workspace.Workspace.Profiles.Select(p => p.Name));
            Assert.Equal(new[] { "AlarmLog1" }, workspace.Workspace.Alarms);
            Assert.Contains(workspace.AvailableTags, t => t.Name == "Control");
            Assert.Equal("Valore impostato", workspace.Workspace.GetParameter("Setpoint").Description);
            Assert.Equal("25", workspace.Workspace.Configurations.Single().Parameters["Setpoint"]);

            workspace.Workspace.Parameters.ForEach(p => p.Watch = new MemoryWatch());
            workspace.ActiveProfile = workspace.Workspace.Profiles[0];
            Assert.True(workspace.IsConfigurationAvailable);
            // At first only Enable is visible. Setpoint appears once Enable's watched value
            // becomes true.
            Assert.Equal(new[] { "Enable" }, workspace.VisibleParameters.Select(p => p.Name));
            workspace.Workspace.GetParameter("Enable").Watch.Write(new ValueUnion(true));
            Assert.Equal(new[] { "Enable", "Setpoint" }, workspace.VisibleParameters.Select(p => p.Name));
        }

        [Fact]
        public void PackageWithoutConfigurations_OpensWithThePersonalOnes()
        {
            // the dynamic package has no configurations folder; one configuration saved on the phone
            Directory.CreateDirectory(this.paths.ProductPath);
            ZipFile.CreateFromDirectory(Path.Combine("Data", "DynamicPackage"), this.paths.VersionFolder + ".zip", CompressionLevel.Fastest, true);
            File.Copy(Path.Combine("Data", "package.xml"), this.paths.PackageInfoFilePath);
            Assert.Null(this.Ensure());
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            var workspace = new SampleWorkspace(Oem, Product);
            // Personal paths are separate from the package paths and are set up on their own
            // before the configuration is saved there.
            workspace.PersonalPaths.SetProductPath(Oem, Product, "1.0", null);
            new ConfigurationData("Mine") { Type = ConfigurationType.Personal }.Save(Path.Combine(Directory.CreateDirectory(workspace.PersonalPaths.ConfigurationsFolder).FullName, "Mine.stconfiguration"), true);

            Assert.True(workspace.Open(workspace.TryGetWorkspaceData(CommissioningInfo.Load(Path.Combine("Data", "Dynamic.stc")))));

            // Extracting this package creates no configurations folder, so the only configuration
            // is the personal one.
            Assert.False(Directory.Exists(this.paths.ConfigurationsFolder));
            Assert.Equal(new[] { "Mine" }, workspace.Workspace.Configurations.Select(c => c.Name));
        }

        [Fact]
        public void MissingPackage_OfflineGivesDownloadError()
        {
            // No zip is present and the platform is offline, so Ensure returns the
            // download-failure message.
            Assert.StartsWith(CommissioningStrings.UnableToDownloadContent, this.Ensure());
            // A failed download must leave no extracted version folder behind.
            Assert.False(Directory.Exists(this.paths.VersionFolder));
        }
    }
}
