using System;

namespace ObvaVex.Mobile.NFC.Events
{
    /// <summary>
    /// The result of an authentication to a tag
    /// </summary>
    public class AuthenticationEventArg : EventArgs
    {
        public AuthenticationEventArg(bool isAuthenticated, bool isPasswordProtected)
        {
            IsAuthenticated = isAuthenticated;
            IsPasswordProtected = isPasswordProtected;
        }

        /// <summary>
        /// True when the password was accepted
        /// </summary>
        public bool IsAuthenticated { get; }

        /// <summary>
        /// True when the tag is protected by a password
        /// </summary>
        public bool IsPasswordProtected { get; }
    }
}
