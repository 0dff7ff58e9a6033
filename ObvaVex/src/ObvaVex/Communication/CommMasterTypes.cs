using System;

namespace ObvaVex.Communication
{
    /// <summary>
    /// Types shared by the communication masters
    /// </summary>
    public static class CommMasterTypes
    {
        #region enums
        /// <summary>
        /// Kind of link towards a runtime target
        /// </summary>
        public enum CommTypes
        {
            cmtBLE,
            cmtTCP
        }

        /// <summary>
        /// Runtime options readable from a target
        /// </summary>
        public enum RTOptions
        {
            /// <summary>
            /// Master flags: a non zero value asks for a firmware update
            /// </summary>
            master,

            /// <summary>
            /// OEM identification data, as <see cref="OemInfo"/>
            /// </summary>
            oemData
        }
        #endregion

        #region classes
        /// <summary>
        /// OEM identification data of a device
        /// </summary>
        public class OemInfo
        {
            public Guid OemId { get; set; }
            public Guid OV_OemID { get; set; }
            public Guid SystemCode { get; set; }
            public string MachineCode { get; set; }
            public string OV_MachineCode { get; set; }
            public DateTime ProductionDate { get; set; }
            public string OemField1 { get; set; }
            public string OemField2 { get; set; }
            public string OemField3 { get; set; }
            public string OV_ModuleType { get; set; }
            public string OV_ModuleSubType { get; set; }
            public string OV_FWVersion { get; set; }
        }

        /// <summary>
        /// Binary versions of a device; packed versions are major (8 bits), minor (8 bits) and build (16 bits)
        /// </summary>
        public class DevVer
        {
            /// <summary>
            /// Firmware version of the device ("major.minor.build")
            /// </summary>
            public string FirmwareVersion { get; set; }

            /// <summary>
            /// Bootloader version of the device ("major.minor.build")
            /// </summary>
            public string BootloaderVersion { get; set; }

            /// <summary>
            /// Formats a packed version as "major.minor.build"
            /// </summary>
            public static string Format(uint version)
            {
                return $"{version >> 24}.{(version >> 16) & 0xFF}.{version & 0xFFFF}";
            }
        }

        /// <summary>
        /// Information about a binary carried by a smart packet
        /// </summary>
        public class BinaryFileInfo
        {
            /// <summary>
            /// Packed version of the binary
            /// </summary>
            public uint Version { get; set; }

            /// <summary>
            /// Binary contents
            /// </summary>
            public byte[] Data { get; set; }

            /// <summary>
            /// Formats a packed version
            /// </summary>
            public static string FormatVersion(uint version)
            {
                return DevVer.Format(version);
            }
        }

        /// <summary>
        /// Memory image of a runtime target
        /// </summary>
        public class CommMemory
        {
            /// <summary>
            /// Raised once the target values have been read for the first time
            /// </summary>
            public event EventHandler FirstMonitoringCompleted;

            internal void OnFirstMonitoringCompleted()
            {
                FirstMonitoringCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Conversions of device values
        /// </summary>
        public static class CommUtils
        {
            /// <summary>
            /// Converts device seconds to a date
            /// </summary>
            public static DateTime FromDeviceTime(uint time)
            {
                return time.FromDeviceTime();
            }
        }
        #endregion
    }
}
