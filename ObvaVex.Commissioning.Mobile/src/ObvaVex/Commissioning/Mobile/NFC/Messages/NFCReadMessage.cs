using ObvaVex.Commissioning.Mobile.NFC.DataModels;

namespace ObvaVex.Commissioning.Mobile.NFC.Messages
{
    /// <summary>
    /// A request to read the tag (header, parameters data or whole memory)
    /// </summary>
    public class NFCReadMessage : NFCMessage
    {
        /// <summary>
        /// The bytes read
        /// </summary>
        public NFCData NFCData { get; } = new NFCData();

        /// <summary>
        /// The number of bytes to read from the start of the tag
        /// </summary>
        public uint DataLen { get; set; }
    }
}
