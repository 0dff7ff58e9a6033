using System;
using ObvaVex.Commissioning.Mobile.DataModels.NFC;

namespace ObvaVex.Commissioning.Mobile.NFC.Events
{
    /// <summary>
    /// The header read from a tag
    /// </summary>
    public class NFCHeaderEventArg : EventArgs
    {
        public NFCHeaderEventArg(NFCHeader nfcHeader)
        {
            NfcHeader = nfcHeader;
        }

        /// <summary>
        /// The header of the tag
        /// </summary>
        public NFCHeader NfcHeader { get; }
    }
}
