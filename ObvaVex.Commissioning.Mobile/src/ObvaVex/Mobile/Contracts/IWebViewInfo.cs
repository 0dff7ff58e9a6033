namespace ObvaVex.Mobile.Contracts
{
    /// <summary>
    /// The web view component of the platform, whose name and version the info page shows
    /// </summary>
    public interface IWebViewInfo
    {
        /// <summary>
        /// Gets the web view component in use
        /// </summary>
        WebViewInfo GetCurrent();
    }

    /// <summary>
    /// Name and version of a web view component
    /// </summary>
    public class WebViewInfo
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }
}
