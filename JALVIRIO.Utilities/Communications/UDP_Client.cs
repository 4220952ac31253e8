using System.Net.Sockets;
using System.Text;

namespace JALVIRIO.Utilities.Communications
{
  /// <summary>
  /// Sends UDP text as one ASCII datagram, the encoding UDP_Server decodes.
  /// </summary>
  public static class UDP_Client
  {
    /// <summary>
    /// Sends message to ipAddress:port. With multicast false the address may be a broadcast
    /// address; with true it is a multicast group.
    /// </summary>
    public static void SendMessage(string ipAddress, int port, string message, bool multicast)
    {
      byte[] data = Encoding.ASCII.GetBytes(message);
      using (var client = new UdpClient())
      {
        client.EnableBroadcast = !multicast;
        client.Send(data, data.Length, ipAddress, port);
      }
    }
  }
}
