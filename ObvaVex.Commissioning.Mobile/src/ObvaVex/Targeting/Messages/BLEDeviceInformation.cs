namespace ObvaVex.Targeting.Messages
{
    /// <summary>
    /// Device information service of a Bluetooth LE device
    /// </summary>
    public class BLEDeviceInformation
    {
        public string ManufacturerNameString { get; set; }
        public string ModelNumberString { get; set; }
        public string SerialNumberString { get; set; }
        public string HardwareRevisionString { get; set; }
        public string FirmwareRevisionString { get; set; }
    }
}
