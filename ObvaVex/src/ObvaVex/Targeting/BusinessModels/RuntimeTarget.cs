using System;
using System.IO;
using System.Linq;
using System.Text;
using Plugin.BluetoothLE;
using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Modbus.Message;
using ObvaVex.Targeting.DataLogs;
using static ObvaVex.Communication.CommMasterTypes;

namespace ObvaVex.Targeting.BusinessModels
{
    /// <summary>
    /// A device reached at runtime through a <see cref="CommMaster"/>
    /// </summary>
    public class RuntimeTarget
    {
        /// <summary>
        /// Initializes the target
        /// </summary>
        /// <param name="name">Name identifying the target</param>
        public RuntimeTarget(string name)
        {
            Name = name;
        }

        #region public properties
        /// <summary>
        /// Name identifying the target
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Kind of link towards the target
        /// </summary>
        public CommTypes CommunicationType { get; set; }

        public Guid BluetoothDeviceGuid { get; set; }

        public IDevice BluetoothDevice { get; set; }

        public string HostIP { get; set; }

        public int HostPort { get; set; }

        /// <summary>
        /// Modbus node of the target
        /// </summary>
        public byte SerialModbusNode { get; set; } = 1;

        /// <summary>
        /// The protocol master, set while connected
        /// </summary>
        public CommMaster Master { get; private set; }

        /// <summary>
        /// Memory image of the target
        /// </summary>
        public CommMemory Memory { get; } = new CommMemory();
        #endregion

        #region events
        /// <summary>
        /// Raised once the target is connected and identified
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// Raised once the target is disconnected
        /// </summary>
        public event EventHandler Disconnected;
        #endregion

        #region public methods
        /// <summary>
        /// Connects to the target through the channel and identifies it
        /// </summary>
        /// <param name="channel">The channel towards the target</param>
        /// <param name="password">Password of the target (none required by Modbus targets)</param>
        /// <returns>True if the target answered</returns>
        public bool Connect(ICommChannel channel, string password)
        {
            if (!channel.Connected && channel.Connect() != Err.OK)
            {
                return false;
            }
            try
            {
                Master = new CommMaster(channel, SerialModbusNode);
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is SlaveException)
            {
                unansweredChannel = channel;
                return false;
            }
            Connected?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Disconnects from the target
        /// </summary>
        public void Disconnect()
        {
            lock (this)
            {
                if (Master == null || disconnecting)
                {
                    unansweredChannel?.Disconnect();
                    unansweredChannel = null;
                    return;
                }
                disconnecting = true;
            }
            try
            {
                Master.Close();
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                Master = null;
                disconnecting = false;
            }
        }

        private bool disconnecting;

        // The channel Connect opened for a device that did not answer, closed by Disconnect
        private ICommChannel unansweredChannel;

        /// <summary>
        /// Reads the logs of the target
        /// </summary>
        /// <param name="commissioningInfo">Commissioning info of the target application</param>
        /// <param name="retrieveBootLogs">Indicates that the time stamps of the logs are cached</param>
        /// <param name="lastManagedLogDate">Time stamp of the last log already retrieved</param>
        /// <param name="operation">Reports the progress</param>
        /// <param name="deviceLogs">The logs read</param>
        /// <returns>An error message or null</returns>
        public string RetrieveLogs(CommissioningInfo commissioningInfo, bool retrieveBootLogs, uint lastManagedLogDate, LoadingOperation operation, out DeviceLogs deviceLogs)
        {
            deviceLogs = null;
            try
            {
                ModbusMessage time = Master.Transact(master => master.Execute(Master.Node, ModbusMessage.ReadDateTime, []));
                deviceLogs = new DeviceLogs(commissioningInfo, DateTime.Parse(Encoding.ASCII.GetString(time.Data, 1, time.ByteCount)).ToUniversalTime());
                return deviceLogs.RetrieveLogs(ReadLogData, 0, retrieveBootLogs, lastManagedLogDate, operation);
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is SlaveException || e is FormatException)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Indicates if the target holds logs not retrieved yet
        /// </summary>
        public bool CheckForLogUpdates(CommissioningInfo commissioningInfo)
        {
            return new DeviceLogs(commissioningInfo, DateTime.UtcNow).CheckForNewLogs(ReadLogData, 0, out _);
        }

        /// <summary>
        /// Downloads the binaries of a smart packet to the target
        /// </summary>
        /// <param name="file">Contents of the smart packet</param>
        /// <param name="operation">Reports the progress</param>
        /// <returns>An error message or null</returns>
        public string FullDownloadSmart(byte[] file, LoadingOperation operation)
        {
            try
            {
                var packet = new SmartPacket(file);
                if (!packet.IsOk)
                {
                    return "The package holds no binary";
                }
                long total = packet.Binaries.Sum(binary => binary.Value.Data.Length);
                long sent = 0;
                foreach (var binary in packet.Binaries)
                {
                    Master.Transact(master =>
                    {
                        CommMaster.Download(master, Master.Node, (int)binary.Key, binary.Value.Data, count => operation?.UpdateProgress(sent += count, total));
                        return binary;
                    });
                }
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is SlaveException || e is InvalidDataException)
            {
                return e.Message;
            }
            return null;
        }
        #endregion

        #region private methods
        private (string, byte[]) ReadLogData(uint offset, uint size, LoadingOperation operation, long operationOffset, long operationTot, System.Threading.CancellationToken token)
        {
            try
            {
                return (null, Master.Transact(master => master.ReadFile(Master.Node, CommMaster.LOGS_FILE, (int)offset, (int)size, (o, t) => operation?.UpdateProgress(o + operationOffset, operationTot), token)));
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is SlaveException)
            {
                return (e.Message, null);
            }
        }
        #endregion
    }
}
