using System.IO;
using System.IO.Compression;

namespace ObvaVex.Compression
{
    /// <summary>
    /// Zip archives
    /// </summary>
    public static class ZipUtils
    {
        /// <summary>
        /// Result of an extraction
        /// </summary>
        public class ExtractResult
        {
            public bool Success { get; set; }
        }

        /// <summary>
        /// Extracts the archive into the folder (entries outside the folder are refused)
        /// </summary>
        public static ExtractResult ExtractZipFile(Stream zip, string folder)
        {
            try
            {
                using (zip)
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Read))
                {
                    archive.ExtractToDirectory(folder, true);
                }

                return new ExtractResult { Success = true };
            }
            catch (System.Exception ex) when (ex is IOException || ex is InvalidDataException || ex is System.UnauthorizedAccessException)
            {
                return new ExtractResult();
            }
        }
    }
}
