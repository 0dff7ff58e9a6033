namespace ObvaVex.Commissioning.Mobile.NFC.DataModels
{
    /// <summary>
    /// A variable of the tag data memory: where it stands and its bytes
    /// </summary>
    public class NFCMemorySection
    {
        /// <param name="name">The name of the variable</param>
        /// <param name="offset">The byte offset in the data memory</param>
        /// <param name="bitOffset">The bit in that byte</param>
        /// <param name="bitSize">The size in bits</param>
        public NFCMemorySection(string name, uint offset, int bitOffset, int bitSize)
        {
            Name = name;
            BitOffset = (int)offset * 8 + bitOffset;
            BitSize = bitSize;
        }

        /// <summary>
        /// The name of the variable
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The offset in bits from the start of the data memory
        /// </summary>
        public int BitOffset { get; }

        /// <summary>
        /// The size in bits
        /// </summary>
        public int BitSize { get; }

        /// <summary>
        /// The bytes of the variable (a single bit is kept at its place in one byte)
        /// </summary>
        public byte[] Memory { get; set; }
    }
}
