// Stands in for Xamarin.Essentials.DeviceDisplay (the served package throws off-platform): the text phone has no
// screen that turns off, so keeping it on is only remembered.
namespace Xamarin.Essentials
{
    /// <summary>The display of the phone.</summary>
    public static class DeviceDisplay
    {
        /// <summary>Gets or sets if the screen is kept on.</summary>
        public static bool KeepScreenOn { get; set; }
    }
}
