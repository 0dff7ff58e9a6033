namespace ObvaVex.Modbus.Data
{
    /// <summary>
    /// Data carried by a Modbus message
    /// </summary>
    public interface IModbusMessageDataCollection
    {
        /// <summary>
        /// Bytes of the data as sent on the network
        /// </summary>
        byte[] NetworkBytes { get; }
    }
}
