using System;

namespace ObvaVex.Services
{
    /// <summary>Describes time zones with POSIX TZ strings.</summary>
    public interface IPosixZoneService
    {
        /// <summary>Gets the POSIX TZ string of the time zone (e.g. "CET-1CEST,M3.5.0,M10.5.0/3").</summary>
        string GetPosixString(TimeZoneInfo timeZone);
    }
}
