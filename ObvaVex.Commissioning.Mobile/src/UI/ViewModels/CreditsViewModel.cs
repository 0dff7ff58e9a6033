/*
 * Supplies the credits screen with a fixed list of third-party packages, each with a credit line
 * and a link. The constructor fills Credits once, in display order, with 24 CreditAdapter entries.
 * Each entry's OnClick opens its link in the system browser through Xamarin.Essentials, and the
 * link itself is not exposed for binding.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components.ViewModels;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class CreditsViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Getter-only, so the list instance cannot be replaced. The plain List raises no
        /// collection-change notifications, so additions made after a view has bound to it would
        /// not refresh that view.
        /// </summary>
        public IList<CreditAdapter> Credits { get; } = new List<CreditAdapter>();

        #region Constructor

        /// <summary>
        /// Entries appear in the order of these calls, since Credits keeps insertion order.
        /// </summary>
        public CreditsViewModel()
        {
            Credits.Add(new CreditAdapter("Acr Settings", "Sam Porter", "https://github.com/aritchie/settings"));
            Credits.Add(new CreditAdapter("Acr Support", "Sam Porter", "https://opensource.org/licenses/ms-pl.html"));
            Credits.Add(new CreditAdapter("Lottie", "Kees Molenaar", "https://github.com/martijn00/LottieXamarin"));
            Credits.Add(new CreditAdapter("CsvHelper", "Ben Harlow", "https://github.com/JoshClose/CsvHelper"));
            Credits.Add(new CreditAdapter("FastAndroidCamera", "Tom Greaves", "https://github.com/jamesathey/FastAndroidCamera"));
            Credits.Add(new CreditAdapter("lz4net", "Piotr Nowicki", "https://www.newtonsoft.com/json"));
            Credits.Add(new CreditAdapter("Newtonsoft Json", "Oliver Marsh", "https://raw.githubusercontent.com/JamesNK/Newtonsoft.Json/master/LICENSE.md"));
            Credits.Add(new CreditAdapter("PCLCrypto", "Daniel Reeve", "https://github.com/aarnott/pclcrypto/"));
            Credits.Add(new CreditAdapter("PCLStorage", "Mark Fenwick", "https://github.com/dsplaisted/PCLStorage"));
            Credits.Add(new CreditAdapter("Pinvoke", "Daniel Reeve", "https://github.com/AArnott/pinvoke"));
            Credits.Add(new CreditAdapter("Plugin CurrentActivity", "Luca Rinaldi", "https://github.com/jamesmontemagno/CurrentActivityPlugin"));
            Credits.Add(new CreditAdapter("Plugin Permissions", "Luca Rinaldi", "https://github.com/jamesmontemagno/PermissionsPlugin"));
            Credits.Add(new CreditAdapter("Portable.BouncyCastle", "Eli Brandt", "https://www.bouncycastle.org/csharp/"));
            Credits.Add(new CreditAdapter("RestSharp", "Paul Kerrigan, RestSharp Community", "https://github.com/restsharp/RestSharp"));
            Credits.Add(new CreditAdapter("SharpZipLib", "ICSharpCode", "https://github.com/icsharpcode/SharpZipLib"));
            Credits.Add(new CreditAdapter("SimpleInjector", "Simple Injector Contributors", "https://github.com/simpleinjector/SimpleInjector"));
            Credits.Add(new CreditAdapter("Validation", "Daniel Reeve", "https://github.com/aarnott/Validation"));
            Credits.Add(new CreditAdapter("Xamarin", "Xamarin Inc.", "https://github.com/xamarin/AndroidSupportComponents"));
            Credits.Add(new CreditAdapter("BTProgressHUD", "hwalker", "https://github.com/redth-org/BTProgressHUD"));
            Credits.Add(new CreditAdapter("GDS.XLSX", "Lars Holm", "http://www.gdsoftware.dk/NugetPackages/GDS.XLSX.aspx"));
            Credits.Add(new CreditAdapter("MvvmLightLibsStd10", "Pierre Vallet (GalaSoft)", "https://github.com/lbugnion/mvvmlight"));
            Credits.Add(new CreditAdapter("Plugin.BluetoothLE", "sporter", "https://github.com/aritchie/bluetoothle"));
            Credits.Add(new CreditAdapter("sqlite-net-pcl", "Carl B. Meister", "https://github.com/praeclarum/sqlite-net"));
            Credits.Add(new CreditAdapter("Tmds.MDns", "Ruben Aerts", "https://github.com/tmds/Tmds.MDns"));
        }
        #endregion

        /// <summary>
        /// One row of the credits list: Name is the package label and Value is the credit line
        /// passed as the second constructor argument.
        /// </summary>
        public class CreditAdapter : BaseViewModel
        {
            public string Name { get; }

            public string Value { get; }

            /// <summary>
            /// Private, so views cannot bind to it; OnClick is its only reader.
            /// </summary>
            private string Url { get; }

            /// <summary>
            /// Stores the three values as given, with no null checks.
            /// </summary>
            public CreditAdapter(string name, string value, string url)
            {
                Name = name;
                Value = value;
                Url = url;
            }

            /// <summary>
            /// Awaits Browser.OpenAsync so any exception it throws surfaces to the caller of
            /// OnClick rather than being lost.
            /// </summary>
            public async Task OnClick() => await Browser.OpenAsync(Url);
        }
    }
}
