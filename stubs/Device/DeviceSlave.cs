// Stands in for a field controller: the Modbus slave behind DeviceServer. Its registers, files
// and identity come from a JSON data file (device.json); writes are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace ObvaVex.DeviceStandIn
{
    public class DeviceSlave
    {
        /// <summary>Holding register with the master flags (non zero: firmware update required).</summary>
        public const int MASTER_REGISTER = 0xF000;
        /// <summary>Holding register written with the kind of a downloaded binary to apply it.</summary>
        public const int COMMIT_REGISTER = 0xF001;
        /// <summary>File with the OEM data: byte length in the first register, then UTF-8 JSON.</summary>
        public const int OEM_FILE = 20;
        /// <summary>First file receiving a download (plus the binary kind: boot 1, firmware 2, application 4).</summary>
        public const int DOWNLOAD_FILE_BASE = 0x100;

        private readonly object sync = new object();
        private readonly JsonNode data;
        private readonly Dictionary<int, ushort> registers = new Dictionary<int, ushort>();
        private readonly Dictionary<int, byte[]> files = new Dictionary<int, byte[]>();

        public DeviceSlave(string dataFile)
        {
            data = JsonNode.Parse(File.ReadAllText(dataFile));
            SlaveAddress = (byte)(int)data["slaveAddress"];
            foreach (var block in data["holdingRegisters"].AsObject())
            {
                int address = int.Parse(block.Key);
                foreach (JsonNode value in block.Value.AsArray())
                {
                    registers[address++] = (ushort)(int)value;
                }
            }
            foreach (var file in data["files"].AsObject())
            {
                files[int.Parse(file.Key)] = Convert.FromBase64String((string)file.Value);
            }
            byte[] oem = Encoding.UTF8.GetBytes(data["oem"].ToJsonString());
            files[OEM_FILE] = [(byte)(oem.Length >> 8), (byte)oem.Length, .. oem];
        }

        public byte SlaveAddress { get; }

        /// <summary>Name set by the app over the BLE link.</summary>
        public string Name { get; private set; }

        public ushort GetRegister(int address)
        {
            lock (sync)
            {
                return registers[address];
            }
        }

        /// <summary>Answers a request (slave address and PDU); null when another slave is addressed.</summary>
        public byte[] Handle(byte[] request)
        {
            if (request.Length < 2 || request[0] != SlaveAddress)
            {
                return null;
            }
            byte function = request[1];
            byte[] pdu = request[2..];
            try
            {
                lock (sync)
                {
                    return [SlaveAddress, function, .. Answer(function, pdu)];
                }
            }
            catch (ModbusError error)
            {
                return [SlaveAddress, (byte)(function | 0x80), error.Code];
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentException)
            {
                return [SlaveAddress, (byte)(function | 0x80), 3];
            }
        }

        /// <summary>Answers a BLE link request: command and payload.</summary>
        public byte[] HandleLink(byte command, byte[] payload)
        {
            switch ((char)command)
            {
                case 'A':
                    string password = Encoding.UTF8.GetString(payload).Split('\0').Last();
                    return [password == (string)data["blePassword"] ? (byte)1 : (byte)0];
                case 'N':
                    Name = Encoding.UTF8.GetString(payload);
                    return [1];
                case 'P':
                    data["blePassword"] = Encoding.UTF8.GetString(payload).Split('\0').Last();
                    return [1];
                default:
                    return Encoding.UTF8.GetBytes((string)data["information"]);
            }
        }

        private byte[] Answer(byte function, byte[] pdu)
        {
            switch (function)
            {
                case 0x03:
                    int start = Word(pdu, 0), count = Word(pdu, 2);
                    // Modbus allows a read of 1 to 125 registers and answers exception 3 outside
                    // that range, but this stub checks no count, so a count above 127 wraps the
                    // byte count (128 * 2 = 256 becomes 0) while every requested register is still
                    // sent.
                    return [(byte)(count * 2), .. Enumerable.Range(start, count).SelectMany(address => Bytes(Read(address)))];
                case 0x06:
                    Write(Word(pdu, 0), Word(pdu, 2));
                    return pdu;
                case 0x10:
                    for (int i = 0; i < Word(pdu, 2); i++)
                    {
                        Write(Word(pdu, 0) + i, Word(pdu, 5 + 2 * i));
                    }
                    return pdu[..4];
                case 0x11:
                    byte[] report = ReportSlaveId();
                    return [(byte)report.Length, .. report];
                case 0x14:
                    // Modbus lets one 0x14 request carry several sub-requests, but this stub
                    // serves only the first one and ignores the rest.
                    byte[] record = ReadFile(Word(pdu, 2), Word(pdu, 4), Word(pdu, 6));
                    return [(byte)(record.Length + 2), (byte)(record.Length + 1), 6, .. record];
                case 0x15:
                    // As with 0x14, only the first sub-request is written, yet the whole PDU is
                    // echoed. The reference type byte is not checked either, although Modbus
                    // requires it to be 6.
                    WriteFile(Word(pdu, 2), Word(pdu, 4), pdu[8..(8 + 2 * Word(pdu, 6))]);
                    return pdu;
                case 0x41:
                    byte[] text = Encoding.ASCII.GetBytes(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                    return [(byte)text.Length, .. text];
                default:
                    throw new ModbusError(1);
            }
        }

        private ushort Read(int address)
        {
            return registers.TryGetValue(address, out ushort value) ? value : throw new ModbusError(2);
        }

        private void Write(int address, int value)
        {
            if (!registers.ContainsKey(address))
            {
                throw new ModbusError(2);
            }
            registers[address] = (ushort)value;
            if (address == COMMIT_REGISTER)
            {
                Commit(value);
            }
        }

        private byte[] ReadFile(int file, int record, int count)
        {
            byte[] contents = files.TryGetValue(file, out byte[] bytes) ? bytes : throw new ModbusError(2);
            var result = new byte[count * 2];
            int available = Math.Clamp(contents.Length - record * 2, 0, result.Length);
            Array.Copy(contents, record * 2, result, 0, available);
            return result;
        }

        private void WriteFile(int file, int record, byte[] values)
        {
            byte[] contents = files.GetValueOrDefault(file, []);
            if (contents.Length < record * 2 + values.Length)
            {
                Array.Resize(ref contents, record * 2 + values.Length);
            }
            values.CopyTo(contents, record * 2);
            files[file] = contents;
        }

        /// <summary>Applies a downloaded binary: its first four bytes are its packed version.</summary>
        private void Commit(int kind)
        {
            byte[] binary = files.TryGetValue(DOWNLOAD_FILE_BASE + kind, out byte[] bytes) && bytes.Length > 4 ? bytes : throw new ModbusError(4);
            uint version = (uint)(binary[0] << 24 | binary[1] << 16 | binary[2] << 8 | binary[3]);
            if (kind == 1)
            {
                data["identity"]["bootVersion"] = version;
            }
            else if (kind == 2)
            {
                data["identity"]["firmwareVersion"] = version;
                registers[MASTER_REGISTER] = 0;
            }
            files.Remove(DOWNLOAD_FILE_BASE + kind);
        }

        /// <summary>Report slave ID data: the 21 mandatory bytes, the standard section and the identity section.</summary>
        private byte[] ReportSlaveId()
        {
            JsonNode r = data["reportSlaveId"], id = data["identity"];
            byte[] texts = id["texts"].AsArray().SelectMany(text => Encoding.ASCII.GetBytes(((string)text).PadRight(16, '\0'))).ToArray();
            // the identity section, or the optional sections of the data file as they are sent (base64): the report holds 255 bytes at most
            byte[] sections = r["sections"] is JsonArray given ? given.SelectMany(section => Convert.FromBase64String((string)section)).ToArray() :
            [
                199, 0x10, 1, .. Big((uint)id["firmwareVersion"], 4), .. Big((uint)id["bootVersion"], 4), .. Big((ulong)id["serialNumber"], 8),
                .. Guid.Parse((string)id["oemId"]).ToByteArray(), .. Guid.Parse((string)id["ovOemId"]).ToByteArray(),
                .. Guid.Parse((string)id["systemCode"]).ToByteArray(), .. Big((uint)id["oemDate"], 4), .. texts
            ];
            return
            [
                SlaveAddress, (byte)(int)r["runIndicator"], .. Bytes(r["machineType"]), .. Bytes(r["fwRelease"]), .. Bytes(r["hwCode"]),
                .. Bytes(r["protocolCap"]), (byte)(int)r["regMaxRead"], .. Bytes(r["coilMaxRead"]), .. Bytes(r["optionCode"]),
                (byte)(int)r["exportCode"], (byte)(int)r["applicationRelease"], .. Bytes(r["applicationCode"]), .. Bytes(r["customerCode"]),
                // standard section: back compatibility, protocol revision, UUID
                1, 0, 3, .. Big((ulong)r["uuid"], 8),
                .. sections
            ];
        }

        private static int Word(byte[] bytes, int index) => bytes[index] << 8 | bytes[index + 1];

        private static byte[] Bytes(ushort value) => [(byte)(value >> 8), (byte)value];

        private static byte[] Bytes(JsonNode value) => Bytes((ushort)(int)value);

        private static byte[] Big(ulong value, int count) => Enumerable.Range(0, count).Select(i => (byte)(value >> (8 * (count - 1 - i)))).ToArray();

        private class ModbusError : Exception
        {
            public ModbusError(byte code) => Code = code;

            public byte Code { get; }
        }
    }
}
