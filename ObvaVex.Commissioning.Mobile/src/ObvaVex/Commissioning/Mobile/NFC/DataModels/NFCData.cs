namespace ObvaVex.Commissioning.Mobile.NFC.DataModels
{
    /// <summary>
    /// A block of bytes of the tag memory
    /// </summary>
    public class NFCData
    {
        /// <summary>
        /// The bytes. A field: the reads pass it as an out argument.
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// The offset of the block in the tag memory
        /// </summary>
        public uint Offset { get; set; }
    }
}
