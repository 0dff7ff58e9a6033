using System;
using System.IO;

namespace ObvaVex.Utils
{
    /// <summary>
    /// File operations that do not throw
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// Deletes the file if it exists, ignoring failures
        /// </summary>
        public static void DeleteSafe(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Moves a file, creating the destination folder and replacing an existing file when <paramref name="overwrite"/> is set
        /// </summary>
        public static void MoveSafe(string source, string destination, bool overwrite)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination)));
            File.Move(source, destination, overwrite);
        }

        /// <summary>
        /// Gets the path of a new temporary file
        /// </summary>
        /// <param name="create">Creates the empty file when true</param>
        public static string GetTempFile(bool create)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp");
            if (create)
            {
                File.Create(path).Dispose();
            }

            return path;
        }
    }
}
