using System.IO;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    /// <summary>
    /// Working folders of the app
    /// </summary>
    public static class FileManager
    {
        /// <summary>
        /// Gets the folder of the temporary files of the app (in its data folder), created when missing
        /// </summary>
        public static string GetTempPath()
        {
            string path = PathUtils.Combine(CommissioningConstants.ApplicationDataDir, "Temp");
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
