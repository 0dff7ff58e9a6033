using System;

namespace ObvaVex.Modbus.Message
{
    /// <summary>
    /// A Modbus message: slave address, function code and data
    /// </summary>
    public class ModbusMessage : IModbusMessage
    {
        #region constants
        public const byte ReadCoils = 0x01;
        public const byte ReadHoldingRegisters = 0x03;
        public const byte WriteSingleCoil = 0x05;
        public const byte WriteSingleRegister = 0x06;
        public const byte WriteMultipleCoils = 0x0F;
        public const byte WriteMultipleRegisters = 0x10;
        public const byte ReportSlaveId = 0x11;
        public const byte ReadFileRecord = 0x14;
        public const byte WriteFileRecord = 0x15;

        /// <summary>
        /// User defined function: reads the device date and time as text
        /// </summary>
        public const byte ReadDateTime = 0x41;
        #endregion

        /// <summary>
        /// Initializes the message
        /// </summary>
        public ModbusMessage(byte slaveAddress, byte functionCode, byte[] data)
        {
            SlaveAddress = slaveAddress;
            FunctionCode = functionCode;
            Data = data;
        }

        /// <summary>
        /// Initializes the message as a copy of another one
        /// </summary>
        protected ModbusMessage(IModbusMessage message) : this(message.MessageFrame[0], message.MessageFrame[1], message.MessageFrame[2..])
        {
        }

        /// <inheritdoc />
        public byte SlaveAddress { get; }

        /// <inheritdoc />
        public byte FunctionCode { get; }

        /// <summary>
        /// Data following the function code
        /// </summary>
        public byte[] Data { get; }

        /// <summary>
        /// Byte count of responses that start their data with it
        /// </summary>
        public byte ByteCount
        {
            get { return Data[0]; }
        }

        /// <inheritdoc />
        public byte[] MessageFrame
        {
            get
            {
                var frame = new byte[Data.Length + 2];
                frame[0] = SlaveAddress;
                frame[1] = FunctionCode;
                Array.Copy(Data, 0, frame, 2, Data.Length);
                return frame;
            }
        }

        /// <summary>
        /// Indicates if a response to this function starts its data with a byte count
        /// </summary>
        public static bool HasByteCount(byte functionCode)
        {
            return functionCode != WriteSingleCoil && functionCode != WriteSingleRegister &&
                   functionCode != WriteMultipleCoils && functionCode != WriteMultipleRegisters;
        }
    }
}
