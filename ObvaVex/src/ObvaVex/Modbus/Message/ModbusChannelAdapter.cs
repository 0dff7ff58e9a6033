using ObvaVex.Communication;

namespace ObvaVex.Modbus.Message
{
    /// <summary>
    /// Carries Modbus frames over a communication channel
    /// </summary>
    public class ModbusChannelAdapter
    {
        /// <summary>
        /// Initializes the adapter
        /// </summary>
        public ModbusChannelAdapter(ICommChannel channel)
        {
            Channel = channel;
        }

        /// <summary>
        /// The channel carrying the frames
        /// </summary>
        public ICommChannel Channel { get; }

        /// <summary>
        /// Writes a frame
        /// </summary>
        public void Write(byte[] frame)
        {
            Channel.Send(frame);
        }

        /// <summary>
        /// Reads the specified count of bytes
        /// </summary>
        public byte[] Read(int count)
        {
            return Channel.Receive(count);
        }
    }
}
