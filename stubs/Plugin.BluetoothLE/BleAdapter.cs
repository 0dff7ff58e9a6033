// Stands in for the Plugin.BluetoothLE package (not served). The "radio" is the loopback
// network: the devices in range are the device stand-ins listed in the setting
// OBVAVEX_BLE_DEVICES ("name=host:port[:type];..." where port is the stand-in's RTU port and
// type the advertised device type, default name "Device stand-in" at 127.0.0.1:5021).
// A characteristic write sends the bytes to that port and what comes back is notified.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.BluetoothLE
{
    public static class CrossBleAdapter
    {
        public static IAdapter Current { get; } = new BleAdapter();
    }

    internal class BleAdapter : IAdapter
    {
        /// <summary>Manufacturer key advertised by the devices.</summary>
        private const ushort MANUFACTURER_KEY = 1458;

        private int scanners;

        /// <summary>
        /// This is a fixed value, where Plugin.BluetoothLE reports the actual radio state.
        /// </summary>
        public AdapterStatus Status => AdapterStatus.PoweredOn;

        public bool IsScanning => scanners > 0;

        /// <summary>
        /// Emits the one fixed status and completes, so no later change is ever signalled.
        /// </summary>
        public IObservable<AdapterStatus> WhenStatusChanged() => Observable.Return(Status);

        /// <summary>
        /// The scan config is ignored in this stub.
        /// </summary>
        public IObservable<IScanResult> Scan(ScanConfig config = null)
        {
            return Observable.Create<IScanResult>(observer =>
            {
                Interlocked.Increment(ref scanners);
                var timer = Observable.Interval(TimeSpan.FromSeconds(1)).StartWith(0)
                    .SelectMany(_ => Devices())
                    .Subscribe(observer);
                return () =>
                {
                    timer.Dispose();
                    Interlocked.Decrement(ref scanners);
                };
            });
        }

        /// <summary>
        /// This stub does nothing here. A scan ends only when its Scan subscription is disposed.
        /// </summary>
        public void StopScan()
        {
        }

        public IDevice GetKnownDevice(Guid uuid) => Devices().Select(r => r.Device).FirstOrDefault(d => d.Uuid == uuid);

        private static IEnumerable<IScanResult> Devices()
        {
            string setting = Environment.GetEnvironmentVariable("OBVAVEX_BLE_DEVICES") ?? "Device stand-in=127.0.0.1:5021";
            foreach (string entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nameAndAddress = entry.Split('=');
                string[] address = nameAndAddress[1].Split(':');
                ushort type = address.Length > 2 ? ushort.Parse(address[2]) : (ushort)0;
                byte[] manufacturerData = [.. BitConverter.GetBytes(MANUFACTURER_KEY), .. BitConverter.GetBytes(type)];
                var device = new BleDevice(nameAndAddress[0], address[0], int.Parse(address[1]));
                yield return new ScanResult(device, new AdvertisementData(nameAndAddress[0], manufacturerData));
            }
        }
    }

    internal record ScanResult(IDevice Device, IAdvertisementData AdvertisementData) : IScanResult
    {
        /// <summary>
        /// A fixed signal strength stands in for a measured one.
        /// </summary>
        public int Rssi => -60;
    }

    internal record AdvertisementData(string LocalName, byte[] ManufacturerData) : IAdvertisementData;

    internal class BleDevice : IDevice
    {
        private readonly string host;
        private readonly int port;
        private TcpClient client;

        public BleDevice(string name, string host, int port)
        {
            Name = name;
            this.host = host;
            this.port = port;
            Uuid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name)));
        }

        public Guid Uuid { get; }

        public string Name { get; }

        public bool IsConnected => client?.Connected ?? false;

        public IGattCharacteristic Connect()
        {
            client = new TcpClient(host, port) { NoDelay = true };
            return new SerialCharacteristic(client.GetStream());
        }

        public void CancelConnection()
        {
            client?.Dispose();
            client = null;
        }
    }

    internal class SerialCharacteristic : IGattCharacteristic
    {
        private readonly NetworkStream stream;
        private readonly Subject<byte[]> notifications = new Subject<byte[]>();

        public SerialCharacteristic(NetworkStream stream)
        {
            this.stream = stream;
            Task.Run(Listen);
        }

        public void Write(byte[] value) => stream.Write(value);

        public IObservable<byte[]> WhenNotificationReceived() => notifications;

        private async Task Listen()
        {
            var buffer = new byte[256];
            try
            {
                int count;
                while ((count = await stream.ReadAsync(buffer)) > 0)
                {
                    notifications.OnNext(buffer[..count]);
                }
                notifications.OnCompleted();
            }
            catch (Exception e)
            {
                notifications.OnError(e);
            }
        }
    }
}
