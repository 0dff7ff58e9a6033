using System;
using IxriLor.Tupi;
using ObvaVex;
using System.IO;
using System.Threading;
using System.Linq;
using ObvaVex.Communication;
using ObvaVex.Targeting;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using ObvaVex.Modbus.Device;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Modbus.Message;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.DataModels;
using File = System.IO.File;
using ObvaVex.Targeting.DataLogs;

namespace ObvaVex.Commissioning.Mobile.Legacy
{
    /// <summary>
    /// Provides functionality for legacy targets commissioning environment
    /// </summary>
    public class LegacyManager
    {
        #region constants

        /// <summary>
        /// Represents the default Slave Address for modbus communication
        /// </summary>
        public const int DEFAULT_MODBUS_SLAVE_ADDRESS = 1;

        /// <summary>
        /// Represents the FileNumber in which is stored the STC file
        /// </summary>
        public const int STC_FILE_NUMBER = 11;

        /// <summary>
        /// Represents the FileNumber in which is stored the Logs file
        /// </summary>
        public const int LOGS_FILE_NUBER = 1000;

        /// <summary>
        /// Represents the FileNumber in which is stored the Alarms history file
        /// </summary>
        public const int ALARMS_HISTORY_FILE_NUBER = 3000;

        #endregion
        #region private fields
        private IDialogService dialogService;
        private IPlatformService platformService;
        #endregion
        private bool[] deviceAlarms;

        #region public properties
        /// <summary>
        /// The dialog service to use in case of error / exceptions
        /// </summary>
        public IDialogService DialogService
        {
            get { return dialogService ?? (dialogService = IoC.Instance.Resolve<IDialogService>()); }
        }

        /// <summary>
        /// The platform service to use
        /// </summary>
        protected IPlatformService PlatformService
        {
            get { return platformService ?? (platformService = IoC.Instance.Resolve<IPlatformService>()); }
        }

        /// <summary>
        /// The communication channel to use to connect to the device
        /// </summary>
        public ICommChannel Channel
        {
            get;
            set;
        }

        /// <summary>
        /// The modbus manager
        /// </summary>
        public ModbusManager ModbusManager
        {
            get;
            private set;
        }

        /// <summary>
        /// The modbus master driver
        /// </summary>
        public ModbusMaster ModbusMaster
        {
            get;
            set;
        }

        /// <summary>
        /// The Slave ID response. Contains information about the device
        /// </summary>
        public ModbusReportSlaveResponse SlaveIDResponse
        {
            get;
            private set;
        }

        /// <summary>
        /// Indicates if the device is in Boot Mode
        /// </summary>
        public bool IsInBootMode
        {
            get;
            private set;
        }

        /// <summary>
        /// Indicates if the device is connected
        /// </summary>
        public bool Connected
        {
            get { return Channel?.Connected ?? false; }
        }
        #endregion
        #region events

        /// <summary>
        /// This event is raised when the legacy manager is disconnected from the device
        /// </summary>
        public event EventHandler<IModbusMessage> Disconnected;

        /// <summary>
        /// This event is raised when the connection status of the communication channel changes
        /// </summary>
        public event EventHandler<ConnectionStatus> ConnectionStatusChanged;
        #endregion
        #region public methods

        /// <summary>
        /// Disconnects from the communication channel
        /// </summary>
        /// <param name="e">The event args</param>
        /// <returns>Err</returns>
        public Err Disconnect(IModbusMessage e = null)
        {
            //stop monitoring
            ModbusManager?.StopMonitoring();
            //Sinaliza o evento de desconexão
            if (e != null)
            {
                Disconnected?.Invoke(this, e);
            }
            //Aguarda algum tempo até entrar no método de disconexão do canal
            TaskUtils.Delay(200);
            return Channel?.Disconnect() ?? Err.ErrOk;
        }

        /// <summary>
        /// The channel used to connect to the device
        /// </summary>
        /// <param name="channel">The communication channel</param>
        /// <returns>Indicates the result of the operation.</returns>
        public Err Connect(ICommChannel channel)
        {
            Channel = channel;
            Channel.ConnectionStatusChanged += (sender, status) => ConnectionStatusChanged?.Invoke(this, status);
            Err error = Channel.Connect();
            if (error != Err.ErrOk)
            {
                return error;
            }
            if (Channel is CommChannelTcp)
            {
                //configura timeout
                Channel.SetReceiveTimeout(5000);
                ModbusMaster = ModbusIpMaster.CreateIp(new ModbusChannelAdapter(Channel));
            }
            else
            {
                ModbusMaster = ModbusSerialMaster.CreateRtu(new ModbusChannelAdapter(Channel));
            }

            return Err.ErrOk;
        }

        /// <summary>
        /// Gets the date and time of the device
        /// </summary>
        /// <param name="slaveAddress">The slave address of the device in the communication bus</param>
        /// <returns>The date and time response of the device</returns>
        public ModbusDateTimeResponse GetDeviceDateTime(byte slaveAddress)
        {
            return ModbusManager.DeviceDateTime(ModbusMaster, slaveAddress);
        }

