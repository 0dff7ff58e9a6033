/*
 * Frames each request with a six byte MBAP header and reads the response by the length that header
 * gives. BuildFrame advances the transaction counter, and ReadResponse then checks the response
 * against it. A response must therefore be read before the next frame is built.
 */
using System.IO;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Modbus.IO
{
    /// <summary>
    /// Modbus TCP framing: MBAP header (transaction, protocol 0, length) before the unit id and PDU
    /// </summary>
    public class ModbusIpTransport : ModbusTransport
    {
        private ushort transactionId;

        /// <summary>
        /// Initializes the transport
        /// </summary>
        public ModbusIpTransport(ModbusChannelAdapter adapter) : base(adapter)
        {
        }

        /// <inheritdoc />
        protected override byte[] BuildFrame(ModbusMessage request)
        {
            byte[] pdu = request.MessageFrame;
            // Counts per transport and wraps from 65535 back to 0.
            transactionId++;
            return [(byte)(transactionId >> 8), (byte)transactionId, 0, 0, (byte)(pdu.Length >> 8), (byte)pdu.Length, .. pdu];
        }

        /// <inheritdoc />
        protected override ModbusMessage ReadResponse()
        {
            byte[] mbap = Adapter.Read(6);
            if ((mbap[0] << 8 | mbap[1]) != transactionId || mbap[2] != 0 || mbap[3] != 0)
            {
                throw new IOException("Invalid MBAP header in the response");
            }
            // Counts the unit id, the function code and the data, hence at least 3; a 5 gives the
            // unit id, the code and 2 data bytes.
            int length = mbap[4] << 8 | mbap[5];
            if (length < 3)
            {
                throw new IOException("Invalid length in the response");
            }
            byte[] frame = Adapter.Read(length);
            return new ModbusMessage(frame[0], frame[1], frame[2..]);
        }
    }
}
