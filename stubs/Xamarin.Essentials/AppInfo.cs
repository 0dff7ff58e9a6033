// Stands in for Xamarin.Essentials.AppInfo (the served package throws off-platform): the name of the app is
// the name of the program that runs it.
using System.Reflection;

namespace Xamarin.Essentials
{
    /// <summary>Information on the app.</summary>
    public static class AppInfo
    {
        /// <summary>Gets the name of the app.</summary>
        public static string Name => Assembly.GetEntryAssembly()?.GetName().Name;
    }
}
