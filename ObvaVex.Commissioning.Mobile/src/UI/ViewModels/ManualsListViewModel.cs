using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Page of the manuals of the loaded package: a PDF manual opens in the PDF viewer of the phone, an HTML manual in a
    /// page of the app.
    /// </summary>
    public class ManualsListViewModel : BaseMobileNavigableViewModel
    {
        #region Internal class
        /// <summary>A manual of the list.</summary>
        public class ManualAdapter
        {
            public Manual Manual { get; }
            public string Name => Manual.Name;
            public ManualAdapter(Manual manual)
            {
                Manual = manual;
            }
        }
        #endregion

        #region Properties
        /// <summary>Gets the manuals of the loaded package.</summary>
        public List<ManualAdapter> Manuals => MobileWorkspace.Manuals.Select(m => new ManualAdapter(m)).ToList();
        #endregion

        #region Methods
        /// <summary>Opens the manual.</summary>
        public void ExecuteOpenPDF(ManualAdapter manual)
        {
            if (manual.Manual.Type == Manual.ManualType.PDF)
            {
                IoC.Instance.Resolve<IPdfOpener>().OpenPDF(manual.Manual.Path);
                return;
            }

            new HtmlManualViewModel(manual.Manual.Path, Directory.GetFiles(manual.Manual.Path, "*index.htm").First()) { PageTitle = manual.Name }.Appear();
        }
        #endregion
    }
}
