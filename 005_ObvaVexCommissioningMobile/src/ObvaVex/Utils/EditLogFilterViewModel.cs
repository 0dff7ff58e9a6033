using System;
using System.Collections.Generic;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Edits a custom log preset of the data page.
    /// </summary>
    public class EditLogFilterViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>Gets or sets the preset being edited.</summary>
        public IniDataFilter SelectedDataFilter { get; set; }

        /// <summary>Gets or sets the default presets of the page, whose variables can be picked.</summary>
        public List<IniDataFilter> LoadedFilters { get; set; }

        /// <summary>Gets or sets the logs available for the device.</summary>
        public List<LogItem> LogsForCurrentDevice { get; set; }

        /// <summary>Gets or sets the action run once the preset is saved.</summary>
        public Action OnSave { get; set; }
    }
}
