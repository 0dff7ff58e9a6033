namespace ObvaVex.Commissioning.BusinessModels.Reports
{
    /// <summary>
    /// Tags of the categories of the parameters kept as <see cref="CategoryParameter"/>
    /// </summary>
    public static class ModelsConstants
    {
        public const string DiagnosticsTag = "Diagnostics";

        public const string DiagnosticTempTag = "DiagnosticTemp";

        public const string DiagnosticBinTag = "DiagnosticBin";

        public const string DiagnosticTimeTag = "DiagnosticTime";

        public const string AnalyserTag = "Analyser";

        /// <summary>
        /// Indicates whether the tag is one of the categories above
        /// </summary>
        public static bool IsCategoryTag(string tag)
        {
            return tag == DiagnosticsTag || tag == DiagnosticTempTag || tag == DiagnosticBinTag || tag == DiagnosticTimeTag || tag == AnalyserTag;
        }
    }
}
