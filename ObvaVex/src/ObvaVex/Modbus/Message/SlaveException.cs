using System;

namespace ObvaVex.Modbus.Message
{
    /// <summary>
    /// Raised when the slave answers with an exception response
    /// </summary>
    public class SlaveException : Exception
    {
        /// <summary>
        /// Initializes the exception from the exception response
        /// </summary>
        public SlaveException(ModbusMessage response)
            : base($"Slave {response.SlaveAddress} answered function 0x{response.FunctionCode & 0x7F:X2} with exception {response.Data[0]}")
        {
            Response = response;
        }

        /// <summary>
        /// The exception response
        /// </summary>
        public ModbusMessage Response { get; }

        /// <summary>
        /// Function code of the response (high bit set)
        /// </summary>
        public byte FunctionCode
        {
            get { return Response.FunctionCode; }
        }

        /// <summary>
        /// Exception code sent by the slave
        /// </summary>
        public byte SlaveExceptionCode
        {
            get { return Response.Data[0]; }
        }
    }
}
