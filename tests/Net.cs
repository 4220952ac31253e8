using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    internal static class Net
    {
        /// <summary>A loopback port that nothing listens on at the moment.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Waits up to 30 s until a server accepts connections on the loopback port.</summary>
        public static void WaitForListener(int port)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    if (i == 300) throw;
                    Thread.Sleep(100);
                }
            }
        }
    }
}
