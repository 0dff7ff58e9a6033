using ObvaVex.Communication;

namespace ObvaVex.Targeting.Messages
{
    /// <summary>
    /// A channel carried by another channel
    /// </summary>
    public interface ICommChannel2ndLevel
    {
        /// <summary>
        /// The channel carrying this one
        /// </summary>
        ICommChannel BaseChannel { get; }
    }
}
