using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Presenters
{
    /// <summary>A local package of the packets manager.</summary>
    public class PackageAdapter
    {
        /// <summary>Gets or sets the OEM, product, version and machine of the package.</summary>
        public string OemID { get; set; }
        public string ProjectGuid { get; set; }
        public string Version { get; set; }
        public string MachineCode { get; set; }

        /// <summary>Gets or sets the paths of the package.</summary>
        public WorkspacePathsProvider PathProvider { get; set; }

        /// <summary>Gets or sets whether the package is the one of the connected device.</summary>
        public bool IsConnected { get; set; }

        /// <summary>Gets or sets whether the content manager has an update for the package.</summary>
        public bool UpdateAvailable { get; set; }
    }
}
