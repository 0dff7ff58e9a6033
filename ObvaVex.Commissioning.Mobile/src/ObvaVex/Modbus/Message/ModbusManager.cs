using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Modbus.Device;
using ObvaVex.Utils;
using ObvaVex.Targeting;
using static ObvaVex.Communication.CommMasterTypes;

namespace ObvaVex.Modbus.Message
{
    /// <summary>
    /// Reads and writes the registers of a legacy device and polls the monitored ones
    /// </summary>
    public class ModbusManager
    {
        #region constants
        /// <summary>
        /// Size in registers of the header of a calibration data block
        /// </summary>
        public const int CALIBRATION_BLOCK_HEADER_SIZE = 10;

        /// <summary>
        /// Pause between two polling cycles, in milliseconds
        /// </summary>
        private const int POLLING_PERIOD = 500;

        /// <summary>
        /// Pause after a write when write delays are used, in milliseconds
        /// </summary>
        private const int WRITE_DELAY = 100;
        #endregion

        #region private fields
        private readonly ModbusMaster master;
        private readonly byte slaveAddress;
        private readonly byte readHoldingRegisters;
        private readonly byte writeSingleRegister;
        private readonly byte writeMultipleRegisters;
        private readonly ushort maxRegisters;
        private bool useWriteDelay;
        private int dataSize;
        private ApplicationInfo targetApplicationInfo;
        private OemInfo targetOemInfo;
        private ulong serialNumber;
        private readonly List<(ushort Address, ushort Count, Action<ushort[]> Update)> monitored = new List<(ushort, ushort, Action<ushort[]>)>();
        private CancellationTokenSource monitoring;
        private bool firstMonitoringDone;
        #endregion

        /// <summary>
        /// Initializes the manager with the function codes the device answers to
        /// </summary>
        public ModbusManager(ModbusMaster master, byte slaveAddress, byte readCoils, byte readHoldingRegisters, byte writeSingleCoil,
                             byte writeSingleRegister, byte writeMultipleCoils, byte writeMultipleRegisters, ushort maxMessageSize, bool useWriteDelay)
        {
            this.master = master;
            this.slaveAddress = slaveAddress;
            this.readHoldingRegisters = readHoldingRegisters;
            this.writeSingleRegister = writeSingleRegister;
            this.writeMultipleRegisters = writeMultipleRegisters;
            // slave address, function code, byte count and CRC around the values
            maxRegisters = (ushort)((maxMessageSize - 5) / 2);
            this.useWriteDelay = useWriteDelay;
        }

        #region events
        /// <summary>
        /// Raised once all the monitored registers have been read
        /// </summary>
        public event EventHandler FirstMonitoringCompleted;

        /// <summary>
        /// Raised when the device stops answering; carries the failed request or the exception response
        /// </summary>
        public event EventHandler<IModbusMessage> ConnectionLost;
        #endregion

        #region monitoring
        /// <summary>
        /// Adds registers to poll
        /// </summary>
        /// <param name="address">First register</param>
        /// <param name="count">Count of registers</param>
        /// <param name="update">Receives the values read at each cycle</param>
        public void Monitor(ushort address, ushort count, Action<ushort[]> update)
        {
            lock (monitored)
            {
                monitored.Add((address, count, update));
            }
        }

