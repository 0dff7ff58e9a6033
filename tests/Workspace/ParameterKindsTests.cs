/*
 * Checks how parameters are built. Loading a workspace picks the parameter subclass from the first
 * tag of each parameter's data. A device parameter built from ParameterInfo plus saved state
 * carries that state into its ParameterData.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.BusinessModels.Reports;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Targeting;
using Xunit;

namespace ObvaVex.Tests.Workspace
{
    public class ParameterKindsTests
    {
        [Fact]
        public void Load_CreatesTheKindOfParameterItsFirstTagNames()
        {
            var workspace = new ObvaVex.Commissioning.BusinessModels.Workspace();
            // Each tagged parameter also gets "General" as a second tag, so only the first tag can
            // decide the kind. A null tag gives an empty tag array.
            ParameterData Data(string name, string tag) => new ParameterData(name) { DataKind = DataKind.DINT, Tags = tag == null ? new string[0] : new[] { tag, "General" } };

            workspace.Load(new WorkspaceData
            {
                Name = "W",
                Parameters = new[]
                {
                    Data("D", ModelsConstants.DiagnosticTimeTag), Data("T", ModelsConstants.DiagnosticTempTag), Data("A", ModelsConstants.AnalyserTag),
                    Data("C", ModelsConstants.CommandsTag), Data("B", ModelsConstants.BackupSessionTag), Data("P", ModelsConstants.PC20SettingsTag),
                    Data("G", "General"), Data("N", null),
                },
            });

            Assert.IsType<DiagnosticsParameter>(workspace.GetParameter("D"));
            Assert.IsType<TemperatureDiagnosticsParameter>(workspace.GetParameter("T"));
            // IsAssignableFrom rather than IsType, so any subclass of CategoryParameter passes for
            // the analyser tag.
            Assert.IsAssignableFrom<CategoryParameter>(workspace.GetParameter("A"));
            Assert.IsType<CommandParameter>(workspace.GetParameter("C"));
            Assert.IsType<BackupSessionParameter>(workspace.GetParameter("B"));
            Assert.IsType<PC20SettingsParameter>(workspace.GetParameter("P"));
            // Both a generic first tag and no tags at all fall back to the plain Parameter class.
            Assert.IsType<Parameter>(workspace.GetParameter("G"));
            Assert.IsType<Parameter>(workspace.GetParameter("N"));
        }

        [Fact]
        public void SavedStateOfADeviceParameter_IsKeptInItsData()
        {
            var info = new ParameterInfo { Name = "SP", DataKind = DataKind.REAL, TagsString = "Main;Setpoint", Attributes = (uint)ParameterAttributes.AlarmStatus };

            // Two flags and two saved value strings from the device's previous session. Capture is
            // set afterwards, through the property.
            var parameter = new Parameter(info, true, true, "1.5", "2.5") { Capture = true };

            Assert.True(parameter.Ignore);
            // Tag is the first entry of the semicolon-separated TagsString.
            Assert.Equal("Main", parameter.Tag);
            // The uint attribute bits from the info come back as a collection of enum values.
            Assert.Contains(ParameterAttributes.AlarmStatus, parameter.Attributes);
            Assert.True(parameter.Data.Visible && parameter.Data.Capture);
            // The two strings passed to the constructor end up, in order, as the last applied and
            // the last sent value.
            Assert.Equal(("1.5", "2.5"), (parameter.Data.LastAppliedValue, parameter.Data.LastSentValue));
        }
    }
}
