namespace ObvaVex.Targeting
{
    /// <summary>
    /// Structure to contains the signature basic information.
    /// </summary>
    public struct BinarySignatureInfo
    {
        /// <summary>
        /// Text value of the signature, default value is empty.
        /// </summary>
        public string Value;
        /// <summary>
        /// Description of the signature, default value is empty.
        /// </summary>
        public string Description;
        /// <summary>
        /// Initial OS signature type (Boot/OS).
        /// </summary>
        public BinaryType Type;
    }
}
