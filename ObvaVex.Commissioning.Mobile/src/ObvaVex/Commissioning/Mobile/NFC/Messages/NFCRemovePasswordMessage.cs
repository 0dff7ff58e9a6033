namespace ObvaVex.Commissioning.Mobile.NFC.Messages
{
    /// <summary>
    /// A request to remove the password of the tag
    /// </summary>
    public class NFCRemovePasswordMessage : NFCMessage
    {
        public NFCRemovePasswordMessage(string password)
        {
            Operation = NFCOperation.RemovePassword;
            Password = password;
        }

        /// <summary>
        /// The current password
        /// </summary>
        public string Password { get; }
    }
}
