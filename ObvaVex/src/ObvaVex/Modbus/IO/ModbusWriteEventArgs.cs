using System;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Modbus.IO
{
    /// <summary>
    /// Arguments of the event raised when a request has been written
    /// </summary>
    public class ModbusWriteEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes the arguments
        /// </summary>
        public ModbusWriteEventArgs(IModbusMessage message)
        {
            Message = message;
        }

        /// <summary>
        /// The written request
        /// </summary>
        public IModbusMessage Message { get; }
    }
}
