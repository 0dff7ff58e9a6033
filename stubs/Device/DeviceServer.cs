// Stands in for a field controller on the loopback network. Two listeners on 127.0.0.1:
// the Modbus TCP port (MBAP framing, reached by the app's Wi-Fi channel) and the RTU port (RTU
// framing with CRC-16/Modbus, reached through the Plugin.BluetoothLE stand-in, which also sends
// the BLE link requests: frames for address 0). Tests start it in-process on free ports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ObvaVex.DeviceStandIn
{
    public class DeviceServer : IDisposable
    {
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public DeviceServer(DeviceSlave slave)
        {
            Slave = slave;
        }

        public DeviceSlave Slave { get; }

        public int TcpPort { get; private set; }

        public int RtuPort { get; private set; }

        /// <summary>Starts listening; a port of 0 takes a free one.</summary>
        public void Start(int tcpPort = 0, int rtuPort = 0)
        {
            TcpPort = Listen(tcpPort, ServeTcp);
            RtuPort = Listen(rtuPort, ServeRtu);
        }

        /// <summary>Stops listening and drops the connections.</summary>
        public void Dispose()
        {
            lock (clients)
            {
                listeners.ForEach(listener => listener.Stop());
                clients.ForEach(client => client.Dispose());
                clients.Clear();
            }
        }

        private int Listen(int port, Func<Stream, Task> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listeners.Add(listener);
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                    {
                        return;
                    }
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await serve(client.GetStream());
                        }
                        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                        {
                        }
                        client.Dispose();
                    });
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>Modbus TCP: MBAP header (transaction, protocol, length), then unit id and PDU.</summary>
        private async Task ServeTcp(Stream stream)
        {
            while (true)
            {
                byte[] mbap = await Read(stream, 6);
                byte[] request = await Read(stream, mbap[4] << 8 | mbap[5]);
                byte[] response = Slave.Handle(request);
                if (response != null)
                {
                    await stream.WriteAsync((byte[])[mbap[0], mbap[1], 0, 0, (byte)(response.Length >> 8), (byte)response.Length, .. response]);
                }
            }
        }

        /// <summary>RTU: slave address, PDU and CRC; frames for address 0 are BLE link requests.</summary>
        private async Task ServeRtu(Stream stream)
        {
            while (true)
            {
                byte[] header = await Read(stream, 2);
                if (header[0] == 0)
                {
                    byte[] payload = await Read(stream, (await Read(stream, 1))[0]);
                    byte[] answer = Slave.HandleLink(header[1], payload);
                    await stream.WriteAsync((byte[])[0, header[1], (byte)answer.Length, .. answer]);
                    continue;
                }
                byte[] request = [.. header, .. await ReadRequestData(stream, header[1])];
                byte[] crc = await Read(stream, 2);
                byte[] response = Crc(request).SequenceEqual(crc) ? Slave.Handle(request) : null;
                if (response != null)
                {
                    await stream.WriteAsync((byte[])[.. response, .. Crc(response)]);
                }
            }
        }

        /// <summary>Reads the data of an RTU request, whose length depends on the function.</summary>
        private static async Task<byte[]> ReadRequestData(Stream stream, byte function)
        {
            switch (function)
            {
                case 0x11:
                case 0x41:
                    return [];
                case 0x14:
                case 0x15:
                    byte[] count = await Read(stream, 1);
                    return [.. count, .. await Read(stream, count[0])];
                case 0x10:
                    byte[] head = await Read(stream, 5);
                    return [.. head, .. await Read(stream, head[4])];
                default:
                    return await Read(stream, 4);
            }
        }

        private static async Task<byte[]> Read(Stream stream, int count)
        {
            var buffer = new byte[count];
            await stream.ReadExactlyAsync(buffer);
            return buffer;
        }

        /// <summary>CRC-16/Modbus, low byte first.</summary>
        private static byte[] Crc(byte[] frame)
        {
            ushort crc = 0xFFFF;
            foreach (byte value in frame)
            {
                crc ^= value;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return [(byte)crc, (byte)(crc >> 8)];
        }
    }
}
