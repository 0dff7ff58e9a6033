// Stands in for Xamarin.Essentials.Share (the served package throws off-platform): there is no share
// sheet here, so the shared files are copied into one folder, ApplicationData/<entry assembly>/Shared
// (or the folder named by OBVAVEX_SHARE_DIR), where the user (or a test) finds them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>A file to share.</summary>
    public class ShareFile
    {
        /// <summary>Initializes a new instance of the <see cref="ShareFile"/> class.</summary>
        /// <param name="fullPath">Full path of the file.</param>
        public ShareFile(string fullPath) => FullPath = fullPath;

        /// <summary>Gets the full path of the file.</summary>
        public string FullPath { get; }
    }

    /// <summary>Request to share one file.</summary>
    public class ShareFileRequest
    {
        /// <summary>Gets or sets the title of the share sheet.</summary>
        public string Title { get; set; }

        /// <summary>Gets or sets the file to share.</summary>
        public ShareFile File { get; set; }
    }

    /// <summary>Request to share several files.</summary>
    public class ShareMultipleFilesRequest
    {
        /// <summary>Gets or sets the title of the share sheet.</summary>
        public string Title { get; set; }

        /// <summary>Gets or sets the files to share.</summary>
        public List<ShareFile> Files { get; set; }
    }

    /// <summary>Shares files with other applications.</summary>
    public static class Share
    {
        /// <summary>Gets the folder the shared files are copied to.</summary>
        public static string Folder => Environment.GetEnvironmentVariable("OBVAVEX_SHARE_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                            Assembly.GetEntryAssembly()?.GetName().Name ?? "ObvaVex", "Shared");

        /// <summary>Shares one file.</summary>
        public static Task RequestAsync(ShareFileRequest request) => Copy(new[] { request.File });

        /// <summary>Shares several files.</summary>
        public static Task RequestAsync(ShareMultipleFilesRequest request) => Copy(request.Files);

        private static Task Copy(IEnumerable<ShareFile> files)
        {
            Directory.CreateDirectory(Folder);
            foreach (ShareFile file in files)
                File.Copy(file.FullPath, Path.Combine(Folder, Path.GetFileName(file.FullPath)), true);
            return Task.CompletedTask;
        }
    }
}
