/*
 * Flags for application metadata, stored in one byte; only profiling is defined.
 */
using System;

namespace ObvaVex.Targeting
{
    [Flags]
    public enum AppMetaFlags : byte
    {
        Profiling = 0b00000001,
    }
}
