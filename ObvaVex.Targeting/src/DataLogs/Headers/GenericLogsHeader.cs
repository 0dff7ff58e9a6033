namespace ObvaVex.Targeting.DataLogs.Headers
{
    /// <summary>
    /// Generic logs header
    /// </summary>
    public class GenericLogsHeader
    {
        /// <summary>
        /// Version
        /// </summary>
        public byte Version { get; set; }

        /// <summary>
        /// Get the header length
        /// </summary>
        public ushort HeaderLength { get; set; }

        /// <summary>
        /// Gets the logs count
        /// </summary>
        public ushort LogsCount { get; set; }

        /// <summary>
        /// Gets the CRC of log structures
        /// </summary>
        public uint LogsCRC { get; set; }

        /// <summary>
        /// Spare bytes
        /// </summary>
        public byte[] SpareBytes { get; set; }

        /// <summary>
        /// Gets the CRC 16
        /// </summary>
        public ushort CRC { get; set; }
    }
}
