namespace ObvaVex.Targeting.Workspace
{
    /// <summary>
    /// Compression of a file read from the device.
    /// </summary>
    public enum CompressionAlgorithmEnum
    {
        /// <summary>Not compressed.</summary>
        None,

        /// <summary>Zip (deflate) compressed.</summary>
        Zip,
    }
}
