using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Presenters;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    /// <summary>A product of the packets manager, as its manifest names it, with its local packages.</summary>
    public class ManifestPackageAdapter
    {
        /// <summary>Gets or sets the OEM, product, version and machine of the manifest.</summary>
        public string OemID { get; set; }
        public string ProjectGuid { get; set; }
        public string Version { get; set; }
        public string MachineCode { get; set; }

        /// <summary>Gets or sets whether a package of the product is the one of the connected device.</summary>
        public bool IsConnected { get; set; }

        /// <summary>Gets the local packages of the product.</summary>
        public List<PackageAdapter> PackageAdapterList { get; } = new List<PackageAdapter>();

        /// <summary>Gets whether the content manager has an update for a package of the product.</summary>
        public bool IsUpdateAvailable => PackageAdapterList.Any(package => package.UpdateAvailable);

        /// <summary>Gets the revision of the extracted package (null while none is).</summary>
        public string Revision => PackageAdapterList.Select(package => WorkspacePackageProvider.GetCurrentRevision(package.PathProvider)?.PackageRevision).FirstOrDefault(revision => revision != null);

        /// <summary>Gets or sets the actions of the context menu of the product, by their text.</summary>
        public Func<ManifestPackageAdapter, Dictionary<string, Action<ManifestPackageAdapter>>> GetMenuActions { get; set; }
    }
}
