namespace ObvaVex.Targeting
{
    /// <summary>
    /// Memory segment kind, global and retain represents a persistent kind.
    /// Input represents inputs (read only).
    /// Output represents outputs (read/write).
    /// Memory represents local variables and temporaries.
    /// Constant represents constants values.
    /// </summary>
    public enum SegmentKind
    {
        /// <summary>
        /// Invalid
        /// </summary>
        Invalid = -1,

        /// <summary>
        /// Global segment
        /// </summary>
        Global = 0,

        /// <summary>
        /// Retain segment
        /// </summary>
        Retain = 1,

        /// <summary>
        /// Input segment
        /// </summary>
        Input = 2,

        /// <summary>
        /// Output segment
        /// </summary>
        Output = 3,

        /// <summary>
        /// Memory segment
        /// </summary>
        Memory = 4,

        /// <summary>
        /// Constant segment
        /// </summary>
        Constant = 5
    };
}
