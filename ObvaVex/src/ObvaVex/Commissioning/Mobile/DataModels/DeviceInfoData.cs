using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.DataModels
{
    /// <summary>
    /// Identity of the connected device: its serial number and the versions of its firmware and bootloader
    /// </summary>
    public class DeviceInfoData : DeviceInfo
    {
        public string SerialNumber { get; set; }

        /// <summary>
        /// Firmware version ("major.minor.build")
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Bootloader version ("major.minor.build")
        /// </summary>
        public string BootloaderVersion { get; set; }
    }
}
