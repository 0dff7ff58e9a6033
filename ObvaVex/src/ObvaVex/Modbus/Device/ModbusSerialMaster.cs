using ObvaVex.Modbus.IO;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Modbus.Device
{
    /// <summary>
    /// Creates masters using the RTU framing
    /// </summary>
    public static class ModbusSerialMaster
    {
        /// <summary>
        /// Creates an RTU master over the adapter
        /// </summary>
        public static ModbusMaster CreateRtu(ModbusChannelAdapter adapter)
        {
            return new ModbusMaster(new ModbusRtuTransport(adapter));
        }
    }
}
