using System;
using System.Collections.Generic;
using System.Net;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.CustomControls
{
    /// <summary>
    /// A browser of one address with its cookies; the platform renderer loads it and tells when the page is loaded or fails.
    /// </summary>
    public class CustomWebView : View
    {
        #region Fields
        private Action rendererCleanUp;
        #endregion

        #region Events
        /// <summary>Occurs when the page could not be loaded, with the description of the error.</summary>
        public event EventHandler<string> Error;

        /// <summary>Occurs when the content of the page is loaded.</summary>
        public event EventHandler PageContentLoaded;
        #endregion

        #region Properties
        /// <summary>Gets or sets the address to load.</summary>
        public string Uri { get; set; }

        /// <summary>Gets or sets the domain of the page.</summary>
        public string Domain { get; set; }

        /// <summary>Gets or sets the cookies given to the page.</summary>
        public IEnumerable<Cookie> Cookies { get; set; }

        /// <summary>Gets or sets if the page can be zoomed.</summary>
        public bool AllowZoom { get; set; }

        /// <summary>Gets or sets if the page can be debugged.</summary>
        public bool IsDebuggable { get; set; }
        #endregion

        #region Methods
        /// <summary>Keeps what the renderer releases when the browser is cleaned up.</summary>
        public void RegisterRendererCleanUp(Action cleanUp) => rendererCleanUp = cleanUp;

        /// <summary>Releases the platform browser.</summary>
        public void CleanUp()
        {
            rendererCleanUp?.Invoke();
            rendererCleanUp = null;
        }

        /// <summary>Tells that the content of the page is loaded.</summary>
        public void NotifyPageContentLoaded() => PageContentLoaded?.Invoke(this, EventArgs.Empty);

        /// <summary>Tells that the page could not be loaded.</summary>
        public void NotifyError(string error) => Error?.Invoke(this, error);
        #endregion
    }
}
