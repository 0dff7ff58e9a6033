using ObvaVex.Modbus.IO;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Modbus.Device
{
    /// <summary>
    /// Creates masters using the Modbus TCP framing
    /// </summary>
    public static class ModbusIpMaster
    {
        /// <summary>
        /// Creates a Modbus TCP master over the adapter
        /// </summary>
        public static ModbusMaster CreateIp(ModbusChannelAdapter adapter)
        {
            return new ModbusMaster(new ModbusIpTransport(adapter));
        }
    }
}
