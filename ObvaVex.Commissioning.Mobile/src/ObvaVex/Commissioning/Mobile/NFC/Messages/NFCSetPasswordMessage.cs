namespace ObvaVex.Commissioning.Mobile.NFC.Messages
{
    /// <summary>
    /// A request to protect the tag with a password
    /// </summary>
    public class NFCSetPasswordMessage : NFCMessage
    {
        public NFCSetPasswordMessage(string password)
        {
            Operation = NFCOperation.SetPassword;
            Password = password;
        }

        /// <summary>
        /// The new password
        /// </summary>
        public string Password { get; }
    }
}
