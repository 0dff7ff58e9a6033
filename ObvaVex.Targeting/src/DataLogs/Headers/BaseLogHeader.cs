/*
 * Base of the event and alarm log headers: the info block, sample counts and lengths, spare bytes
 * and a trailing 16-bit CRC that takes two bytes.
 */
namespace ObvaVex.Targeting.DataLogs.Headers
{
    public abstract class BaseLogHeader
    {
        public const int CRC_SIZE = 2;
        public const int SPARE_BYTES_COUNT = 4;

        public LogHeaderInfo Info { get; set; }
        public ushort LogID { get; set; }
        public uint SamplesCount { get; set; }
        public uint SampleLength { get; set; }
        public uint CurrentSamplesCount { get; set; }
        public byte[] SpareBytes { get; set; }
        public ushort CRC { get; set; }
    }
}
