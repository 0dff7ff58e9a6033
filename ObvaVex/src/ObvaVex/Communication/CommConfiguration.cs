namespace ObvaVex.Communication
{
    /// <summary>
    /// Message size limits of the target reached through a channel
    /// </summary>
    public class CommConfiguration
    {
        /// <summary>
        /// Max size in bytes of a message the target can receive
        /// </summary>
        public int TargetMaxReceiveMessageSize { get; set; } = 256;

        /// <summary>
        /// Max size in bytes of a message the target can send
        /// </summary>
        public int TargetMaxSendMessageSize { get; set; } = 256;
    }
}
