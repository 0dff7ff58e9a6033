using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IxriLor.Tupi
{
    /// <summary>
    /// Reader of tar archives (ustar): regular file entries only
    /// </summary>
    public class TarArchive
    {
        private const int BLOCK = 512;

        /// <summary>
        /// Reads the files of an archive held in memory
        /// </summary>
        /// <param name="tar">The archive</param>
        public TarArchive(byte[] tar)
        {
            Export(new MemoryStream(tar), (name, content) => Files.Add(new TarFile { Name = name, Content = ((MemoryStream)content).ToArray() }), true);
        }

        /// <summary>
        /// The files of the archive, in archive order
        /// </summary>
        public List<TarFile> Files { get; } = new List<TarFile>();

        /// <summary>
        /// Passes each file of the archive to <paramref name="export"/> with its name and contents
        /// </summary>
        /// <param name="tar">The archive</param>
        /// <param name="export">Receives the relative name ('/' separated) and the contents of each file</param>
        /// <param name="closeStream">Closes the archive stream at the end</param>
        /// <exception cref="InvalidDataException">The archive is truncated</exception>
        public static void Export(Stream tar, Action<string, Stream> export, bool closeStream)
        {
            try
            {
                var header = new byte[BLOCK];
                while (tar.ReadAtLeast(header, BLOCK, false) == BLOCK && header[0] != 0)
                {
                    string name = Field(header, 0, 100);
                    string prefix = Field(header, 345, 155);
                    long size = Convert.ToInt64(Field(header, 124, 12).Trim() is { Length: > 0 } octal ? octal : "0", 8);
                    var data = new byte[size];
                    if (tar.ReadAtLeast(data, data.Length, false) != data.Length)
                    {
                        throw new InvalidDataException("Truncated tar entry: " + name);
                    }

                    tar.ReadAtLeast(new byte[(BLOCK - size % BLOCK) % BLOCK], (int)((BLOCK - size % BLOCK) % BLOCK), false);
                    byte type = header[156];
                    if (type == (byte)'0' || type == 0)
                    {
                        export(prefix.Length > 0 ? prefix + "/" + name : name, new MemoryStream(data));
                    }
                }
            }
            finally
            {
                if (closeStream)
                {
                    tar.Dispose();
                }
            }
        }

        private static string Field(byte[] header, int offset, int length)
        {
            return Encoding.UTF8.GetString(header, offset, length).Split('\0')[0];
        }
    }

    /// <summary>
    /// File of a tar archive
    /// </summary>
    public class TarFile
    {
        /// <summary>
        /// The relative name ('/' separated)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The contents
        /// </summary>
        public byte[] Content { get; set; }
    }
}
