using System.Threading;

namespace ObvaVex.Targeting.DataLogs
{
    public enum LogKind : byte
    {
        Periodic = 0,
        Event = 1,
        Alarm = 2
    }

    public delegate (string, byte[]) ReadLogData(uint offset, uint size, ObvaVex.Components.Services.LoadingOperation operation,
            long operationOffset, long operationTot, CancellationToken token);
}
