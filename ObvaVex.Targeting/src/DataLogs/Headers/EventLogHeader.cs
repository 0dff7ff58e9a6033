/*
 * Event log header: the shared fields plus the index of the last written sample.
 */
namespace ObvaVex.Targeting.DataLogs.Headers
{
    public class EventLogHeader : BaseLogHeader
    {
        public uint LastSampleIndex { get; set; }
    }
}