        /// <summary>
        /// Starts polling the monitored registers
        /// </summary>
        public void StartMonitoring()
        {
            StopMonitoring();
            monitoring = new CancellationTokenSource();
            CancellationToken token = monitoring.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    (ushort Address, ushort Count, Action<ushort[]> Update)[] blocks;
                    lock (monitored)
                    {
                        blocks = monitored.ToArray();
                    }
                    foreach (var block in blocks)
                    {
                        ushort[] values = Execute(new ModbusMessage(slaveAddress, readHoldingRegisters, []), () => ReadRegisters(block.Address, block.Count));
                        if (values == null)
                        {
                            return;
                        }
                        block.Update(values);
                    }
                    if (!firstMonitoringDone)
                    {
                        firstMonitoringDone = true;
                        FirstMonitoringCompleted?.Invoke(this, EventArgs.Empty);
                    }
                    await Task.Delay(POLLING_PERIOD, token).ContinueWith(_ => { });
                }
            });
        }

        /// <summary>
        /// Stops polling
        /// </summary>
        public void StopMonitoring()
        {
            monitoring?.Cancel();
            monitoring = null;
        }

        /// <summary>
        /// Writes registers
        /// </summary>
        /// <returns>False if the device did not accept the values</returns>
        public bool Write(ushort address, ushort[] values)
        {
            byte functionCode = values.Length == 1 ? writeSingleRegister : writeMultipleRegisters;
            bool written = Execute(new ModbusMessage(slaveAddress, functionCode, []), () =>
            {
                if (values.Length == 1)
                {
                    master.Execute(slaveAddress, functionCode, [(byte)(address >> 8), (byte)address, (byte)(values[0] >> 8), (byte)values[0]]);
                }
                else
                {
                    master.WriteMultipleRegisters(slaveAddress, address, values, functionCode);
                }
                return true;
            });
            if (useWriteDelay)
            {
                Thread.Sleep(WRITE_DELAY);
            }
            return written;
        }
        #endregion

        #region requests
        /// <summary>
        /// Sets the data model of the device it identified as: the size of its variables area, its application and OEM
        /// info, its serial number, and whether writes wait the write delay
        /// </summary>
        public void SetModbusDataModel(int size, ApplicationInfo targetApplicationInfo, OemInfo? targetOemInfo, ulong serialNumber, bool useDelay)
        {
            if (targetApplicationInfo == null)
            {
                throw new ArgumentNullException(nameof(targetApplicationInfo));
            }
            if (targetOemInfo == null)
            {
                throw new ArgumentNullException(nameof(targetOemInfo));
            }
            this.dataSize = size;
            this.targetApplicationInfo = targetApplicationInfo;
            this.targetOemInfo = (OemInfo)targetOemInfo;
            this.serialNumber = serialNumber;
            this.useWriteDelay = useDelay;
        }

        /// <summary>
        /// Reads the identification of the device
        /// </summary>
        /// <returns>The response, or null if the device did not answer</returns>
        public static ModbusReportSlaveResponse ReportSlaveID(ModbusMaster master, byte slaveAddress)
        {
            return TryExecute(() => new ModbusReportSlaveResponse(master.Execute(slaveAddress, ModbusMessage.ReportSlaveId, [])));
        }

        /// <summary>
        /// Reads the date and time of the device
        /// </summary>
        /// <returns>The response, or null if the device did not answer</returns>
        public static ModbusDateTimeResponse DeviceDateTime(ModbusMaster master, byte slaveAddress)
        {
            return TryExecute(() => new ModbusDateTimeResponse(master.Execute(slaveAddress, ModbusMessage.ReadDateTime, [])));
        }

        /// <summary>
        /// Reads registers of a file record
        /// </summary>
        /// <returns>The response, or null if the device did not answer</returns>
        public static ModbusReadFileResponse ReadFileRecord(ModbusMaster master, byte slaveAddress, byte fileNumber, ushort recordNumber, ushort count)
        {
            return TryExecute(() => master.ReadFileRecord(slaveAddress, fileNumber, recordNumber, count));
        }

        /// <summary>
        /// Reads bytes of a file
        /// </summary>
        /// <param name="master">The master</param>
        /// <param name="slaveAddress">The slave address</param>
        /// <param name="fileNumber">The file number</param>
        /// <param name="offset">Offset of the first byte</param>
        /// <param name="size">Count of bytes</param>
        /// <param name="progress">Receives the count of bytes read and the total</param>
        /// <param name="token">Stops the read</param>
        public static byte[] ReadFile(ModbusMaster master, byte slaveAddress, int fileNumber, int offset, int size, Action<long, long> progress, CancellationToken token = default)
        {
            return master.ReadFile(slaveAddress, (ushort)fileNumber, offset, size, progress, token);
        }
        #endregion

        #region private methods
        private ushort[] ReadRegisters(ushort address, ushort count)
        {
            var values = new List<ushort>();
            for (int start = address; start < address + count; start += maxRegisters)
            {
                values.AddRange(master.ReadHoldingRegisters(slaveAddress, (ushort)start, (ushort)Math.Min(maxRegisters, address + count - start), readHoldingRegisters));
            }
            return values.ToArray();
        }

        /// <summary>
        /// Runs a transaction; a failure stops monitoring and raises <see cref="ConnectionLost"/>
        /// </summary>
        private T Execute<T>(ModbusMessage request, Func<T> transaction)
        {
            try
            {
                return transaction();
            }
            catch (SlaveException e)
            {
                StopMonitoring();
                ConnectionLost?.Invoke(this, e.Response);
            }
            catch (Exception e) when (e is IOException || e is TimeoutException)
            {
                StopMonitoring();
                ConnectionLost?.Invoke(this, request);
            }
            return default;
        }

        private static T TryExecute<T>(Func<T> transaction) where T : class
        {
            try
            {
                return transaction();
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is SlaveException)
            {
                return null;
            }
        }
        #endregion
    }
}
