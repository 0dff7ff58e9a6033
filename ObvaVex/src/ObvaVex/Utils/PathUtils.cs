using System.IO;
using System.Linq;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Helpers for file system paths
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// Combines the parts into a path, skipping null or empty parts
        /// </summary>
        public static string Combine(params string[] parts)
        {
            return Path.Combine(parts.Where(part => !string.IsNullOrEmpty(part)).ToArray());
        }

        /// <summary>
        /// Combines a folder with a relative path
        /// </summary>
        public static string Combine(this string folder, string path)
        {
            return Combine(new[] { folder, path });
        }
    }
}
