namespace ObvaVex.Targeting
{
    /// <summary>
    /// Describes the target endianness, all literal and multibyte variables must conform to the policy.
    /// </summary>
    public enum Endianness
    {
        /// <summary>
        /// The target CPU is big endian. Most significant to the left.
        /// </summary>
        BigEndian = 0,

        /// <summary>
        /// The target CPU is big endian, but multi-byte data are swapped in pairs of bytes. Most significant to the left.
        /// </summary>
        BigEndianSwapped = 1,

        /// <summary>
        /// The target CPU is little endian. Most significant to the right.
        /// </summary>
        LittleEndian = 2,

        /// <summary>
        /// The target CPU is little endian, but multi-byte data are swapped in pairs of bytes. Most significant to the right.
        /// </summary>
        LittleEndianSwapped = 3,
        // Names used by the commissioning code for the values above
        None = BigEndian,
        BigEndianSwap = BigEndianSwapped,
        ReverseBytes = LittleEndian,
    };
}
