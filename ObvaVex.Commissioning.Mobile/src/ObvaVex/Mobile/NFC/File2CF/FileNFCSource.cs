/*
 * Serves a tag image file as an NFC tag. The constructor reads the whole file into memory and
 * takes the file name without extension as the tag id. Reads are served from that in-memory image,
 * and each write patches it and rewrites the whole file. The password lives only in this object,
 * never in the file. While one is set and Authenticate has not accepted it, CheckAccess blocks
 * reads and writes, and SetPassword, ChangePassword and RemovePassword depend on the same
 * authenticated flag.
 */
using System;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Mobile.NFC.Contracts;

namespace ObvaVex.Mobile.NFC.File2CF
{
    /// <summary>
    /// A tag held in a file: the file is the image of the tag memory, read when the source is created; writes go to the file.
    /// A password, when given, protects reads and writes until <see cref="Authenticate"/> accepts it.
    /// </summary>
    public class FileNFCSource : INFCSource
    {
        #region Fields

        private readonly string path;

        private readonly byte[] memory;

        /// <summary>
        /// Null means no protection; each new instance starts from the constructor argument.
        /// </summary>
        private byte[] password;

        /// <summary>
        /// Set by Authenticate and SetPassword; a failed Authenticate clears it again.
        /// </summary>
        private bool authenticated;

        #endregion

        #region Constructor

        /// <param name="path">The tag image file</param>
        /// <param name="password">The password of the tag, null when it has none</param>
        public FileNFCSource(string path, byte[] password = null)
        {
            this.path = path;
            this.password = password;
            memory = File.ReadAllBytes(path);
            TagId = Path.GetFileNameWithoutExtension(path);
            IsConnected = true;
        }

        #endregion

        #region INFCSource

        public string TagId { get; }

        public bool IsConnected { get; private set; }

        public int Size() => memory.Length;

        public string Read(int offset, int size, Action<int> progress, out byte[] data)
        {
            data = null;
            string error = CheckAccess(offset, size);
            if (error != null)
            {
                return error;
            }
            data = memory.Slice(offset, size);
            // Progress is reported once, with the full size, after the data is taken.
            progress?.Invoke(size);
            return null;
        }

        public string ReadAll(Action<int> progress, out byte[] data) => Read(0, memory.Length, progress, out data);

        public string Write(int offset, byte[] data, Action<int> progress)
        {
            string error = CheckAccess(offset, data.Length);
            if (error != null)
            {
                return error;
            }
            Buffer.BlockCopy(data, 0, memory, offset, data.Length);
            // The whole image is rewritten on every write, not just the changed range.
            File.WriteAllBytes(path, memory);
            progress?.Invoke(data.Length);
            return null;
        }

        public bool IsProtected(out AuthStatus authStatus)
        {
            // Any password protects reads and writes alike, so WriteProtected is never reported.
            authStatus = password == null ? AuthStatus.NotProtected : AuthStatus.ReadWriteProtected;
            return password != null;
        }

        public bool Authenticate(byte[] password)
        {
            // Without a password any input is accepted. Otherwise the bytes must match exactly,
            // and a null input fails.
            authenticated = this.password == null || (password != null && this.password.SequenceEqual(password));
            return authenticated;
        }

        public bool SetPassword(byte[] password)
        {
            // A set password may be replaced only after a successful Authenticate. Passing null
            // removes protection under the same rule.
            if (this.password != null && !authenticated)
            {
                return false;
            }
            this.password = password;
            authenticated = true;
            return true;
        }

        public bool ChangePassword(byte[] password, byte[] newPassword, out bool passwordAccepted)
        {
            // With no current password Authenticate accepts any input, so the new password is
            // simply set.
            passwordAccepted = Authenticate(password);
            return passwordAccepted && SetPassword(newPassword);
        }

        public bool RemovePassword(byte[] password, out bool passwordAccepted)
        {
            passwordAccepted = Authenticate(password);
            if (passwordAccepted)
            {
                // The authenticated flag stays true, which no longer matters once the password is
                // null.
                this.password = null;
            }
            return passwordAccepted;
        }

        public void Dispose()
        {
            // Only marks the source as disconnected; the memory and the file stay as they are.
            IsConnected = false;
        }

        #endregion

        #region Private methods

        private string CheckAccess(int offset, int size)
        {
            // The password check comes first, so a locked tag reports InvalidPassword even for an
            // out-of-range request.
            if (password != null && !authenticated)
            {
                return ApplicaStrings.InvalidPassword;
            }
            // For a 64-byte image, offset 60 with size 8 ends at 68, past 64, and is refused.
            if (offset < 0 || size < 0 || offset + size > memory.Length)
            {
                return ApplicaStrings.WrongLengthException;
            }
            return null;
        }

        #endregion
    }
}
