namespace JALVIRIO.Utilities.Communications
{
  /// <summary>
  /// Checks socket settings before a server takes them.
  /// </summary>
  public static class SocketValidation
  {
    /// <summary>True for a port from 0 to 65535; otherwise false, with errmsg saying why.</summary>
    public static bool ValidateSocketInfo(int port, ref string errmsg)
    {
      if (port < System.Net.IPEndPoint.MinPort || port > System.Net.IPEndPoint.MaxPort)
      {
        errmsg = string.Format("Port {0} is outside the range {1} to {2}.", port, System.Net.IPEndPoint.MinPort, System.Net.IPEndPoint.MaxPort);
        return false;
      }
      return true;
    }
  }
}
