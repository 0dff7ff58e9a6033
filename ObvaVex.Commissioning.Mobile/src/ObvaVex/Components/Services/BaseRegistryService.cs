using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ObvaVex.Components.Services
{
    /// <summary>Base of the registry services: typed access to the registries, stored by the derived class.</summary>
    public abstract class BaseRegistryService : IRegistryService
    {
        #region Fields
        private readonly object sync = new object();
        private RegistryData editData;
        private int editCount;
        #endregion

        #region Methods
        /// <summary>Start batch edition. Writes are cached and the file operations are skipped until EndEdit is called.</summary>
        public void BeginEdit()
        {
            lock (sync)
            {
                if (editCount++ == 0)
                    editData = Load();
            }
        }

        /// <summary>End editing the registry.</summary>
        public void EndEdit()
        {
            lock (sync)
            {
                if (editCount == 0 || --editCount > 0)
                    return;

                Serialize(editData);
                editData = null;
            }
        }

        /// <summary>Gets the list of keys in the file.</summary>
        /// <returns>Collection of keys.</returns>
        public IEnumerable<string> GetKeys()
        {
            lock (sync)
                return (editData ?? Load()).Values.Keys.ToList();
        }

        /// <summary>Gets the specified registry value. This value will be converted to the asked type.</summary>
        /// <typeparam name="T">Expected type of the registry value.</typeparam>
        /// <param name="key">Key of the registry to be get.</param>
        /// <param name="value">Value of the object found on the file. Default value if not found.</param>
        /// <param name="defaultValue">Default value to be used if registry is not found.</param>
        /// <returns>True if the registry exists. False if default value was used.</returns>
        public bool TryGetValue<T>(string key, out T value, T defaultValue = default)
        {
            value = defaultValue;
            lock (sync)
            {
                if (key == null || !(editData ?? Load()).Values.TryGetValue(key, out string text))
                    return false;

                try
                {
                    value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>Sets the registry value on the application settings file, written in the invariant culture.</summary>
        /// <typeparam name="T">Type of the registry value.</typeparam>
        /// <param name="key">Key of the registry to be set.</param>
        /// <param name="value">Value to be set as registry value.</param>
        /// <returns>True if the value could be successfully stored on file.</returns>
        public bool TrySetValue<T>(string key, T value)
        {
            if (key == null)
                return false;

            string text = value == null ? null : TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
            return Change(data =>
            {
                if (text == null)
                    return data.Values.Remove(key) ? 1 : 0;

                data.Values[key] = text;
                return 1;
            }) >= 0;
        }

        /// <summary>Removes a registry identified by the given key from the file.</summary>
        /// <param name="key">Key of the registry to be removed.</param>
        /// <returns>True if operation completed successfully.</returns>
        public bool Remove(string key) => RemoveMultiple(new[] { key }) > 0;

        /// <summary>Removes multiple registries from the file.</summary>
        /// <param name="keys">Collection of keys of the registries to be removed.</param>
        /// <returns>Total amount of registries removed.</returns>
        public int RemoveMultiple(IEnumerable<string> keys)
        {
            List<string> list = keys?.Where(k => k != null).ToList() ?? new List<string>();
            return Math.Max(0, Change(data => list.Count(data.Values.Remove)));
        }

        /// <summary>Gets the data stored in a previous session or create a new (empty) set of settings.</summary>
        /// <returns>The settings.</returns>
        protected abstract RegistryData Deserialize();

        /// <summary>Stores the data in an app-dependent way such that it can be read in a subsequent session.</summary>
        /// <param name="data">Data to save.</param>
        protected abstract void Serialize(RegistryData data);

        /// <summary>Reads the stored registries (an empty set if they cannot be read).</summary>
        private RegistryData Load()
        {
            RegistryData data;
            try
            {
                data = Deserialize() ?? new RegistryData();
            }
            catch (Exception)
            {
                data = new RegistryData();
            }

            data.Values ??= new Dictionary<string, string>();
            return data;
        }

        /// <summary>Applies a change to the registries and stores them, unless a batch edition is open.</summary>
        /// <param name="change">Change that returns the number of registries changed.</param>
        /// <returns>The number of registries changed, or -1 if they could not be stored.</returns>
        private int Change(Func<RegistryData, int> change)
        {
            lock (sync)
            {
                try
                {
                    RegistryData data = editData ?? Load();
                    int count = change(data);
                    if (editData == null && count > 0)
                        Serialize(data);
                    return count;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }
        #endregion
    }
}
