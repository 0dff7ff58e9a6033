namespace ObvaVex.Commissioning.Mobile.NFC.Messages
{
    /// <summary>
    /// A request to change the password of the tag
    /// </summary>
    public class NFCChangePasswordMessage : NFCMessage
    {
        public NFCChangePasswordMessage(string password, string newPassword)
        {
            Operation = NFCOperation.ChangePassword;
            Password = password;
            NewPassword = newPassword;
        }

        /// <summary>
        /// The current password
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// The new password
        /// </summary>
        public string NewPassword { get; }
    }
}
