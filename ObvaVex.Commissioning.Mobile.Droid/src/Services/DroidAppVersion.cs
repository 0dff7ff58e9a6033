/*
 * Reads the installed package's version name and numeric version code from the package manager of
 * the application context.
 */
using Android.Content;
using Android.OS;
using Xamarin.Essentials;
using AndroidX.Core.Content.PM;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    internal class DroidAppVersion 
    {
        public static string GetVersion()
        {
            var context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        #pragma warning disable CA1416 // Garantisce che questa API non venga chiamata su piattaforme antecedenti a quella supportata
        /// <summary>
        /// The branch is chosen at runtime from the device's API level.
        /// </summary>
        public static long GetBuild()
        {
            var context = Android.App.Application.Context;
            var info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            long build;
            // Below API 28 only the obsolete int code exists. From API 28 on, the compat helper
            // returns the full long code.
            if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.P)
            {
#pragma warning disable CS0618 // Elemento obsoleto
                build = info.VersionCode;
#pragma warning restore CS0618 // Elemento obsoleto
            }
            else
            {
                build = PackageInfoCompat.GetLongVersionCode(info);
            }

            return build;
        }
        #pragma warning restore CA1416 // Convalida la compatibilità della piattaforma
    }
}
