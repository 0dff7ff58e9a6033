using System.Collections.Generic;
using System.Xml.Linq;

namespace ObvaVex.Components.Services
{
    /// <summary>Service to be used to save/load most important settings.</summary>
    public interface ISettingsService
    {
        /// <summary>Loads the configuration file.</summary>
        /// <param name="filePath">Path to the file to be loaded.</param>
        void Load(string filePath = null);

        /// <summary>Loads a setting inside a specific section.</summary>
        /// <param name="section">Name of the section.</param>
        /// <param name="name">Name of the setting.</param>
        /// <returns>The setting element.</returns>
        XElement LoadSettings(string section, string name);

        /// <summary>Loads all setting inside a specific section.</summary>
        /// <param name="section">Name of the section.</param>
        /// <returns>Collection of elements inside this section.</returns>
        IEnumerable<XElement> LoadSettings(string section);

        /// <summary>Saves the settings of the application to a file path.</summary>
        /// <param name="filePath">Path of the file to be saved.</param>
        void Save(string filePath);

        /// <summary>Saves a setting inside a specific section (will override setting if it already exists).</summary>
        /// <param name="section">Name of the section.</param>
        /// <param name="name">Name of the setting.</param>
        /// <param name="element">The setting element.</param>
        void SaveSettings(string section, string name, XElement element);

        /// <summary>Saves all setting inside a specific section (will override settings if they already exists).</summary>
        /// <param name="section">Name of the section.</param>
        /// <param name="elements">Collection of elements inside this section.</param>
        void SaveSettings(string section, IEnumerable<XElement> elements);

        /// <summary>Unload the settings file so it can be changed by other application.</summary>
        /// <remarks>The service will reload the file again when option is required.</remarks>
        void Unload();
    }
}
