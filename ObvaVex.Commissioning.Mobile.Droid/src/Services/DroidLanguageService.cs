/*
 * Reports the system language as the default Java locale's language and country joined by a
 * hyphen, such as "it-IT".
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using Java.Util;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidLanguageService : LanguageService
    {
        public override string GetSystemLanguage()
        {
            Locale locale = Locale.Default;
            return locale.Language + "-" + locale.Country;
        }

        
    }
}
