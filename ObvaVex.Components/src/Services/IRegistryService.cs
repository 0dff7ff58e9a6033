using System;
using System.Collections.Generic;

namespace ObvaVex.Components.Services
{
    /// <summary>Interface to be used to edit the application registries.</summary>
    public interface IRegistryService
    {
        /// <summary>Start batch edition. Writes are cached and the file operations are skipped until EndEdit is called.</summary>
        void BeginEdit();

        /// <summary>End editing the registry.</summary>
        void EndEdit();

        /// <summary>Gets the list of keys in the file.</summary>
        /// <returns>Collection of keys.</returns>
        IEnumerable<string> GetKeys();

        /// <summary>Gets the specified registry value. This value will be converted to the asked type.</summary>
        /// <typeparam name="T">Expected type of the registry value.</typeparam>
        /// <param name="key">Key of the registry to be get.</param>
        /// <param name="value">Value of the object found on the file. Default value if not found.</param>
        /// <param name="defaultValue">Default value to be used if registry is not found.</param>
        /// <returns>True if the registry exists. False if default value was used.</returns>
        bool TryGetValue<T>(string key, out T value, T defaultValue = default);

        /// <summary>Sets the registry value on the application settings file. Uses current thread culture.</summary>
        /// <typeparam name="T">Type of the registry value.</typeparam>
        /// <param name="key">Key of the registry to be set.</param>
        /// <param name="value">Value to be set as registry value.</param>
        /// <returns>True if the value could be successfully stored on file.</returns>
        bool TrySetValue<T>(string key, T value);

        /// <summary>Removes a registry identified by the given key from the file.</summary>
        /// <param name="key">Key of the registry to be removed.</param>
        /// <returns>True if operation completed successfully.</returns>
        bool Remove(string key);

        /// <summary>Removes multiple registries from the file.</summary>
        /// <param name="keys">Collection of keys of the registries to be removed.</param>
        /// <returns>Total amount of registries removed.</returns>
        int RemoveMultiple(IEnumerable<string> keys);
    }
}
