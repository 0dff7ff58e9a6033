using System.IO;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Page of an HTML manual: the local server serves the folder of the manual while the page is shown.
    /// </summary>
    public class HtmlManualViewModel : WebContentViewModel
    {
        #region Fields
        private readonly string folder;
        #endregion

        #region Construction
        /// <param name="folder">Folder of the manual</param>
        /// <param name="startPage">Page of the folder the manual starts from</param>
        public HtmlManualViewModel(string folder, string startPage)
        {
            this.folder = folder;
            WebContentUrl = LocalServersManager.BaseUrl + Path.GetFileName(startPage);
        }
        #endregion

        #region Methods
        public override void Initialize()
        {
            SetRootFolder(folder);
            base.Initialize();
        }

        public override void Release()
        {
            base.Release();
            SetRootFolder(null);
        }
        #endregion
    }
}
