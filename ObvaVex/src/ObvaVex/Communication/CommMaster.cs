using System;
using System.IO;
using System.Text;
using System.Text.Json;
using ObvaVex.Modbus.Device;
using ObvaVex.Modbus.Message;
using static ObvaVex.Communication.CommMasterTypes;

namespace ObvaVex.Communication
{
    /// <summary>
    /// Protocol master of a runtime target: one Modbus node over a channel
    /// </summary>
    public class CommMaster
    {
        #region constants
        /// <summary>
        /// Holding register with the master flags (non zero: firmware update required)
        /// </summary>
        public const ushort RT_MASTER_REGISTER = 0xF000;

        /// <summary>
        /// Holding register written with a <see cref="ObvaVex.Targeting.SmartPacketBinary"/> value to apply a downloaded binary
        /// </summary>
        public const ushort RT_COMMIT_REGISTER = 0xF001;

        /// <summary>
        /// File holding the OEM data: byte length in the first register, then UTF-8 JSON
        /// </summary>
        public const ushort OEM_DATA_FILE = 20;

        /// <summary>
        /// File holding the device logs
        /// </summary>
        public const ushort LOGS_FILE = 1000;

        /// <summary>
        /// Files holding the commissioning info (JSON), the embedded profiles and languages (XML), each preceded by its size (2 bytes, big endian)
        /// </summary>
        public const ushort COMMISSIONING_FILE = 21;
        public const ushort PROFILES_FILE = 22;
        public const ushort LANGUAGES_FILE = 23;

        /// <summary>
        /// First file receiving a downloaded binary (plus the <see cref="ObvaVex.Targeting.SmartPacketBinary"/> value)
        /// </summary>
        public const ushort DOWNLOAD_FILE_BASE = 0x100;

        /// <summary>
        /// Bytes written by each file record request of a download
        /// </summary>
        public const int FILE_CHUNK_BYTES = ModbusMaster.FILE_CHUNK_REGISTERS * 2;
        #endregion

        #region private fields
        private readonly object syncLock = new object();
        #endregion

        /// <summary>
        /// Initializes the master and identifies the device
        /// </summary>
        /// <param name="channel">The connected channel</param>
        /// <param name="node">The Modbus node of the device</param>
        public CommMaster(ICommChannel channel, byte node)
        {
            Channel = channel;
            Node = node;
            var adapter = new ModbusChannelAdapter(channel);
            Modbus = channel is CommChannelTcp ? ModbusIpMaster.CreateIp(adapter) : ModbusSerialMaster.CreateRtu(adapter);
            Transact(master => master.Execute(node, ModbusMessage.ReportSlaveId, []));
        }

        #region public properties
        /// <summary>
        /// The channel towards the device
        /// </summary>
        public ICommChannel Channel { get; }

        /// <summary>
        /// The Modbus node of the device
        /// </summary>
        public byte Node { get; }

        /// <summary>
        /// The Modbus master
        /// </summary>
        public ModbusMaster Modbus { get; }
        #endregion

        #region events
        /// <summary>
        /// Raised when the device stops answering
        /// </summary>
        public event EventHandler OnConnectionLost;

        /// <summary>
        /// Raised when the connection is closed
        /// </summary>
        public event EventHandler OnConnectionClose;
        #endregion

        #region public methods
        /// <summary>
        /// Indicates if the channel is still connected
        /// </summary>
        public bool IsConnected()
        {
            return Channel.Connected;
        }

        /// <summary>
        /// Reads a runtime option of the device
        /// </summary>
        /// <param name="option">The option</param>
        /// <param name="value">The value read</param>
        /// <returns>An error message or null</returns>
        public string GetRTOption(RTOptions option, out object value)
        {
            value = null;
            try
            {
                if (option == RTOptions.master)
                {
                    value = (byte)Transact(master => master.ReadHoldingRegisters(Node, RT_MASTER_REGISTER, 1))[0];
                }
                else
                {
                    value = JsonSerializer.Deserialize<OemInfo>(Encoding.UTF8.GetString(ReadSizedFile(OEM_DATA_FILE)));
                }
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is SlaveException || e is JsonException)
            {
                return e.Message;
            }
            return null;
        }

        /// <summary>
        /// Reads a file that starts with its size (2 bytes, big endian)
        /// </summary>
        /// <returns>The contents after the size</returns>
        public byte[] ReadSizedFile(ushort file)
        {
            byte[] length = Transact(master => master.ReadFileRecord(Node, file, 0, 1)).FirstSubResponseData;
            return Transact(master => master.ReadFile(Node, file, 2, length[0] << 8 | length[1], null, default));
        }

        /// <summary>
        /// Runs the action while no other transaction runs
        /// </summary>
        public void ExectuteSafeProtoAction(Action action)
        {
            lock (syncLock)
            {
                action();
            }
        }

        /// <summary>
        /// Runs a transaction; a lost device raises <see cref="OnConnectionLost"/> once (its handlers are let go)
        /// </summary>
        public T Transact<T>(Func<ModbusMaster, T> transaction)
        {
            lock (syncLock)
            {
                try
                {
                    return transaction(Modbus);
                }
                catch (Exception e) when (e is IOException || e is TimeoutException)
                {
                    OnConnectionLost?.Invoke(this, EventArgs.Empty);
                    OnConnectionLost = null;
                    throw;
                }
            }
        }

        /// <summary>
        /// Downloads a binary to the device: file record writes, then the commit register
        /// </summary>
        /// <param name="master">The Modbus master</param>
        /// <param name="node">The Modbus node of the device</param>
        /// <param name="binary">Kind of the binary, as a <see cref="ObvaVex.Targeting.SmartPacketBinary"/> value</param>
        /// <param name="data">The binary, starting with its packed version</param>
        /// <param name="progress">Receives the count of bytes written by each request</param>
        public static void Download(ModbusMaster master, byte node, int binary, byte[] data, Action<int> progress)
        {
            ushort fileNumber = (ushort)(DOWNLOAD_FILE_BASE + binary);
            for (int offset = 0; offset < data.Length; offset += FILE_CHUNK_BYTES)
            {
                byte[] chunk = data[offset..Math.Min(offset + FILE_CHUNK_BYTES, data.Length)];
                master.WriteFileRecord(node, fileNumber, (ushort)(offset / 2), chunk);
                progress(chunk.Length);
            }
            master.WriteMultipleRegisters(node, RT_COMMIT_REGISTER, [(ushort)binary]);
        }

        /// <summary>
        /// Closes the channel
        /// </summary>
        public void Close()
        {
            Channel.Disconnect();
            OnConnectionClose?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
