using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace JALVIRIO.Utilities.Communications
{
  /// <summary>
  /// Listens on a port, accepts clients in the background and sends each message to every
  /// connected client.
  /// </summary>
  public sealed class TCP_Server : IDisposable
  {
    private readonly TcpListener _listener;
    private readonly List<TcpClient> _clients = new List<TcpClient>();

    /// <summary>Listens at once; a port that cannot be bound throws SocketException.</summary>
    public TCP_Server(int port)
    {
      _listener = new TcpListener(IPAddress.Any, port);
      _listener.Start();
      _listener.BeginAcceptTcpClient(AcceptCallback, null);
    }

    private void AcceptCallback(IAsyncResult ar)
    {
      try
      {
        TcpClient client = _listener.EndAcceptTcpClient(ar);
        lock (_clients) { _clients.Add(client); }
        _listener.BeginAcceptTcpClient(AcceptCallback, null);
      }
      catch (ObjectDisposedException) { }  // stopped listening
      catch (SocketException) { }
      catch (InvalidOperationException) { }
    }

    /// <summary>Writes the text to every connected client; a client that fails is dropped.</summary>
    public void SendMsg(string msg)
    {
      byte[] data = Encoding.ASCII.GetBytes(msg);
      lock (_clients)
      {
        foreach (TcpClient client in _clients.ToArray())
        {
          try
          {
            client.GetStream().Write(data, 0, data.Length);
          }
          catch (Exception)
          {
            client.Close();
            _clients.Remove(client);
          }
        }
      }
    }

    /// <summary>Stops listening and closes the clients.</summary>
    public void Close()
    {
      _listener.Stop();
      lock (_clients)
      {
        foreach (TcpClient client in _clients) client.Close();
        _clients.Clear();
      }
    }

    public void Dispose()
    {
      Close();
    }
  }
}
