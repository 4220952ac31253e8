using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace JALVIRIO.Utilities.Communications
{
  /// <summary>
  /// Receives UDP text by broadcast, from one remote computer, or from a multicast group, and
  /// raises IncomingUDPMessage for each datagram.
  /// </summary>
  public sealed class UDP_Server : IDisposable
  {
    public UDP_Server()
    {
      IsMulticast = false;
      IsBroadcast = true;
      Port = 12345;  
    }
    
    public UDP_Server(int port) : this()
    {
      Port = port;
    }

    private UdpClient _client = null;
    /// <summary>Event to receive incoming UDP messages </summary>
    public EventHandler<UDPEventArgs> IncomingUDPMessage;
    public class UDPEventArgs:EventArgs
    {
      public readonly IPEndPoint Client;
      public readonly string Message;
      internal UDPEventArgs(string msg, IPEndPoint client) { Message = msg; Client = client; }
    }
    private bool _isBroadcast;
    public bool IsBroadcast { get { return _isBroadcast; } set { _isBroadcast = value; } }
    private bool _isMulticast;
    public bool IsMulticast { get { return _isMulticast; } set { _isMulticast = value; } }
    private IPAddress _mCastGroupAddress = IPAddress.Parse("10.0.0.0");
    public IPAddress MCastGroupAddress
    {
      get { return _mCastGroupAddress; }
      // Setting a group address switches the server to multicast.
      set { _mCastGroupAddress = value; IsMulticast = true; }
    }
    /// <summary>Port on which to receive packets </summary>
    private int _port = 0;
    public int Port
    {
      get { return _port; }
      set
      {
        string errmsg = null;
        if (SocketValidation.ValidateSocketInfo(value, ref errmsg))
        {
          _port = value;
          // Changing the port while listening restarts on the new port. While stopped it is only
          // stored.
          if (!_stopListening) { Stop(); Start(); }
        }
        else throw new ArgumentException(errmsg);
      }
    }
    private IPAddress _remoteComputer;
    public IPAddress RemoteComputer {  get { return _remoteComputer; } set { _remoteComputer = value; } }
    
    /// <summary> Start the server  </summary>
    public void Start()
    {
      // Multicast listens on a pool thread, so Start returns at once.
      if (IsMulticast) { _stopListening = false; startMulticast(); return; }
      if (_client != null) Stop();
      _stopListening = false;
      var endPoint = new IPEndPoint(IPAddress.Any, _port);
      if (IsBroadcast) _client = new UdpClient(endPoint);
      else _client = new UdpClient(Dns.GetHostEntry(RemoteComputer).HostName, Port);
      // Records the port actually bound so the callback's re-arm and later restarts use it. In
      // remote-computer mode Port stays the remote port, so a restart connects to it again.
      if (IsBroadcast) _port = ((IPEndPoint)_client.Client.LocalEndPoint).Port;
      _client.BeginReceive(ReceiveCallback, endPoint);
    }
    /// <summary> Codes for closing _client and stop this server from sending any more notifications </summary>
    public void Stop()
    {
      _stopListening = true;
      if (_stopListening)
      {

          try
          {
              _client.Close();
          }
          catch { }
          finally
          {
              _client = null;
          }
      }
    }

    private bool _stopListening = true;
    private void OnIncomingMessage(string msg, IPEndPoint client)
    {
      if (IncomingUDPMessage != null) IncomingUDPMessage(this, new UDPEventArgs(msg, client));
    }
    private void ReceiveCallback(IAsyncResult ar)
    {
      IPEndPoint endPoint = (IPEndPoint)ar.AsyncState;
      try
      {
        if (_client.Client == null) return; //closed
        var reply = _client.EndReceive(ar, ref endPoint);
        // Bytes outside ASCII decode as '?'.
        var msg = Encoding.ASCII.GetString(reply);
        OnIncomingMessage(msg, endPoint);
        if (_stopListening) Stop();
        else
        {
          endPoint = new IPEndPoint(IPAddress.Any, _port);
          // The next receive is posted from the thread pool, so this callback returns before the
          // next read begins. A Stop in between leaves no client to read from, and nothing is posted.
          ThreadPool.QueueUserWorkItem(delegate(object state) { try { _client.BeginReceive(ReceiveCallback, endPoint); } catch { } });
        }
      }
      catch{}
    }

    private void startMulticast()
    {
      bool done = false;
      ThreadPool.QueueUserWorkItem(delegate(object state)
      {
        var endPoint = new IPEndPoint(this.MCastGroupAddress, this.Port);//multicast address, listening port
        try
        {
          _client =new UdpClient(Port);
          _client.JoinMulticastGroup(endPoint.Address);
          while (!done)
          {
            var data = _client.Receive(ref endPoint);
            OnIncomingMessage(Encoding.ASCII.GetString(data, 0, data.Length), endPoint);
            // Stop is noticed only after a message arrives. Closing the client makes Receive
            // throw, which also ends the loop.
            if (_stopListening) done = true;
          }        
        }
        catch (Exception)
        {
        }
        finally
        {
            try
            {
                _client.DropMulticastGroup(endPoint.Address);                
            }
            catch 
            {
            }            
        }
      });
    }

    public void Dispose()
    {
        try
        {
            _client.Close();
        }
        catch{}
    }
  }
}
