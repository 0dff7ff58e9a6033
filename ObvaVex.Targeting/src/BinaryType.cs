namespace ObvaVex.Targeting
{
    /// <summary>
    /// Describes the type of OS binary that is currently running
    /// </summary>
    public enum BinaryType
    {
        /// <summary>
        /// The type is initially unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The type is determined to be a boot binary
        /// </summary>
        Boot = 1,

        /// <summary>
        /// The type is determined to be an OS binary
        /// </summary>
        OS = 2,

        /// <summary>
        /// The type is determined to be an application binary
        /// </summary>
        Application = 3,

    };
}
