namespace ObvaVex.Commissioning.BusinessModels.Reports
{
    /// <summary>
    /// Tags of the categories of the parameters that have their own kind of <see cref="Parameter"/> (see <see cref="Workspace"/>)
    /// </summary>
    public static class ModelsConstants
    {
        public const string DiagnosticsTag = "Diagnostics";

        public const string DiagnosticTempTag = "DiagnosticTemp";

        public const string DiagnosticBinTag = "DiagnosticBin";

        public const string DiagnosticTimeTag = "DiagnosticTime";

        public const string AnalyserTag = "Analyser";

        /// <summary>
        /// Tags of the parameters that are not saved with the workspace (commands and device sessions)
        /// </summary>
        public const string CommandsTag = "Commands";

        public const string BackupSessionTag = "BackupSession";

        public const string PC20SettingsTag = "PC20Settings";
    }
}
