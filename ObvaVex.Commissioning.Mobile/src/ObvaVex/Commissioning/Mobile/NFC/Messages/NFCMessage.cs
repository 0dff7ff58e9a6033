namespace ObvaVex.Commissioning.Mobile.NFC.Messages
{
    /// <summary>
    /// A request to the NFC tag, performed on the next tap
    /// </summary>
    public class NFCMessage
    {
        /// <summary>
        /// The error of the last step (null when it went well). A field: the steps pass it as an out argument.
        /// </summary>
        public string Error;

        /// <summary>
        /// The operation requested (or performed)
        /// </summary>
        public NFCOperation Operation { get; set; }
    }
}
