/*
 * Checks that a custom graph preset edited on its page is saved to the user's personal data
 * presentation folder, and that the data page reads it back. The test loads a preset from a
 * temporary data.ini and opens the edit page on it. It unpicks one variable and narrows the list
 * through the workspace search text, then closes the page. Closing saves the preset, which is then
 * loaded again from the personal folder. Reopening the page on that saved preset shows the
 * unpicked variable still off until the reset command picks every variable again.
 */
using System;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Tests.Nfc;
using ObvaVex.Utils;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>A custom log preset edited on its page is saved as the user's preset, which the data page reads back.</summary>
    [Collection("Workspace")]
    public class EditLogFilterTests
    {
        [Fact]
        public void UnpickedVariable_IsLeftOutOfTheSavedPreset_AndResetPicksItAgain()
        {
            // A fresh temporary application data folder keeps the personal presets of earlier runs
            // from being read back.
            CommissioningConstants.ApplicationDataDir = Directory.CreateTempSubdirectory().FullName;
            // The true flag makes these registrations replace the ones other tests in the same
            // collection may have left.
            IoC.Instance.Register<BaseNFCManager, TestNFCManager>(true);
            IoC.Instance.Register<WorkspaceDesignerViewModel, MobileWorkspace>(true);
            var workspace = (MobileWorkspace)IoC.Instance.Resolve<WorkspaceDesignerViewModel>();
            // Setting the product path is what gives the personal paths a DataPresentationFolder
            // to save into.
            workspace.PersonalPaths.SetProductPath("OEM1", "PRD1", "1.0", null);
            string defaults = Directory.CreateTempSubdirectory().FullName;
            // The preset Temps is a custom graph on Log1 with the three variables T1, T2 and T3.
            File.WriteAllText(Path.Combine(defaults, "data.ini"), "[Temps]\ntype=graph\niscustom=true\na.log=Log1\na.vars=T1,T2,T3\n");
            IniDataFilter preset = new LogManagementViewModel().LoadFiltersFromPath(defaults).Single();
            bool saved = false;
            // OnSave only raises a flag, so the test can tell that closing the page went through
            // the save.
            var page = new EditLogFilterViewModel { SelectedDataFilter = preset, LoadedFilters = new() { preset }, OnSave = () => saved = true };

            page.OnAppear();
            page.Filters.Single(f => f.Name == "T2").IsSelected = false;
            // The page's list follows the workspace search text, so only T3 stays visible; T1 is
            // hidden but still picked.
            workspace.SearchText = "T3";
            Assert.Equal("T3", page.Filters.Single().Name);
            page.OnDisappear();

            // The saved preset holds T1 and T3 even though T1 was hidden by the search when the
            // page closed, so only the picked state decides what is kept.
            IniDataFilter personal = new LogManagementViewModel().LoadFiltersFromPath(workspace.PersonalPaths.DataPresentationFolder).Single();
            Assert.True(saved);
            Assert.Equal(("Temps", VisualizationType.GRAPH), (personal.FilterKey, personal.VisualizationType));
            Assert.Equal(new[] { "T1", "T3" }, personal.DataAssociation.Single(a => a.LogName == "Log1").Vars.Values);

            // Opening the page on the saved preset shows every variable of the log, with T2
            // unpicked as it was saved.
            page.SelectedDataFilter = personal;
            page.OnAppear();
            Assert.False(page.Filters.Single(f => f.Name == "T2").IsSelected);
            page.CmdResetFilter.Execute(null);
            Assert.All(page.Filters, f => Assert.True(f.IsSelected));
        }
    }
}
