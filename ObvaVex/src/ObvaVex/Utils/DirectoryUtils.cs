using System.IO;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Folder operations
    /// </summary>
    public static class DirectoryUtils
    {
        /// <summary>
        /// Creates the folder when it does not exist
        /// </summary>
        public static void CreateDirIfNeeded(string path)
        {
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Moves a folder; when the move fails (another volume, a locked entry) its contents are copied and the source removed
        /// </summary>
        public static void MoveSafe(string source, string destination)
        {
            CreateDirIfNeeded(Path.GetDirectoryName(Path.GetFullPath(destination)));
            try
            {
                Directory.Move(source, destination);
                return;
            }
            catch (IOException)
            {
            }

            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(destination, Path.GetRelativePath(source, file));
                CreateDirIfNeeded(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }

            Directory.Delete(source, true);
        }
    }
}
