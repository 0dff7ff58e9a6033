using System;

namespace ObvaVex.Communication
{
    /// <summary>Conversions of the device time (seconds since 1970-01-01 UTC).</summary>
    public static class DeviceTimeExtensions
    {
        /// <summary>Gets the device time of the date.</summary>
        public static uint ToDeviceTime(this DateTime dateTime) => (uint)new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();

        /// <summary>Gets the UTC date of the device time.</summary>
        public static DateTime FromDeviceTime(this uint deviceTime) => DateTimeOffset.FromUnixTimeSeconds(deviceTime).UtcDateTime;
    }
}
