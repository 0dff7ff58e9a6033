/*
 * Periodic log header: the event fields plus the sample interval and the start and last log times,
 * all unsigned 32-bit values.
 */
namespace ObvaVex.Targeting.DataLogs.Headers
{
    public class PeriodicLogHeader : EventLogHeader
    {
        public uint SampleTime { get; set; }
        public uint StartLogTime { get; set; }
        public uint LastLogTime { get; set; }

        public PeriodicLogHeader()
        {
        }

        /// <summary>
        /// Copies the event fields but not Info; TryParseLogHeader assigns Info and CRC after
        /// parsing.
        /// </summary>
        public PeriodicLogHeader(EventLogHeader header) : this()
        {
            this.LogID = header.LogID;
            this.SamplesCount = header.SamplesCount;
            this.SampleLength = header.SampleLength;
            this.CurrentSamplesCount = header.CurrentSamplesCount;
            this.LastSampleIndex = header.LastSampleIndex;
            this.SpareBytes = header.SpareBytes;
            this.CRC = header.CRC;
        }
    }
}
