using System;
using System.IO;

namespace ObvaVex.Modbus.Message
{
    /// <summary>
    /// Keeps files read from the devices in a folder for some days
    /// </summary>
    public class FileCacheManager
    {
        private readonly string folder;
        private readonly int days;

        /// <summary>
        /// Initializes the cache
        /// </summary>
        /// <param name="folder">Folder holding the files</param>
        /// <param name="days">Days a file is kept</param>
        public FileCacheManager(string folder, int days)
        {
            this.folder = folder;
            this.days = days;
        }

        /// <summary>
        /// Gets the path of a cached file, or null if missing or expired
        /// </summary>
        public string Retrieve(string name)
        {
            string path = Path.Combine(folder, name);
            if (File.Exists(path) && File.GetLastWriteTimeUtc(path) > DateTime.UtcNow.AddDays(-days))
            {
                return path;
            }
            return null;
        }

        /// <summary>
        /// Stores a file
        /// </summary>
        public void Store(string name, byte[] contents)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, name), contents);
        }
    }
}
