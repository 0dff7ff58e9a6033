using System;

namespace ObvaVex.Communication
{
    /// <summary>
    /// A byte channel towards a device
    /// </summary>
    public interface ICommChannel
    {
        /// <summary>
        /// Indicates if the channel is connected
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Message size limits of the target
        /// </summary>
        CommConfiguration Config { get; }

        /// <summary>
        /// Raised when the channel is opened or closed
        /// </summary>
        event EventHandler<ConnectionStatus> ConnectionStatusChanged;

        /// <summary>
        /// Opens the channel
        /// </summary>
        Err Connect();

        /// <summary>
        /// Closes the channel
        /// </summary>
        Err Disconnect();

        /// <summary>
        /// Sets the time to wait for incoming bytes
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds</param>
        void SetReceiveTimeout(int timeout);

        /// <summary>
        /// Sends the bytes to the device
        /// </summary>
        void Send(byte[] data);

        /// <summary>
        /// Receives exactly the specified count of bytes from the device
        /// </summary>
        /// <exception cref="TimeoutException">The bytes did not arrive in time</exception>
        byte[] Receive(int count);
    }
}
