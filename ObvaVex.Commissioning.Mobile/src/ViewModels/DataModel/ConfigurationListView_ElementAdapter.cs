using System;
using System.Collections.Generic;
using ObvaVex.Commissioning.DataModels;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    /// <summary>An entry of the configurations list: a configuration file, a folder or the way back to the parent folder.</summary>
    public class ConfigurationListView_ElementAdapter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationListView_ElementAdapter"/> class.
        /// </summary>
        /// <param name="path">The path of the file or folder.</param>
        /// <param name="configuration">The configuration of the file; null for a folder.</param>
        /// <param name="type">The type of configuration list the entry belongs to.</param>
        public ConfigurationListView_ElementAdapter(string path, Configuration configuration, ConfigurationType type)
        {
            Path = path;
            Configuration = configuration;
            Type = type;
        }

        /// <summary>Gets the path of the file or folder.</summary>
        public string Path { get; }

        /// <summary>Gets the configuration of the file (null for a folder).</summary>
        public Configuration Configuration { get; }

        /// <summary>Gets the type of configuration list the entry belongs to.</summary>
        public ConfigurationType Type { get; }

        /// <summary>Gets or sets whether the entry is the root configurations folder of a list.</summary>
        public bool IsRootFolder { get; set; }

        /// <summary>Gets or sets whether the entry leads back to the parent folder.</summary>
        public bool IsBackFolder { get; set; }

        /// <summary>Gets whether the entry is a folder.</summary>
        public bool IsFolder => Configuration == null;

        /// <summary>Gets the shown name: the configuration name, else the folder name.</summary>
        public string Name => Configuration?.Name ?? System.IO.Path.GetFileName(Path);

        /// <summary>Gets the folder the entry is shown in.</summary>
        public string ParentPath => System.IO.Path.GetDirectoryName(Path);

        /// <summary>Gets the folder opened by the entry (the parent folder for the way back).</summary>
        public string TargetPath => IsBackFolder ? System.IO.Path.GetDirectoryName(ParentPath) : Path;

        /// <summary>Gets or sets the actions of the context menu of the entry, by their text.</summary>
        public Func<ConfigurationListView_ElementAdapter, Dictionary<string, Action<ConfigurationListView_ElementAdapter>>> GetMenuActions { get; set; }
    }
}
