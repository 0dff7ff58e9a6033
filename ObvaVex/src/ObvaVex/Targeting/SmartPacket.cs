using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using static ObvaVex.Communication.CommMasterTypes;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Firmware package (*.pack): a zip archive holding "Boot.bin", "Firmware.bin" and "Application.bin"
    /// (each a big endian packed version followed by the binary) and the commissioning info "Commissioning.stc"
    /// </summary>
    public class SmartPacket
    {
        #region constants
        /// <summary>
        /// Entry holding the commissioning info
        /// </summary>
        public const string COMMISSIONING_ENTRY = "Commissioning.stc";
        #endregion

        #region private fields
        private readonly Dictionary<SmartPacketBinary, BinaryFileInfo> binaries = new Dictionary<SmartPacketBinary, BinaryFileInfo>();
        private readonly byte[] commissioning;
        #endregion

        #region constructors
        /// <summary>
        /// Opens the package file
        /// </summary>
        public SmartPacket(string path) : this(File.ReadAllBytes(path))
        {
        }

        /// <summary>
        /// Opens the package contents
        /// </summary>
        /// <exception cref="InvalidDataException">The contents are not a package</exception>
        public SmartPacket(byte[] contents)
        {
            using var archive = new ZipArchive(new MemoryStream(contents), ZipArchiveMode.Read);
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                using var stream = new MemoryStream();
                using (Stream entryStream = entry.Open())
                {
                    entryStream.CopyTo(stream);
                }
                byte[] data = stream.ToArray();
                if (entry.FullName == COMMISSIONING_ENTRY)
                {
                    commissioning = data;
                }
                else if (Enum.TryParse(Path.GetFileNameWithoutExtension(entry.FullName), out SmartPacketBinary kind) && data.Length >= 4)
                {
                    binaries[kind] = new BinaryFileInfo
                    {
                        Version = (uint)(data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3]),
                        Data = data
                    };
                }
            }
        }
        #endregion

        #region public properties
        /// <summary>
        /// Indicates if the package holds at least a binary
        /// </summary>
        public bool IsOk
        {
            get { return binaries.Count > 0; }
        }

        public bool ContainsBoot
        {
            get { return binaries.ContainsKey(SmartPacketBinary.Boot); }
        }

        public bool ContainsFirmware
        {
            get { return binaries.ContainsKey(SmartPacketBinary.Firmware); }
        }

        public bool ContainsApplication
        {
            get { return binaries.ContainsKey(SmartPacketBinary.Application); }
        }

        /// <summary>
        /// The binaries held, in download order
        /// </summary>
        public IEnumerable<KeyValuePair<SmartPacketBinary, BinaryFileInfo>> Binaries
        {
            get { return binaries.OrderBy(binary => binary.Key); }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Gets the information of a binary, or null if it is not in the package
        /// </summary>
        public BinaryFileInfo TryGetBinaryInfo(SmartPacketBinary binary)
        {
            return binaries.GetValueOrDefault(binary);
        }

        /// <summary>
        /// Gets the information of a binary that carries a version and contents, or null
        /// </summary>
        public BinaryFileInfo TryGetValidBinInfo(SmartPacketBinary binary)
        {
            BinaryFileInfo info = TryGetBinaryInfo(binary);
            return info != null && info.Version != 0 && info.Data.Length > 4 ? info : null;
        }

        /// <summary>
        /// Gets the commissioning info of the application, or null
        /// </summary>
        public CommissioningInfo TryGetCommissioningInfo()
        {
            return commissioning == null ? null : CommissioningInfo.Load(commissioning);
        }

        /// <summary>
        /// Removes a binary from the package
        /// </summary>
        public void Remove(SmartPacketBinary binary)
        {
            binaries.Remove(binary);
        }
        #endregion
    }
}
