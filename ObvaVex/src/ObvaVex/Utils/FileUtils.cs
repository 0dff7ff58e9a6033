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
        /// Copies a file, creating the destination folder, ignoring failures
        /// </summary>
        public static void CopySafe(string source, string destination, bool overwrite)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination)));
                File.Copy(source, destination, overwrite);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Deletes the files and folders in the folder, keeping the folder, ignoring failures
        /// </summary>
        public static void EraseFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            foreach (var file in Directory.GetFiles(path))
            {
                DeleteSafe(file);
            }

            foreach (var folder in Directory.GetDirectories(path))
            {
                DeleteFolder(folder);
            }
        }

        /// <summary>
        /// Deletes the folder and its content if it exists, ignoring failures
        /// </summary>
        public static void DeleteFolder(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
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
