namespace ObvaVex.Commissioning.Mobile.NFC.Messages
{
    /// <summary>
    /// A request to authenticate to the tag
    /// </summary>
    public class NFCAuthMessage : NFCMessage
    {
        public NFCAuthMessage()
        {
            Operation = NFCOperation.Auth;
        }
    }
}
