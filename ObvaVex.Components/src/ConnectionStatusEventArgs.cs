using System;

namespace ObvaVex.Components
{
    /// <summary>Arguments of the event raised when the network connection status changes.</summary>
    public class ConnectionStatusEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="ConnectionStatusEventArgs"/> class.</summary>
        /// <param name="isConnected">True if the connection is available.</param>
        public ConnectionStatusEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        /// <summary>Gets if the connection is available.</summary>
        public bool IsConnected { get; }
    }
}
