/*
 * Writes an INI file through INIFile, reads it back, and reads a file that doesn't exist. Reading
 * returns sections in the order they were written, and gives the caller's default for a missing
 * key. A file loaded from a path is saved back to that same path when no path is given. A null
 * path gives an empty file with no sections.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ObvaVex.Utils;
using Xunit;

namespace ObvaVex.Tests.Mobile
{
    /// <summary>INI files as the app writes and reads them: the log header of a device and the application settings switches.</summary>
    public class IniFileTests
    {
        [Fact]
        public void SavedFile_IsReadBackWithTypedDefaults()
        {
            // A GUID name keeps parallel runs from sharing the file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            var written = new INIFile() { Encoding = Encoding.UTF8 };
            // Adding HEADER alone first fixes its place, so the sections read back in the order
            // HEADER, ENABLE.
            written.Add("HEADER");
            written.Add("HEADER", "DeviceUUID", "00A1B2C3");
            // The non-ASCII letter checks that the UTF-8 encoding holds on both the write and the
            // read.
            written.Add("HEADER", "DeviceName", "Chiller è 1");
            written.Add("ENABLE", "FirmwareUpdate", "true");
            written.Save(path);

            var read = new INIFile(path) { Encoding = Encoding.UTF8 };
            Assert.Equal(new[] { "HEADER", "ENABLE" }, read.Sections);
            Assert.Equal("Chiller è 1", read.GetField("HEADER", "DeviceName", (string)null));
            Assert.True(read.GetField("ENABLE", "FirmwareUpdate", default(bool)));
            // WebViewDebug was never written, so the bool default, false, comes back.
            Assert.False(read.GetField("ENABLE", "WebViewDebug", default(bool)));
            Assert.Null(read.GetField("ENABLE", "Languages", (string)null));
            // The indexer gives the section's fields as pairs of key and value.
            Assert.Equal("00A1B2C3", read["HEADER"].First(f => f.Item1 == "DeviceUUID").Item2);

            read.Remove("ENABLE");
            // Save with no path writes back to the path the file was loaded from.
            read.Save();
            Assert.False(new INIFile(path).SectionExists("ENABLE"));
        }

        [Fact]
        public void MissingFile_IsEmpty()
        {
            // A null path gives an empty file; the reads that follow need no file on disk.
            var file = new INIFile(null);

            Assert.Empty(file.TryGetSections());
            Assert.Empty(file["HEADER"]);
            // A missing key returns the given default as an int, here 3.
            Assert.Equal(3, file.GetField("LOG", "Days", 3));
        }
    }
}
