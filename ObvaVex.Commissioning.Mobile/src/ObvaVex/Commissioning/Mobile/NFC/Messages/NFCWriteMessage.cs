using System.Collections.Generic;
using ObvaVex.Commissioning.Mobile.NFC.DataModels;

namespace ObvaVex.Commissioning.Mobile.NFC.Messages
{
    /// <summary>
    /// A request to write blocks of bytes to the tag
    /// </summary>
    public class NFCWriteMessage : NFCMessage
    {
        /// <summary>
        /// The blocks to write, each at its offset
        /// </summary>
        public IList<NFCData> NFCDatas { get; set; }

        /// <summary>
        /// The size of the whole data memory (with its Crc)
        /// </summary>
        public uint DataLen { get; set; }
    }
}
