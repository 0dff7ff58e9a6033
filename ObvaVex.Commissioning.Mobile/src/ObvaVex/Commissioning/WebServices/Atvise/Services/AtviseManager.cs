using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Commissioning.WebServices.Atvise.DataModels.Request;

namespace ObvaVex.Commissioning.WebServices.Atvise.Services
{
    /// <summary>
    /// Keeps the stack of the displays of the dynamic web UI that are open, one per page, and gives their addresses on the
    /// local server
    /// </summary>
    public class AtviseManager
    {
        #region Fields
        private readonly List<string> displaysStack = new List<string>();
        #endregion

        #region Events
        /// <summary>Occurs when a page of the dynamic web UI asks to open a display.</summary>
        public event EventHandler<OpenDisplayRequest> OpenDisplayRequested;
        #endregion

        #region Properties
        /// <summary>Gets the displays on the stack, the oldest first.</summary>
        public IEnumerable<string> DisplaysCodesOnStack
        {
            get { lock (displaysStack) return displaysStack.ToList(); }
        }
        #endregion

        #region Methods
        /// <summary>Puts a display on top of the stack.</summary>
        public void AddDisplayToStack(string displayCode)
        {
            lock (displaysStack)
                displaysStack.Add(displayCode);
        }

        /// <summary>
        /// Asks the navigation to open a display (<see cref="OpenDisplayRequested"/>); the display goes on the stack, above the
        /// entry of the start page when the stack is empty (the server started with the app), and its page takes it off
        /// </summary>
        public void OpenDisplay(OpenDisplayRequest request)
        {
            lock (displaysStack)
            {
                if (displaysStack.Count == 0)
                    displaysStack.Add("_ root _");
                displaysStack.Add(request.displayName);
            }

            OpenDisplayRequested?.Invoke(this, request);
        }

        /// <summary>Empties the stack of the displays.</summary>
        public void Clear()
        {
            lock (displaysStack)
                displaysStack.Clear();
        }

        /// <summary>Takes the display on top of the stack off it (null when the stack is empty).</summary>
        public string RemoveAndGetLastStackDisplay()
        {
            lock (displaysStack)
            {
                string last = displaysStack.LastOrDefault();
                if (displaysStack.Count > 0)
                    displaysStack.RemoveAt(displaysStack.Count - 1);
                return last;
            }
        }

        /// <summary>
        /// Gets the address on the local server of the start page of the dynamic web UI, or of the display named
        /// </summary>
        /// <param name="displayName">Name of the display (null for the start page).</param>
        public string GetWebContentUrl(string displayName = null)
        {
            string url = $"{IoC.Instance.Resolve<LocalServersManager>().BaseUrl}{LocalServersManager.StartPage}";
            return string.IsNullOrEmpty(displayName) ? url : $"{url}?display={Uri.EscapeDataString(displayName)}";
        }
        #endregion
    }
}
