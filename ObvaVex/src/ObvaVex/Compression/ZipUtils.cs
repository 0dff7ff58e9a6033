using System.IO;
using System.IO.Compression;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;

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

            /// <summary>
            /// Why the extraction failed (null when it did not)
            /// </summary>
            public string Error { get; set; }
        }

        /// <summary>
        /// Extracts the archive file into the folder
        /// </summary>
        public static ExtractResult ExtractZipFile(string zipFile, string folder) => ExtractZipFile(File.OpenRead(zipFile), folder);

        /// <summary>
        /// Adds the files of the folder and of its subfolders to the archive, under the name of the folder
        /// </summary>
        public static void CompressFolder(string folder, ZipOutputStream zip)
        {
            string parent = Path.GetDirectoryName(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar));
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(Path.GetRelativePath(parent, file))) { DateTime = File.GetLastWriteTime(file) });
                using (var stream = File.OpenRead(file))
                {
                    stream.CopyTo(zip);
                }

                zip.CloseEntry();
            }
        }

        /// <summary>
        /// Extracts the archive into the folder (entries outside the folder are refused), if given only when all its entries
        /// are under the top folder <paramref name="rootFolder"/>
        /// </summary>
        public static ExtractResult ExtractZipFile(Stream zip, string folder, string rootFolder = null)
        {
            try
            {
                using (zip)
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Read))
                {
                    if (rootFolder != null && !archive.Entries.All(entry => entry.FullName.StartsWith(rootFolder + "/")))
                    {
                        return new ExtractResult { Error = $"Not a {rootFolder} archive" };
                    }

                    archive.ExtractToDirectory(folder, true);
                }

                return new ExtractResult { Success = true };
            }
            catch (System.Exception ex) when (ex is IOException || ex is InvalidDataException || ex is System.UnauthorizedAccessException)
            {
                return new ExtractResult { Error = ex.Message };
            }
        }
    }
}
