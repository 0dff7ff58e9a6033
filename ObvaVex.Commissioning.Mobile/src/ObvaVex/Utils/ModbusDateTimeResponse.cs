using ObvaVex.Modbus.Message;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Response to the read date and time request: byte count, then the date and time as ASCII text
    /// </summary>
    public class ModbusDateTimeResponse : ModbusMessage
    {
        /// <summary>
        /// Initializes the response
        /// </summary>
        public ModbusDateTimeResponse(ModbusMessage response) : base(response)
        {
        }
    }
}
