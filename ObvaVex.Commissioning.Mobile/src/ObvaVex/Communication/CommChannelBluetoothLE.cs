/*
 * Carries byte frames to and from a Bluetooth LE device over one characteristic. Connect finds the
 * device by its guid and subscribes to notifications, whose bytes OnReceived appends to a shared
 * queue. It then runs the optional password check and reads the device information. Send clears
 * that queue and writes; Receive then waits on the same lock until the asked number of bytes has
 * arrived, the deadline passes or the link is reported lost. LinkRequest builds the link frames on
 * top of Send and Receive, so Connect must have succeeded before any of them is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Plugin.BluetoothLE;
using ObvaVex.Targeting.Messages;

namespace ObvaVex.Communication
{
    /// <summary>
    /// Channel towards a Bluetooth LE device: the serial characteristic carries the bytes both ways.
    /// Link requests (authentication, device name, device information) are frames that start with
    /// address 0, which no Modbus slave answers: 0, command, payload length, payload
    /// </summary>
    public class CommChannelBluetoothLE : ICommChannel
    {
        #region constants
        /// <summary>
        /// Link key of the Bluetooth gateways
        /// </summary>
        public const string GTW_BT_KEY = "GTWBT";

        /// <summary>
        /// Link key of the other devices
        /// </summary>
        public const string DEFAULT_KEY = "DEFAULT";

        /// <summary>
        /// The link commands are the ASCII codes of single letters, sent as the second byte of a
        /// link frame and echoed back in the reply header.
        /// </summary>
        private const byte LINK_AUTHENTICATE = (byte)'A';
        private const byte LINK_SET_NAME = (byte)'N';
        private const byte LINK_SET_PASSWORD = (byte)'P';
        private const byte LINK_INFORMATION = (byte)'I';
        #endregion

        #region private fields
        /// <summary>
        /// Bytes from notifications wait here until Receive takes them. The queue is also the lock
        /// and the Monitor object that the notification callback and the calling thread share.
        /// </summary>
        private readonly Queue<byte> received = new Queue<byte>();
        private IDevice device;
        private IGattCharacteristic characteristic;
        private IDisposable notifications;
        /// <summary>
        /// Deadline in milliseconds for a whole Receive call, not a per-byte limit.
        /// </summary>
        private int receiveTimeout = 3000;
        /// <summary>
        /// Set when the notification stream fails or completes, and kept until the next Connect
        /// clears it. While set, Connected is false and a Receive with an empty queue throws.
        /// </summary>
        private bool lost;
        #endregion

        #region public properties
        /// <summary>
        /// Link settings
        /// </summary>
        public BluetoothLEConfig BLEConfig { get; } = new BluetoothLEConfig();

        /// <summary>
        /// Link key sent with the authentication
        /// </summary>
        public string Key { get; set; } = DEFAULT_KEY;

        /// <summary>
        /// Asks the user for the password of the device (device guid, password validation)
        /// </summary>
        public Func<Guid, Func<string, bool>, bool> AuthFunc { get; set; }

        /// <inheritdoc />
        public CommConfiguration Config { get; } = new CommConfiguration();

        /// <inheritdoc />
        public bool Connected
        {
            // Both the platform link and the notification stream must still be up; after
            // Disconnect the device is null, so this is false.
            get { return device?.IsConnected == true && !lost; }
        }

        /// <summary>
        /// Device information read at connection
        /// </summary>
        public BLEDeviceInformation DeviceInformation { get; private set; }
        #endregion

        #region events
        /// <inheritdoc />
        public event EventHandler<ConnectionStatus> ConnectionStatusChanged;
        #endregion

        #region public methods
        /// <inheritdoc />
        public Err Connect()
        {
            device = CrossBleAdapter.Current.GetKnownDevice(BLEConfig.DeviceGuid);
            // Without a known device there is nothing to connect to, and no status event is
            // raised.
            if (device == null)
            {
                return Err.CON_FAILED;
            }
            try
            {
                // Cleared before subscribing, because a loss flagged on a previous connection
                // would otherwise fail every Receive of this one.
                lost = false;
                characteristic = device.Connect();
                // Each notification's bytes are queued. An error or the end of the stream queues
                // nothing but marks the link lost, which wakes any waiting Receive.
                notifications = characteristic.WhenNotificationReceived().Subscribe(value => OnReceived(value, false), error => OnReceived([], true), () => OnReceived([], true));
                // AuthFunc gets a checker it may call as often as it likes. Each call sends the
                // key, a zero byte and the typed password, and the password counts as accepted
                // when the first reply byte is 1. With no AuthFunc the check is skipped.
                if (AuthFunc != null && !AuthFunc(BLEConfig.DeviceGuid, password => LinkRequest(LINK_AUTHENTICATE, Encoding.UTF8.GetBytes($"{Key}\0{password}"))[0] == 1))
                {
                    Disconnect();
                    return Err.CON_AUTH_FAILED;
                }
                // The reply is text with one field per line. With fewer than five lines the
                // indexing below throws IndexOutOfRangeException, which the catch turns into
                // CON_FAILED.
                string[] information = Encoding.UTF8.GetString(LinkRequest(LINK_INFORMATION, [])).Split('\n');
                DeviceInformation = new BLEDeviceInformation
                {
                    ManufacturerNameString = information[0],
                    ModelNumberString = information[1],
                    SerialNumberString = information[2],
                    HardwareRevisionString = information[3],
                    FirmwareRevisionString = information[4]
                };
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is System.Net.Sockets.SocketException || e is IndexOutOfRangeException)
            {
                // Any of the listed failures, including a timeout in either link request, undoes
                // the partial connection before the failure is reported.
                Disconnect();
                return Err.CON_FAILED;
            }
            // On is raised only once the device information is in place.
            ConnectionStatusChanged?.Invoke(this, ConnectionStatus.On);
            return Err.OK;
        }

        /// <inheritdoc />
        public Err Disconnect()
        {
            // Calling this again, or before any Connect, does nothing and raises no event.
            if (device == null)
            {
                return Err.OK;
            }
            notifications?.Dispose();
            device.CancelConnection();
            device = null;
            ConnectionStatusChanged?.Invoke(this, ConnectionStatus.Off);
            return Err.OK;
        }

        /// <summary>
        /// Renames the device
        /// </summary>
        public bool SetDeviceName(string name)
        {
            try
            {
                // A reply whose first payload byte is 1 means success. A timeout or an unconnected
                // channel gives false instead of throwing.
                return LinkRequest(LINK_SET_NAME, Encoding.UTF8.GetBytes(name))[0] == 1;
            }
            catch (Exception e) when (e is IOException || e is TimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the device a new Bluetooth password
        /// </summary>
        public bool SetPassword(string password)
        {
            try
            {
                // Uses the same key, zero byte and password payload as the authentication in
                // Connect.
                return LinkRequest(LINK_SET_PASSWORD, Encoding.UTF8.GetBytes($"{Key}\0{password}"))[0] == 1;
            }
            catch (Exception e) when (e is IOException || e is TimeoutException)
            {
                return false;
            }
        }

        /// <inheritdoc />
        public void SetReceiveTimeout(int timeout)
        {
            // Takes effect on the next Receive call; a Receive already waiting keeps its deadline.
            receiveTimeout = timeout;
        }

        /// <inheritdoc />
        public void Send(byte[] data)
        {
            if (!Connected)
            {
                throw new IOException("Channel not connected");
            }
            lock (received)
            {
                // Bytes still queued belong to an earlier exchange; clearing them first keeps them
                // from being read as the reply to this write.
                received.Clear();
            }
            characteristic.Write(data);
        }

        /// <inheritdoc />
        public byte[] Receive(int count)
        {
            var result = new byte[count];
            // One deadline covers all count bytes. With the default 3000 ms, if 2 of 5 bytes
            // arrive at once and the rest never do, the call throws about 3 s after it started.
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(receiveTimeout);
            lock (received)
            {
                for (int i = 0; i < count; i++)
                {
                    // Queued bytes are still handed out after a loss; the loss only throws once
                    // the queue is empty.
                    while (received.Count == 0)
                    {
                        if (lost)
                        {
                            throw new IOException("Connection lost");
                        }
                        TimeSpan left = deadline - DateTime.UtcNow;
                        // Monitor.Wait releases the lock so OnReceived can enqueue, and returns
                        // false if no pulse came before the remaining time ran out.
                        if (left <= TimeSpan.Zero || !Monitor.Wait(received, left))
                        {
                            throw new TimeoutException("No response from the device");
                        }
                    }
                    result[i] = received.Dequeue();
                }
            }
            return result;
        }
        #endregion

        #region private methods
        private byte[] LinkRequest(byte command, byte[] payload)
        {
            // Frame: address 0, the command, the payload length in one byte (the cast keeps its
            // low 8 bits), then the payload.
            Send([0, command, (byte)payload.Length, .. payload]);
            byte[] header = Receive(3);
            // The reply must echo address 0 and the same command, and its third byte is the
            // payload length, which is read next. For example, the reply 0, 'A', 1, 1 yields the
            // payload [1], an accepted password.
            if (header[0] != 0 || header[1] != command)
            {
                throw new IOException("Unexpected link response");
            }
            return Receive(header[2]);
        }

        /// <summary>
        /// Called by the notification subscription; the lock pairs it with Receive.
        /// </summary>
        private void OnReceived(byte[] data, bool connectionLost)
        {
            lock (received)
            {
                foreach (byte value in data)
                {
                    received.Enqueue(value);
                }
                // The or-assignment keeps an earlier loss flagged. PulseAll wakes every waiting
                // Receive so it can take the new bytes or see the loss.
                lost |= connectionLost;
                Monitor.PulseAll(received);
            }
            // The Off event is raised after the lock is released, so handlers do not run while it
            // is held.
            if (connectionLost)
            {
                ConnectionStatusChanged?.Invoke(this, ConnectionStatus.Off);
            }
        }
        #endregion

        #region nested types
        /// <summary>
        /// Link settings of a Bluetooth LE channel
        /// </summary>
        public class BluetoothLEConfig
        {
            /// <summary>
            /// Guid of the device to connect to
            /// </summary>
            public Guid DeviceGuid { get; set; }

            /// <summary>
            /// Time allowed to discover the services at the first connection (-1: no limit)
            /// </summary>
            public int FirstDiscoverServicesTimeout { get; set; } = 10000;

            /// <summary>
            /// Max size in bytes of a message carried by the link
            /// </summary>
            public int Mtu { get; set; } = 240;
        }
        #endregion
    }
}
