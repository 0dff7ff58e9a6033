using System;

namespace ObvaVex.Mobile.NFC.Contracts
{
    /// <summary>
    /// The tag in reach: its memory and its password. The reads and writes return an error message, null when they went well.
    /// </summary>
    public interface INFCSource : IDisposable
    {
        /// <summary>
        /// The identifier of the tag
        /// </summary>
        string TagId { get; }

        /// <summary>
        /// True while a tag is in reach
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// The size of the tag memory
        /// </summary>
        int Size();

        /// <summary>
        /// Reads <paramref name="size"/> bytes from <paramref name="offset"/>; <paramref name="progress"/> (may be null) gets the bytes read so far.
        /// </summary>
        string Read(int offset, int size, Action<int> progress, out byte[] data);

        /// <summary>
        /// Reads the whole tag memory.
        /// </summary>
        string ReadAll(Action<int> progress, out byte[] data);

        /// <summary>
        /// Writes the bytes from <paramref name="offset"/>; <paramref name="progress"/> (may be null) gets the bytes written so far.
        /// </summary>
        string Write(int offset, byte[] data, Action<int> progress);

        /// <summary>
        /// True when the tag is protected by a password.
        /// </summary>
        bool IsProtected(out AuthStatus authStatus);

        /// <summary>
        /// Gives the password to the tag; true when it is accepted.
        /// </summary>
        bool Authenticate(byte[] password);

        /// <summary>
        /// Protects the tag with the password.
        /// </summary>
        bool SetPassword(byte[] password);

        /// <summary>
        /// Changes the password; <paramref name="passwordAccepted"/> is false when <paramref name="password"/> is not the tag's.
        /// </summary>
        bool ChangePassword(byte[] password, byte[] newPassword, out bool passwordAccepted);

        /// <summary>
        /// Removes the password; <paramref name="passwordAccepted"/> is false when <paramref name="password"/> is not the tag's.
        /// </summary>
        bool RemovePassword(byte[] password, out bool passwordAccepted);
    }
}
