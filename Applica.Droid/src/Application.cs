namespace Applica.Droid
{
    /// <summary>
    /// The Applica app process.
    /// </summary>
    public class Application : global::Android.App.Application
    {
        /// <summary>
        /// The theme of the activities (from Android 11).
        /// </summary>
        public const string Android11Theme = "@style/Android11Theme";
    }
}
