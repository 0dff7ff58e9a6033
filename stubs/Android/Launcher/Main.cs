// Stands in for the Android launcher (compiled into the app's own project, see its csproj): starts the
// phone stand-in with the app.
namespace AndroidHost
{
    internal static class Launcher
    {
        private static int Main(string[] args) => Phone.Run(args);
    }
}
