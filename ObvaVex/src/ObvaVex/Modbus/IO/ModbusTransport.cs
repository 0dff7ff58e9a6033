using System;
using System.IO;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Modbus.IO
{
    /// <summary>
    /// Sends Modbus requests and reads their responses, one transaction at a time
    /// </summary>
    public abstract class ModbusTransport
    {
        #region private fields
        private readonly object syncLock = new object();
        #endregion

        /// <summary>
        /// Initializes the transport
        /// </summary>
        protected ModbusTransport(ModbusChannelAdapter adapter)
        {
            Adapter = adapter;
        }

        /// <summary>
        /// The adapter carrying the frames
        /// </summary>
        protected ModbusChannelAdapter Adapter { get; }

        /// <summary>
        /// Raised after each request has been written
        /// </summary>
        public event EventHandler<ModbusWriteEventArgs> WriteExecuted;

        /// <summary>
        /// Sends the request and returns the response of the slave
        /// </summary>
        /// <exception cref="SlaveException">The slave answered with an exception response</exception>
        /// <exception cref="IOException">The response is corrupted</exception>
        /// <exception cref="TimeoutException">No response arrived in time</exception>
        public ModbusMessage UnicastMessage(ModbusMessage request)
        {
            ModbusMessage response;
            lock (syncLock)
            {
                Adapter.Write(BuildFrame(request));
                WriteExecuted?.Invoke(this, new ModbusWriteEventArgs(request));
                response = ReadResponse();
            }
            if (response.SlaveAddress != request.SlaveAddress || (response.FunctionCode & 0x7F) != request.FunctionCode)
            {
                throw new IOException($"Unexpected response 0x{response.FunctionCode:X2} from slave {response.SlaveAddress}");
            }
            if (response.FunctionCode != request.FunctionCode)
            {
                throw new SlaveException(response);
            }
            return response;
        }

        /// <summary>
        /// Frames the request for the link
        /// </summary>
        protected abstract byte[] BuildFrame(ModbusMessage request);

        /// <summary>
        /// Reads and checks a response frame
        /// </summary>
        protected abstract ModbusMessage ReadResponse();
    }
}
