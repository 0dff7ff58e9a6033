// Stands in for Xamarin.Essentials.Browser (the served package throws off-platform): there is no
// browser on the text screen, so the address to open is written on the standard output.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>Opens web addresses.</summary>
    public static class Browser
    {
        /// <summary>Opens the address; here it is written on the standard output.</summary>
        /// <param name="uri">Address to open.</param>
        /// <returns>True (the address was handed over).</returns>
        public static Task<bool> OpenAsync(string uri)
        {
            Console.WriteLine("Browser: " + uri);
            return Task.FromResult(true);
        }
    }
}