        /// <summary>
        /// Gets the SlaveID report for the specified slave address
        /// </summary>
        /// <param name="slaveAddress">The slave address of the device in the communication bus</param>
        /// <returns>Gets the instance of the ModbusReportSlaveResponse</returns>
        public ModbusReportSlaveResponse GetReportSlaveID(byte slaveAddress)
        {
            ModbusReportSlaveResponse response = ModbusManager.ReportSlaveID(ModbusMaster, slaveAddress);
            if (response == null)
            {
                return null;
            }
            if (response.ByteCount < 21)
            {
                return null;
            }
            IsInBootMode = response.Data.HWCode == 489;
            return response;
        }

        /// <summary>
        /// Loads the specified commands info
        /// </summary>
        /// <param name="info">The modbus commands info</param>
        /// <param name="slaveAddress">The slave address</param>
        /// <param name="useWriteDelay">Indicates that write delays should be used</param>
        public void Load(ModbusCommandsInfo info, byte slaveAddress, bool useWriteDelay)
        {
            ushort maxMessageSize;

            if (Channel is CommChannelBluetoothLE bleChannel)
            {
                maxMessageSize = (ushort)(bleChannel.BLEConfig.Mtu);
            }
            else
            {
                maxMessageSize = (ushort)Channel.Config.TargetMaxReceiveMessageSize;
            }

            ModbusManager = new ModbusManager(ModbusMaster,
                               slaveAddress,
                               info.ReadCoils,
                               info.ReadHoldingRegisters,
                               info.WriteSingleCoil,
                               info.WriteSingleRegister,
                               info.WriteMultipleCoils,
                               info.WriteMultipleRegisters,
                               maxMessageSize,
                               useWriteDelay);
            ModbusManager.ConnectionLost += ModbusManagerLegacy_ConnectionLost;
        }

        /// <summary>
        /// Gets the active state of the alarms by identifier, as the last alarm history read from the device left them
        /// </summary>
        public bool[] GetDeviceAlarms()
        {
            return deviceAlarms;
        }

        /// <summary>
        /// Takes the alarm history read from the device: an alarm is active when its last event is an activation
        /// </summary>
        public void SetAlarmsHistory(AlarmDataLog alarmsHistory)
        {
            var lastEvents = alarmsHistory?.Datas.GroupBy(a => a.ID).Select(g => g.Last()).ToList();
            deviceAlarms = lastEvents == null ? null : new bool[lastEvents.Max(a => a.ID + 1)];
            lastEvents?.ForEach(a => deviceAlarms[a.ID] = a.Activated);
        }

        #region Log files

        /// <summary>
        /// Reads the specified log record from the queue of logs
        /// </summary>
        /// <param name="size">The count of entries to retrieve in each iteration (cycle)</param>
        /// <param name="offset">The offset of the entry to start retrieving from the queue</param>
        /// <param name="slaveAddress">The slave address on the communications bus</param>
        /// <param name="fileNumber">The log file number</param>
        /// <param name="operation">The loading operation in which the read is being made</param>
        /// <param name="operationOffset">The offset on the loaded data</param>
        /// <param name="operationTot">The total progress of the loading operation</param>
        /// <param name="token">The cancellation token</param>
        /// <returns>The log entry</returns>
        public byte[] ReadLog(int size, int offset, byte slaveAddress, int fileNumber, LoadingOperation operation, long operationOffset, long operationTot, CancellationToken token)
        {
            return ModbusManager.ReadFile(ModbusMaster, slaveAddress, fileNumber, offset, size, (o, t) =>
             {
                 operation?.UpdateProgress(o + operationOffset, operationTot);
             }, token);
        }
        #endregion

        #region Commissioning Info
        /// <summary>
        /// Gets the commissioning info of the device
        /// </summary>
        /// <param name="commissioningInfo">The commissioning info</param>
        /// <param name="slaveAddress">The slave address of the target</param>
        /// <param name="operation">An instance of loading operation to use or null to not report progress</param>
        public string GetCommissioningInfo(out CommissioningInfo commissioningInfo, byte slaveAddress, LoadingOperation operation = null)
        {
            commissioningInfo = null;

            byte[] buffer = null;
            string error = ReadDataBlocks(STC_FILE_NUMBER, out buffer, operation, 0, slaveAddress);
            if (!string.IsNullOrWhiteSpace(error))
            {
                return error;
            }
            else if (buffer != null)
            {
                //descomprime
                byte[] decompressed = CompressionHeader.Decompress(buffer);

                if (decompressed != null)
                {
                    commissioningInfo = CommissioningInfo.Load(decompressed);
                }
            }
            else
            {
                return ApplicaStrings.UnableToRetrieveFileFromDevice;
            }

            return null;
        }
        #endregion

        #region Language Data

