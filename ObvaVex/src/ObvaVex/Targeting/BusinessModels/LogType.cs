using ObvaVex.Targeting.DataLogs;

namespace ObvaVex.Targeting.BusinessModels
{
    /// <summary>
    /// Types of the logs whose samples are kept, as the number of their <see cref="LogKind"/>
    /// </summary>
    public static class LogType
    {
        /// <summary>
        /// Log that records a value only when it changed by a minimum delta (event log): the value holds until the next sample
        /// </summary>
        public const int MinDeltaRead = (int)LogKind.Event;
    }
}
