namespace ObvaVex.Modbus.Message
{
    /// <summary>
    /// Response to a read file record request
    /// </summary>
    public class ModbusReadFileResponse : ModbusMessage
    {
        /// <summary>
        /// Initializes the response
        /// </summary>
        public ModbusReadFileResponse(ModbusMessage response) : base(response)
        {
        }

        /// <summary>
        /// Record data of the first sub response (without its length and reference type)
        /// </summary>
        public byte[] FirstSubResponseData
        {
            get { return Data[3..(2 + Data[1])]; }
        }
    }
}
