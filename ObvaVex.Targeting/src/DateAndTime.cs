using System;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Time stamps of the device: seconds since <see cref="MinValue"/> (1970-01-01 UTC).
    /// </summary>
    public static class DateAndTime
    {
        /// <summary>Gets the first date a time stamp can hold.</summary>
        public static DateTime MinValue => DateTime.UnixEpoch;

        /// <summary>Gets the whole seconds from <see cref="MinValue"/> to the date (its clock taken as is).</summary>
        public static long ToSeconds(DateTime date) => (long)Math.Floor((date - MinValue).TotalSeconds);

        /// <summary>Gets the 40 bit time stamp the device keeps for a count of seconds (the bits above the 40th dropped).</summary>
        public static ulong UInt40ToUInt64(ulong value) => value & 0xFF_FFFF_FFFFUL;
    }
}
