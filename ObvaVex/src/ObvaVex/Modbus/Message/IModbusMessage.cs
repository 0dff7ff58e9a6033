namespace ObvaVex.Modbus.Message
{
    /// <summary>
    /// A Modbus request or response
    /// </summary>
    public interface IModbusMessage
    {
        /// <summary>
        /// Address of the slave
        /// </summary>
        byte SlaveAddress { get; }

        /// <summary>
        /// Function code; an exception response has the high bit set
        /// </summary>
        byte FunctionCode { get; }

        /// <summary>
        /// Slave address followed by the protocol data unit
        /// </summary>
        byte[] MessageFrame { get; }
    }
}
