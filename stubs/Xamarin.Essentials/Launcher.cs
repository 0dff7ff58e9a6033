// Stands in for Xamarin.Essentials.Launcher, OpenFileRequest and ReadOnlyFile (the served package throws
// off-platform): there is no viewer app on the text screen, so the file to open is written on the standard output.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>Opens files with the apps of the phone.</summary>
    public static class Launcher
    {
        /// <summary>Opens the file of the request; here its path is written on the standard output.</summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine("Launcher: " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    /// <summary>Request to open a file.</summary>
    public class OpenFileRequest
    {
        /// <summary>Gets or sets the file to open.</summary>
        public ReadOnlyFile File { get; set; }
    }

    /// <summary>A file given to another app.</summary>
    public class ReadOnlyFile
    {
        /// <summary>Creates the file of the path.</summary>
        public ReadOnlyFile(string fullPath) => FullPath = fullPath;

        /// <summary>Gets the path of the file.</summary>
        public string FullPath { get; }
    }
}
