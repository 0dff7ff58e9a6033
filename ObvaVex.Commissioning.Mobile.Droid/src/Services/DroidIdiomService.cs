using ObvaVex.Commissioning.Mobile.Services.Contracts;
using Device = Xamarin.Forms.Device;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    /// <summary>
    /// The kind of device the app runs on (phone or tablet), as Xamarin.Forms tells it
    /// </summary>
    public class DroidIdiomService : IIdiomService
    {
        public string GetIdiom()
        {
            return Device.Idiom.ToString();
        }

        public TargetIdiom GetTargetIdiom()
        {
            return (TargetIdiom)Device.Idiom;
        }
    }
}
