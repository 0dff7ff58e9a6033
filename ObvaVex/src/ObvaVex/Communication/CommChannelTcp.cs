/*
 * Opens a TCP connection to the host and port in TcpConfig and offers blocking send and
 * exact-length receive over its network stream. Send and Receive need a successful Connect first,
 * or GetStream throws IOException. The receive timeout is kept in a field, so a value set before
 * connecting is applied to the stream once it exists.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace ObvaVex.Communication
{
    /// <summary>
    /// Channel towards a device reached over TCP
    /// </summary>
    public class CommChannelTcp : ICommChannel
    {
        #region private fields
        private TcpClient client;
        private NetworkStream stream;
        /// <summary>
        /// Milliseconds, as NetworkStream.ReadTimeout uses; Connect applies it to each new stream.
        /// </summary>
        private int receiveTimeout = 1000;
        #endregion

        #region public properties
        /// <summary>
        /// Address of the device
        /// </summary>
        public TcpCfg TcpConfig { get; set; } = new TcpCfg();

        /// <inheritdoc />
        public CommConfiguration Config { get; set; } = new CommConfiguration();

        /// <inheritdoc />
        public bool Connected
        {
            // A null client, before Connect or after Disconnect, reads as not connected.
            get { return client?.Connected ?? false; }
        }
        #endregion

        #region events
        /// <inheritdoc />
        public event EventHandler<ConnectionStatus> ConnectionStatusChanged;
        #endregion

        #region public methods
        /// <inheritdoc />
        public Err Connect()
        {
            try
            {
                // NoDelay sends short request frames at once instead of holding them to batch.
                client = new TcpClient { NoDelay = true };
                client.Connect(TcpConfig.HostName, TcpConfig.HostPort);
                stream = client.GetStream();
                stream.ReadTimeout = receiveTimeout;
            }
            catch (SocketException)
            {
                // The client may already exist when the failure happens, so it is disposed and
                // cleared so Connected reads false; no status event is raised on failure.
                client?.Dispose();
                client = null;
                return Err.CON_FAILED;
            }
            ConnectionStatusChanged?.Invoke(this, ConnectionStatus.On);
            return Err.OK;
        }

        /// <inheritdoc />
        public Err Disconnect()
        {
            if (client == null)
            {
                // A second Disconnect returns OK without raising Off again.
                return Err.OK;
            }
            client.Dispose();
            client = null;
            stream = null;
            ConnectionStatusChanged?.Invoke(this, ConnectionStatus.Off);
            return Err.OK;
        }

        /// <inheritdoc />
        public void SetReceiveTimeout(int timeout)
        {
            receiveTimeout = timeout;
            if (stream != null)
            {
                stream.ReadTimeout = timeout;
            }
        }

        /// <inheritdoc />
        public void Send(byte[] data)
        {
            GetStream().Write(data, 0, data.Length);
        }

        /// <inheritdoc />
        public byte[] Receive(int count)
        {
            var buffer = new byte[count];
            try
            {
                // A read timeout surfaces as an IOException wrapping a TimedOut SocketException
                // and becomes a TimeoutException; other IO errors pass through unchanged.
                GetStream().ReadExactly(buffer, 0, count);
            }
            catch (IOException e) when (e.InnerException is SocketException { SocketErrorCode: SocketError.TimedOut })
            {
                throw new TimeoutException("No response from the device", e);
            }
            return buffer;
        }
        #endregion

        #region private methods
        private NetworkStream GetStream()
        {
            return stream ?? throw new IOException("Channel not connected");
        }
        #endregion
    }
}
