using ObvaVex.Modbus.IO;

namespace ObvaVex.Modbus.Device
{
    /// <summary>
    /// A Modbus device bound to a transport
    /// </summary>
    public abstract class ModbusDevice
    {
        /// <summary>
        /// Initializes the device
        /// </summary>
        protected ModbusDevice(ModbusTransport transport)
        {
            Transport = transport;
        }

        /// <summary>
        /// The transport carrying the messages
        /// </summary>
        public ModbusTransport Transport { get; }
    }
}
