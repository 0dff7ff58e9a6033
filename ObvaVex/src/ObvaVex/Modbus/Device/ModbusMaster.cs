using System;
using System.Threading;
using ObvaVex.Modbus.IO;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Modbus.Device
{
    /// <summary>
    /// Modbus master: builds the requests and decodes the responses
    /// </summary>
    public class ModbusMaster : ModbusDevice
    {
        /// <summary>
        /// Reference type of the file record sub requests
        /// </summary>
        private const byte FILE_REFERENCE_TYPE = 6;

        /// <summary>
        /// Registers read by each file record request
        /// </summary>
        public const int FILE_CHUNK_REGISTERS = 100;

        /// <summary>
        /// Initializes the master
        /// </summary>
        public ModbusMaster(ModbusTransport transport) : base(transport)
        {
        }

        /// <summary>
        /// Sends a request and returns the response
        /// </summary>
        public ModbusMessage Execute(byte slaveAddress, byte functionCode, byte[] data)
        {
            return Transport.UnicastMessage(new ModbusMessage(slaveAddress, functionCode, data));
        }

        /// <summary>
        /// Reads consecutive registers
        /// </summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort count, byte functionCode = ModbusMessage.ReadHoldingRegisters)
        {
            ModbusMessage response = Execute(slaveAddress, functionCode, [.. ToBytes(startAddress), .. ToBytes(count)]);
            var values = new ushort[response.ByteCount / 2];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = (ushort)(response.Data[1 + 2 * i] << 8 | response.Data[2 + 2 * i]);
            }
            return values;
        }

        /// <summary>
        /// Writes consecutive registers
        /// </summary>
        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] values, byte functionCode = ModbusMessage.WriteMultipleRegisters)
        {
            byte[] data = [.. ToBytes(startAddress), .. ToBytes((ushort)values.Length), (byte)(values.Length * 2)];
            foreach (ushort value in values)
            {
                data = [.. data, .. ToBytes(value)];
            }
            Execute(slaveAddress, functionCode, data);
        }

        /// <summary>
        /// Reads registers of a file record
        /// </summary>
        /// <returns>The response, whose first sub response holds the record bytes</returns>
        public ModbusReadFileResponse ReadFileRecord(byte slaveAddress, ushort fileNumber, ushort recordNumber, ushort count)
        {
            byte[] data = [7, FILE_REFERENCE_TYPE, .. ToBytes(fileNumber), .. ToBytes(recordNumber), .. ToBytes(count)];
            return new ModbusReadFileResponse(Execute(slaveAddress, ModbusMessage.ReadFileRecord, data));
        }

        /// <summary>
        /// Writes bytes (padded to whole registers) to a file record
        /// </summary>
        public void WriteFileRecord(byte slaveAddress, ushort fileNumber, ushort recordNumber, byte[] record)
        {
            if (record.Length % 2 != 0)
            {
                Array.Resize(ref record, record.Length + 1);
            }
            byte[] data = [(byte)(7 + record.Length), FILE_REFERENCE_TYPE, .. ToBytes(fileNumber), .. ToBytes(recordNumber), .. ToBytes((ushort)(record.Length / 2)), .. record];
            Execute(slaveAddress, ModbusMessage.WriteFileRecord, data);
        }

        /// <summary>
        /// Reads bytes of a file through consecutive file record requests
        /// </summary>
        /// <param name="slaveAddress">The slave address</param>
        /// <param name="fileNumber">The file number</param>
        /// <param name="offset">Offset of the first byte in the file</param>
        /// <param name="size">Count of bytes to read</param>
        /// <param name="progress">Receives the count of bytes read and the total</param>
        /// <param name="token">Stops the read between two requests</param>
        public byte[] ReadFile(byte slaveAddress, ushort fileNumber, int offset, int size, Action<long, long> progress, CancellationToken token)
        {
            var result = new byte[size];
            int first = offset / 2;
            int last = (offset + size + 1) / 2;
            for (int record = first; record < last; record += FILE_CHUNK_REGISTERS)
            {
                token.ThrowIfCancellationRequested();
                byte[] chunk = ReadFileRecord(slaveAddress, fileNumber, (ushort)record, (ushort)Math.Min(FILE_CHUNK_REGISTERS, last - record)).FirstSubResponseData;
                int skip = record == first ? offset % 2 : 0;
                int start = record * 2 + skip - offset;
                int count = Math.Min(chunk.Length - skip, size - start);
                Array.Copy(chunk, skip, result, start, count);
                progress?.Invoke(start + count, size);
            }
            return result;
        }

        private static byte[] ToBytes(ushort value)
        {
            return [(byte)(value >> 8), (byte)value];
        }
    }
}
