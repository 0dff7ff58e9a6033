/*
 * Checks that one preset section of data.ini, joined with the names in descr_en.ini, loads as a
 * single IniDataFilter. Its key, display name, type, hidden flag and its one log association all
 * come from those two files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Xunit;

namespace ObvaVex.Tests.Logs
{
    /// <summary>Log presets of the data page, read from the data presentation folder of a package (data.ini and its descriptions).</summary>
    public class LogFiltersTests
    {
        [Fact]
        public void Preset_TakesItsNameLogsVariablesAndLabelsFromTheFiles()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(folder, "data.ini"), "[Temps]\ntype=graph\nishidden=true\na.log=Log1\na.vars=T1,T2\na.colors=#FF0000\n");
            // The section name labels the preset, Temps.a labels the log of entry a, and
            // Temps.a.vars labels the variables in their order, so T1 gets Supply and T2 gets
            // Return.
            File.WriteAllText(Path.Combine(folder, "descr_en.ini"), "[names]\nTemps=Temperatures\nTemps.a=Room log\nTemps.a.vars=Supply,Return\n");

            IniDataFilter filter = new LogManagementViewModel().LoadFiltersFromPath(folder).Single();

            Assert.Equal(("Temps", "Temperatures", VisualizationType.GRAPH, true), (filter.FilterKey, filter.FilterName, filter.VisualizationType, filter.IsHidden));
            IniDataAssociation log = filter.DataAssociation.Single();
            Assert.Equal(("Log1", "Room log"), (log.LogName, log.Description));
            Assert.Equal(new[] { "T1", "T2" }, log.Vars.Values);
            Assert.Equal(new Dictionary<string, string> { ["Log1.T1"] = "Supply", ["Log1.T2"] = "Return" }, log.Labels);
            // Only one color is given, so only T1 gets one; labels and colors are both keyed as
            // log name, a dot, then the variable.
            Assert.Equal(new Dictionary<string, string> { ["Log1.T1"] = "#FF0000" }, log.Colors);
        }
    }
}
