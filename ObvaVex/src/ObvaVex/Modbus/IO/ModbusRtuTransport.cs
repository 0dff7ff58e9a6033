using System.IO;
using System.Linq;
using ObvaVex.Modbus.Message;
using ObvaVex.Utils;

namespace ObvaVex.Modbus.IO
{
    /// <summary>
    /// Modbus RTU framing: slave address, PDU and CRC-16/Modbus (low byte first)
    /// </summary>
    public class ModbusRtuTransport : ModbusTransport
    {
        /// <summary>
        /// Initializes the transport
        /// </summary>
        public ModbusRtuTransport(ModbusChannelAdapter adapter) : base(adapter)
        {
        }

        /// <summary>
        /// Reads the slave address and the protocol data unit of a response whose header has been read
        /// </summary>
        /// <param name="header">Slave address and function code</param>
        /// <returns>The whole frame from the slave address on</returns>
        private byte[] ReadPdu(byte[] header)
        {
            byte functionCode = header[1];
            byte[] rest;
            if ((functionCode & 0x80) != 0)
            {
                rest = Adapter.Read(1);
            }
            else if (ModbusMessage.HasByteCount(functionCode))
            {
                byte[] count = Adapter.Read(1);
                rest = [count[0], .. Adapter.Read(count[0])];
            }
            else
            {
                rest = Adapter.Read(4);
            }
            return [.. header, .. rest];
        }

        /// <inheritdoc />
        protected override byte[] BuildFrame(ModbusMessage request)
        {
            byte[] pdu = request.MessageFrame;
            return [.. pdu, .. new Crc16().ComputeChecksumBytes(pdu, 0)];
        }

        /// <inheritdoc />
        protected override ModbusMessage ReadResponse()
        {
            byte[] frame = ReadPdu(Adapter.Read(2));
            byte[] crc = Adapter.Read(2);
            if (!new Crc16().ComputeChecksumBytes(frame, 0).SequenceEqual(crc))
            {
                throw new IOException("CRC error in the response");
            }
            return new ModbusMessage(frame[0], frame[1], frame[2..]);
        }
    }
}
