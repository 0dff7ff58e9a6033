/*
 * Builds, once per process, the set of cultures the app offers and lets SetLanguage choose the UI
 * culture from it. The set holds en-US, any supported language that shares the device language's
 * prefix, and any extra configured languages, each mapped to a capitalised native name. The device
 * language comes from the subclass's GetSystemLanguage, reached through the IoC container on first
 * use. Formatting culture is always set to en-US, whatever language is chosen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Utils;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public abstract class LanguageService
    {
        private static Dictionary<string, string> managedLanguages;

        protected static Dictionary<string, string> ManagedLanguages
        {
            get
            {
                if(managedLanguages == null)
                {                    
                    managedLanguages = new Dictionary<string, string>();
                    string[] local = ApplicationConstants.SupportedLanguages.ToArray();
                    // Keeps en-US plus entries that start with the device language's part before
                    // the first hyphen, so a device language of "fr-CA" keeps any "fr-..." entry.
                    local = local.Where(l => l.Equals("en-US") || l.StartsWith(IoC.Instance.Resolve<LanguageService>().GetSystemLanguage().Split('-').First(), StringComparison.InvariantCultureIgnoreCase)).ToArray();

                    if(!string.IsNullOrWhiteSpace(ApplicationSettings.EnableLanguages))
                        local = local.Concat(ApplicationSettings.EnableLanguages.Split(',')).ToArray();

                    foreach(string l in local)
                    {
                        CultureInfo c;
                        try
                        {
                            // Names that are not valid cultures throw here and are skipped.
                            c = new CultureInfo(l);
                        }
                        catch
                        {                        
                            continue;
                        }
                        
                        // Inputs resolving to the same culture name are added once; the display
                        // text is the native name cut at the first '(' and passed through
                        // FirstCharToUpper.
                        if(!managedLanguages.Keys.Contains(c.Name))
                            managedLanguages.Add(c.Name, c.NativeName.Split('(').First().FirstCharToUpper());
                    }
                }
                return managedLanguages;
            }
        }

        public abstract string GetSystemLanguage();

        public static void SetLanguage(string language)
        {
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
            // An exact key match wins; otherwise the first key, ordered by display name, that
            // shares the language prefix; with no prefix match, en-US. For "de-AT" with only
            // "de-DE" managed, the UI culture becomes de-DE.
            CultureInfo.DefaultThreadCurrentUICulture = ManagedLanguagesKeys.Any(l => l.StartsWith(language.Split('-').First(), StringComparison.InvariantCultureIgnoreCase)) ? new CultureInfo(ManagedLanguagesKeys.FirstOrDefault(l => l.Equals(language)) ?? ManagedLanguagesKeys.FirstOrDefault(l => l.StartsWith(language.Split('-').First(), StringComparison.InvariantCultureIgnoreCase))) : new CultureInfo("en-US");
        }

        /// <summary>
        /// Keys and values are both sorted by display name, so the two arrays line up index by
        /// index.
        /// </summary>
        public static string[] ManagedLanguagesKeys => ManagedLanguages.OrderBy(item => item.Value).Select(item => item.Key).ToArray();

        public static string[] ManagedLanguagesValues => ManagedLanguages.OrderBy(item => item.Value).Select(item => item.Value).ToArray();
    }
}
