namespace ObvaVex.Targeting
{
    /// <summary>
    /// Family identifier
    /// </summary>
    public enum DeviceFamily : byte
    {
        /// <summary>
        /// Family single chip
        /// </summary>
        SingleChip = 0,

        /// <summary>
        /// Family legacy
        /// </summary>
        Legacy = 1
    }
}