        /// <summary>
        /// Gets a list with information about all languages available in the device
        /// </summary>
        /// <param name="languageData">The list with information about all languages available in the device</param>
        /// <param name="slaveAddress">The slave address of the target</param>
        /// <param name="operation">An instance of loading operation to use or null to not report progress</param>
        public string GetLanguageData(out LanguageData[] languageData, byte slaveAddress, LoadingOperation operation = null)
        {
            languageData = null;

            byte[] buffer = null;
            string error = ReadDataBlocks(STC_FILE_NUMBER, out buffer, operation, 1, slaveAddress);
            if (!string.IsNullOrWhiteSpace(error))
            {
                return error;
            }
            else if (buffer != null)
            {
                //descomprime
                byte[] decompressed = CompressionHeader.Decompress(buffer);

                if (decompressed != null)
                {
                    TarFile languageFile = new TarArchive(decompressed).Files.FirstOrDefault();
                    if (languageFile != null)
                    {
                        LanguageData languageFileData = LanguageData.Load(languageFile.Content);

                        if (languageFileData != null)
                        {
                            languageFileData.Name = languageFile.Name;

                            languageData = new LanguageData[] { languageFileData };
                        }
                    }
                }
            }
            else
            {
                return ApplicaStrings.UnableToRetrieveFileFromDevice;
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Reads the file data blocks in order to determine a file at the specified index
        /// </summary>
        /// <param name="fileID">The ID of the file to read</param>
        /// <param name="result">The buffer to store the result of the read operation</param>
        /// <param name="operation">An instance of loading operation to use or null to not report progress</param>
        /// <param name="index">The index of the data block to retrieve (for multiple data blocks)</param>
        /// <param name="slaveAddress">The slave address of the target</param>
        /// <returns>An error message or null if the operation was carried out sucessfully</returns>
        private string ReadDataBlocks(byte fileID, out byte[] result, LoadingOperation operation, int index, byte slaveAddress)
        {
            result = null;

            FileCacheManager cacheManager = new FileCacheManager(PathUtils.Combine(PlatformService.ApplicationDataDirectory, "FileCache"), 30);
            //command code: first registry - default is 0
            ushort commandCode = 0;
            for (int i = 0; i <= index; i++)
            {
                //read the 20 bytes of each data block
                ModbusReadFileResponse blockDataResponse = ModbusManager.ReadFileRecord(ModbusMaster, slaveAddress, fileID, commandCode, (ushort)ModbusManager.CALIBRATION_BLOCK_HEADER_SIZE);
                if (blockDataResponse == null)
                {
                    return ApplicaStrings.UnableToRetrieveFileFromDevice;
                }
                //get the data block class
                CompressionHeader dataBlock = CompressionHeader.Parse(blockDataResponse.FirstSubResponseData);

                if (dataBlock == null)
                {
                    return ApplicaStrings.UnableToRetrieveFileFromDevice;
                }
                //Check if the next data block has the pretended index
                if (i < index)
                {
                    //increment the dataBlock size
                    commandCode += (ushort)((dataBlock.CompressedSize + ModbusManager.CALIBRATION_BLOCK_HEADER_SIZE * 2 +
                        dataBlock.CompressedSize % 2) / 2);
                    continue;
                }
                CompressionHeader.FileTypes fileType = (CompressionHeader.FileTypes)dataBlock.FileType;
                string fileExt = string.Empty;
                switch (fileType)
                {
                    case CompressionHeader.FileTypes.STC: fileExt = ".stc"; break;
                    case CompressionHeader.FileTypes.BIN: fileExt = ".tar"; break;
                }
                //try to find the cached file
                string file = cacheManager.Retrieve($"{dataBlock.Guid.ToString()}#{BitConverter.ToString(BitConverter.GetBytes(dataBlock.CompressedSize)).Replace("-", "")}#{BitConverter.ToString(BitConverter.GetBytes(dataBlock.Crc)).Replace("-", "")}{fileExt}");
                if (string.IsNullOrWhiteSpace(file))
                {
                    operation?.PushState();
                    try
                    {
                        //read the file
                        result = ModbusManager.ReadFile(ModbusMaster, slaveAddress, fileID, 2 * commandCode, (int)(dataBlock.CompressedSize + ModbusManager.CALIBRATION_BLOCK_HEADER_SIZE * 2),
                        (progress, total) =>
                        {
                            operation?.UpdateProgress(progress, total);
                        }).Take((int)dataBlock.CompressedSize + ModbusManager.CALIBRATION_BLOCK_HEADER_SIZE*2).ToArray();
                    }
                    catch
                    {
                        result = null;
                    }
                    operation?.PopState();
                    if (result != null)
                    {
                        cacheManager.Store($"{dataBlock.Guid.ToString()}#{BitConverter.ToString(BitConverter.GetBytes(dataBlock.CompressedSize)).Replace("-", "")}#{BitConverter.ToString(BitConverter.GetBytes(dataBlock.Crc)).Replace("-", "")}{fileExt}", result);
                    }
                }
                else
                {
                    result = File.ReadAllBytes(file);
                }
                break;
            }
            return result == null ? ApplicaStrings.UnableToRetrieveFileFromDevice : null;
        }
        #endregion
        #region events handers
        private void ModbusManagerLegacy_ConnectionLost(object sender, IModbusMessage e)
        {
            Disconnect(e);
        }
        #endregion
    }
}
