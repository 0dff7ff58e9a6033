using System;
using System.IO;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Communication;
using ObvaVex.Modbus.Device;
using ObvaVex.Modbus.Message;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    /// <summary>
    /// Result of <see cref="BootLoaderManager.Start"/>
    /// </summary>
    public class BootLoaderProcedureOutcome
    {
        public OperationResponse Response { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// Uploads the binaries of an extracted firmware archive to a legacy device: each
    /// "Boot.bin", "Firmware.bin" or "Application.bin" file (packed version, then the binary)
    /// is written to the device and applied
    /// </summary>
    public class BootLoaderManager
    {
        /// <summary>
        /// Modbus node of the bootloader
        /// </summary>
        public const byte BOOT_SLAVE_ADDRESS = 1;

        private readonly ModbusMaster master;

        /// <summary>
        /// Initializes the manager
        /// </summary>
        public BootLoaderManager(ModbusMaster master)
        {
            this.master = master;
        }

        /// <summary>
        /// Raised after each block written
        /// </summary>
        public event EventHandler<BootLoaderProgressEventArgs> Progress;

        /// <summary>
        /// Uploads the binaries found in the directory
        /// </summary>
        public BootLoaderProcedureOutcome Start(string directory)
        {
            var binaries = Directory.GetFiles(directory, "*.bin", SearchOption.AllDirectories)
                .Select(file => (Valid: Enum.TryParse(Path.GetFileNameWithoutExtension(file), out SmartPacketBinary kind), Kind: kind, Data: File.ReadAllBytes(file)))
                .Where(binary => binary.Valid && binary.Data.Length > 4)
                .OrderBy(binary => binary.Kind)
                .ToArray();
            if (binaries.Length == 0)
            {
                return new BootLoaderProcedureOutcome { Response = OperationResponse.ValidationError, Message = "No firmware binary found" };
            }
            long total = binaries.Sum(binary => binary.Data.Length);
            long uploaded = 0;
            try
            {
                foreach (var binary in binaries)
                {
                    CommMaster.Download(master, BOOT_SLAVE_ADDRESS, (int)binary.Kind, binary.Data, count =>
                        Progress?.Invoke(this, new BootLoaderProgressEventArgs(uploaded += count, total)));
                }
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is SlaveException)
            {
                return new BootLoaderProcedureOutcome { Response = OperationResponse.UploadError, Message = e.Message };
            }
            return new BootLoaderProcedureOutcome { Response = OperationResponse.Success };
        }

        /// <summary>
        /// Progress of an upload
        /// </summary>
        public class BootLoaderProgressEventArgs : EventArgs
        {
            public BootLoaderProgressEventArgs(long uploadedBytes, long totalBytes)
            {
                UploadedBytes = uploadedBytes;
                TotalBytes = totalBytes;
            }

            public long UploadedBytes { get; }

            public long TotalBytes { get; }
        }
    }
}
