using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Edits a custom log preset of the data page: the variables of the default presets of the page can be picked, those
    /// picked are saved as the user's preset when the page goes.
    /// </summary>
    public class EditLogFilterViewModel : BaseMobileNavigableViewModel
    {
        #region Internal class
        /// <summary>A variable that can be picked, with the log it is read from.</summary>
        public class FilterAdapter
        {
            public string LogName { get; }
            public string Name { get; }
            public bool IsSelected { get; set; }
            public FilterAdapter(string logName, string name, bool isSelected)
            {
                LogName = logName;
                Name = name;
                IsSelected = isSelected;
            }
        }
        #endregion

        #region Fields
        private List<FilterAdapter> variables = new List<FilterAdapter>();
        private ICommand cmdResetFilter;
        #endregion

        #region Properties
        /// <summary>Gets or sets the preset being edited.</summary>
        public IniDataFilter SelectedDataFilter { get; set; }

        /// <summary>Gets or sets the default presets of the page, whose variables can be picked.</summary>
        public List<IniDataFilter> LoadedFilters { get; set; }

        /// <summary>Gets or sets the logs available for the device.</summary>
        public List<LogItem> LogsForCurrentDevice { get; set; }

        /// <summary>Gets or sets the action run once the preset is saved.</summary>
        public Action OnSave { get; set; }

        /// <summary>Gets the variables whose name contains the search text of the workspace.</summary>
        public List<FilterAdapter> Filters => variables.Where(v => v.Name.IndexOf(MobileWorkspace.SearchText, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

        /// <summary>Gets the command that picks again the variables of the default preset.</summary>
        public ICommand CmdResetFilter => cmdResetFilter ?? (cmdResetFilter = new DelegateCommand(() => Pick(LoadedFilters.FirstOrDefault(f => f.FilterKey == SelectedDataFilter.FilterKey))));
        #endregion

        #region Methods
        /// <summary>Lists the variables, those of the preset picked, and follows the search text.</summary>
        public void OnAppear()
        {
            MobileWorkspace.SearchText = string.Empty;
            variables = LoadedFilters.SelectMany(f => f.DataAssociation)
                .SelectMany(a => a.Vars.Values.Select(v => (a.LogName, v)))
                .Distinct()
                .Select(v => new FilterAdapter(v.LogName, v.v, false))
                .ToList();
            Pick(SelectedDataFilter);
            MobileWorkspace.PropertyChanged += MobileWorkspace_PropertyChanged;
        }

        /// <summary>Saves the variables picked as the user's preset.</summary>
        public void OnDisappear()
        {
            MobileWorkspace.PropertyChanged -= MobileWorkspace_PropertyChanged;

            string folder = MobileWorkspace.PersonalPaths.DataPresentationFolder;
            Directory.CreateDirectory(folder);
            var dataIniFile = new INIFile(PathUtils.Combine(folder, Constants.DATA_INI_FILE_NAME)) { Encoding = Encoding.UTF8 };
            var descIniFile = new INIFile(PathUtils.Combine(folder, Constants.DESCR_INI_FILE_NAME)) { Encoding = Encoding.UTF8 };
            string section = SelectedDataFilter.FilterKey;
            dataIniFile.Remove(section);
            dataIniFile.Add(section, "type", SelectedDataFilter.VisualizationType.ToString());
            dataIniFile.Add(section, "iscustom", "true");
            int index = 0;
            foreach (var log in variables.Where(v => v.IsSelected).GroupBy(v => v.LogName))
            {
                dataIniFile.Add(section, $"l{index}.log", log.Key);
                dataIniFile.Add(section, $"l{index++}.vars", string.Join(",", log.Select(v => v.Name)));
            }
            descIniFile.Add(section, section, SelectedDataFilter.FilterName);
            dataIniFile.Save();
            descIniFile.Save();

            OnSave?.Invoke();
        }

        /// <summary>Picks the variables of the preset, and only those.</summary>
        private void Pick(IniDataFilter preset)
        {
            variables.ForEach(v => v.IsSelected = preset?.DataAssociation.Any(a => a.LogName == v.LogName && a.Vars.ContainsValue(v.Name)) == true);
            OnPropertyChanged(nameof(Filters));
        }

        private void MobileWorkspace_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MobileWorkspace.SearchText))
                OnPropertyChanged(nameof(Filters));
        }
        #endregion
    }
}
