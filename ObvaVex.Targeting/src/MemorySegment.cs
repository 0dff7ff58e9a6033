namespace ObvaVex.Targeting
{
    /// <summary>
    /// Memory segment type.
    /// </summary>
    public enum MemorySegment : byte
    {
        /// <summary>
        /// No memory segment.
        /// </summary>
        None = 0,

        /// <summary>
        /// Constant memory segment.
        /// </summary>
        Constant = 1,

        /// <summary>
        /// Evaluation memory segment.
        /// </summary>
        Evaluation = 2,

        /// <summary>
        /// Global memory segment.
        /// </summary>
        Global = 3,

        /// <summary>
        /// Input memory segment.
        /// </summary>
        Input = 4,

        /// <summary>
        /// Local memory segment.
        /// </summary>
        Local = 5,

        /// <summary>
        /// Member memory segment.
        /// </summary>
        Member = 6,

        /// <summary>
        /// Memory memory segment.
        /// </summary>
        Memory = 7,

        /// <summary>
        /// Output memory segment.
        /// </summary>
        Output = 8,

        /// <summary>
        /// Persistent memory segment.
        /// </summary>
        Persistent = 9,

        /// <summary>
        /// Retained memory segment.
        /// </summary>
        Retain = 10,

        /// <summary>
        /// Return memory segment.
        /// </summary>
        Return = 11,

        /// <summary>
        /// Static memory segment.
        /// </summary>
        Static = 12,

        /// <summary>
        /// Ram memory segment.
        /// </summary>
        Ram = 13,

        /// <summary>
        /// Rom memory segment.
        /// </summary>
        Rom = 14,

        /// <summary>
        /// Nfc memory segment.
        /// </summary>
        Nfc = 15,

        /// <summary>
        /// Log memory segment.
        /// </summary>
        Log = 16
    };
}
