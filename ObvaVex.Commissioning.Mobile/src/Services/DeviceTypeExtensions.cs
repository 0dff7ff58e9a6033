namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Extension methods of <see cref="DeviceType"/>, for the names and codes of the alarms of legacy devices
    /// </summary>
    public static class DeviceTypeExtensions
    {
        /// <summary>
        /// Indicates whether the device is a cogeneration (CHP) unit controller, whose alarm names are keyed by its index
        /// </summary>
        public static bool IsCHP(this DeviceType deviceType) => deviceType == DeviceType.ACU || deviceType == DeviceType.BCU || deviceType == DeviceType.HEOS;

        /// <summary>
        /// Gets the index that prefixes the alarm keys of a cogeneration unit controller
        /// </summary>
        public static int IndexCHP(this DeviceType deviceType) => (int)deviceType;

        /// <summary>
        /// Gets the name of the device type that prefixes its alarm codes
        /// </summary>
        public static string TargetToString(this DeviceType deviceType) => deviceType.ToString();
    }
}
