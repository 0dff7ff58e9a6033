// Stands in for the Acr.Settings package (not served): CrossSettings.Current with the Get/Set the app
// calls, each value kept as JSON under its key in one file in the app's data folder
// (ApplicationData/<entry assembly>/Settings.json, or the file named by OBVAVEX_SETTINGS_FILE).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace Acr.Settings
{
    /// <summary>Settings of the application, kept from one session to the next.</summary>
    public interface ISettings
    {
        /// <summary>Gets the value stored under the key, or the default value if there is none.</summary>
        T Get<T>(string key, T defaultValue = default);

        /// <summary>Stores the value under the key.</summary>
        void Set<T>(string key, T value);
    }

    /// <summary>Gives the settings of the application.</summary>
    public static class CrossSettings
    {
        /// <summary>Gets the settings of the application.</summary>
        public static ISettings Current { get; } = new FileSettings();
    }

    /// <summary>Settings kept in a JSON file (one property a key).</summary>
    internal class FileSettings : ISettings
    {
        private readonly object sync = new object();

        private static string FilePath => Environment.GetEnvironmentVariable("OBVAVEX_SETTINGS_FILE") is string path && path.Length > 0 ? path
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Assembly.GetEntryAssembly()?.GetName().Name ?? "App", "Settings.json");

        public T Get<T>(string key, T defaultValue = default)
        {
            lock (sync)
                return Read().TryGetValue(key, out JsonElement value) ? value.Deserialize<T>() : defaultValue;
        }

        public void Set<T>(string key, T value)
        {
            lock (sync)
            {
                Dictionary<string, JsonElement> values = Read();
                values[key] = JsonSerializer.SerializeToElement(value);
                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(values));
                File.Move(path + ".tmp", path, true);
            }
        }

        /// <summary>Reads the file (no values if it is missing or not valid).</summary>
        private static Dictionary<string, JsonElement> Read()
        {
            try
            {
                return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, JsonElement>();
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                return new Dictionary<string, JsonElement>();
            }
        }
    }
}
