// Stands in for the internet as the phone reaches it: every HTTP request the app makes to a host
// outside this machine goes through a proxy on 127.0.0.1 (port OBVAVEX_INTERNET_PORT, else a free
// one), which answers "204 No Content" while the phone is online and "502 Bad Gateway" while it is
// offline, so nothing leaves the machine. Requests to loopback addresses (the stand-ins) go direct.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace AndroidHost
{
    /// <summary>The internet proxy.</summary>
    public static class Internet
    {
        private static TcpListener listener;

        /// <summary>Gets the proxy address (the proxy starts on first use and stays for the process).</summary>
        public static Uri Proxy { get; } = Start();

        private static Uri Start()
        {
            int.TryParse(Environment.GetEnvironmentVariable("OBVAVEX_INTERNET_PORT"), out int port);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var proxy = new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
            var webProxy = new WebProxy(proxy, BypassOnLocal: true);
            WebRequest.DefaultWebProxy = webProxy;
            HttpClient.DefaultProxy = webProxy;
            Task.Run(Accept);
            return proxy;
        }

        private static async Task Accept()
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Answer(client));
            }
        }

        private static async Task Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream);
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
                {
                }
                string status = Phone.Online ? "204 No Content" : "502 Bad Gateway";
                byte[] answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(answer, 0, answer.Length);
            }
        }
    }
}
