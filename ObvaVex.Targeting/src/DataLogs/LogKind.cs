/*
 * Log kinds as stored in one byte, and the delegate that reads a block of log memory, returning an
 * error text and the bytes.
 */
using System.Threading;

namespace ObvaVex.Targeting.DataLogs
{
    public enum LogKind : byte
    {
        Periodic = 0,
        Event = 1,
        Alarm = 2
    }

    public delegate (string, byte[]) ReadLogData(uint address, uint size, ObvaVex.Components.Services.LoadingOperation operation,
            long operationOffset = 0, long operationTot = 0, CancellationToken token = default);
}
