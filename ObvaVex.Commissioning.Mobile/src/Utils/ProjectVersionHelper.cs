/*
 * Converts a project version between four bytes and text. The first three bytes are numbers. A
 * nonzero fourth byte is a character suffix, for example bytes 1,2,3,98 and "1.2.3.b".
 */
using System;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    public static class ProjectVersionHelper
    {
        public static string ToString(byte[] data)
        {
            // Exactly four bytes are required. A zero in the last byte means there is no suffix,
            // so "1.2.3" is produced.
            if (data.Length != 4)
            {
                throw new Exception("Invalid Length");
            }

            var projectVersionString = $"{data[0]}.{data[1]}.{data[2]}";
            if (data[3] != 0)
            {
                projectVersionString = $"{projectVersionString}.{(char)data[3]}";
            }

            return projectVersionString;
        }

        public static byte[] ToByteArray(string data)
        {
            string[] parts = data.Split('.');
            // Three or four parts are accepted. The fourth byte stays zero when only three are
            // given.
            if (parts.Length != 3 && parts.Length != 4)
            {
                throw new Exception("Invalid Length");
            }

            byte[] nameData = new byte[4];
            for (int i = 0; i < parts.Length; i++)
            {
                switch (i)
                {
                    case 0:
                    case 1:
                    case 2:
                        // Each number must fit in a byte, from 0 to 255, or parsing throws.
                        nameData[i] = byte.Parse(parts[i]);
                        break;
                    case 3:
                        // The suffix must be exactly one character, whose code is stored as the
                        // byte.
                        nameData[i] = (byte)char.Parse(parts[i]);
                        break;
                }
            }

            return nameData;
        }
    }
}
