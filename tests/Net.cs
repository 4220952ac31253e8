using System.Net;
using System.Net.Sockets;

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
    }
}
