using ObvaVex.Commissioning.DataModels;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Parameter that sends a command to the device (tag <see cref="Reports.ModelsConstants.CommandsTag"/>): it has no value to save
    /// </summary>
    public class CommandParameter : Parameter
    {
        public CommandParameter(ParameterData data)
            : base(data)
        {
        }
    }

    /// <summary>
    /// Diagnostics value of the device (tags <see cref="Reports.ModelsConstants.DiagnosticsTag"/>, DiagnosticBin and DiagnosticTime)
    /// </summary>
    public class DiagnosticsParameter : CategoryParameter
    {
        public DiagnosticsParameter(ParameterData data)
            : base(data)
        {
        }
    }

    /// <summary>
    /// Temperature diagnostics value of the device (tag <see cref="Reports.ModelsConstants.DiagnosticTempTag"/>)
    /// </summary>
    public class TemperatureDiagnosticsParameter : CategoryParameter
    {
        public TemperatureDiagnosticsParameter(ParameterData data)
            : base(data)
        {
        }
    }

    /// <summary>
    /// Analyser value of the device (tag <see cref="Reports.ModelsConstants.AnalyserTag"/>)
    /// </summary>
    public class AnalyserParameter : CategoryParameter
    {
        public AnalyserParameter(ParameterData data)
            : base(data)
        {
        }
    }

    /// <summary>
    /// State of a backup session of the device (tag <see cref="Reports.ModelsConstants.BackupSessionTag"/>)
    /// </summary>
    public class BackupSessionParameter : Parameter
    {
        public BackupSessionParameter(ParameterData data)
            : base(data)
        {
        }
    }

    /// <summary>
    /// Setting of the PC20 connection of the device (tag <see cref="Reports.ModelsConstants.PC20SettingsTag"/>)
    /// </summary>
    public class PC20SettingsParameter : Parameter
    {
        public PC20SettingsParameter(ParameterData data)
            : base(data)
        {
        }
    }
}
