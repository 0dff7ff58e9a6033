/*
 * Supplies the base URL of the app's bundled Android assets.
 */
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidBaseUrl : IBaseUrl
    {
        public string Get()
        {
            return "file:///android_asset/";
        }
    }
}
