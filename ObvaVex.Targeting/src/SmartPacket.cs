using System;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Bit values that defines the supported binaries for smart packet
    /// </summary>
    [Flags]
    public enum SmartPacketBinary
    {
        None = 0,
        Boot = 1 << 0,
        Firmware = 1 << 1,
        Application = 1 << 2
    }

    /// <summary>
    /// Enum values that defines the status of a binary for smart packet
    /// </summary>
    public enum SmartPacketBinaryStatus
    {
        Unknown = 0,
        Present,
        NotPresent,
        Reference,
        Invalid,
        VersionMatching,
        VersionNotMatching
    }
}
