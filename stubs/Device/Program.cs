// Stands in for a field controller: starts DeviceServer with the settings below and announces
// it over mDNS as "_workstation._tcp" (Vendor=000A5C, InterfaceType=12) for the app's Wi-Fi list.
//   --port N / OBVAVEX_DEVICE_PORT       Modbus TCP port (default 5020; the RTU port is the next one)
//   --data FILE / OBVAVEX_DEVICE_DATA    data file (default device.json beside the program)
//   --no-mdns / OBVAVEX_DEVICE_MDNS=0    no announcement
// The device listens on 127.0.0.1 only and runs until stopped (Ctrl+C).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Makaretu.Dns;

namespace ObvaVex.DeviceStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(Option(args, "--port", "OBVAVEX_DEVICE_PORT") ?? "5020");
            string dataFile = Option(args, "--data", "OBVAVEX_DEVICE_DATA") ?? Path.Combine(AppContext.BaseDirectory, "device.json");
            bool announce = !args.Contains("--no-mdns") && Environment.GetEnvironmentVariable("OBVAVEX_DEVICE_MDNS") != "0";

            using var server = new DeviceServer(new DeviceSlave(dataFile));
            server.Start(port, port + 1);
            Console.WriteLine($"Device stand-in: Modbus TCP on 127.0.0.1:{server.TcpPort}, RTU (BLE stand-in) on 127.0.0.1:{server.RtuPort}");

            using var discovery = announce ? new ServiceDiscovery() : null;
            if (discovery != null)
            {
                var profile = new ServiceProfile("device-standin", "_workstation._tcp", (ushort)server.TcpPort, [IPAddress.Loopback]);
                profile.AddProperty("Vendor", "000A5C");
                profile.AddProperty("InterfaceType", "12");
                profile.AddProperty("Uuid", "device-standin");
                discovery.Advertise(profile);
            }
            Thread.Sleep(Timeout.Infinite);
        }

        private static string Option(string[] args, string name, string variable)
        {
            int index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : Environment.GetEnvironmentVariable(variable);
        }
    }
}
