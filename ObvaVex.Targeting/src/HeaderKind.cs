namespace ObvaVex.Targeting
{
    /// <summary>
    /// Target supported headers.
    /// </summary>
    public enum HeaderKind
    {
        /// <summary>
        /// There is no defined header.
        /// </summary>
        None,

        /// <summary>
        /// The short 16 bit header is defined (cannot be used if STRING_SUPPORT is 1).
        /// </summary>
        Short,

        /// <summary>
        /// The long 32 bit header is defined (cannot be used if STRING_SUPPORT is 0).
        /// </summary>
        Long    // Cannot be used if STRING_SUPPORT is 0
    };
}
