/*
 * Sends each message's value as a text line to clients of a TCP_Server listening on a configurable
 * port. Open creates the server from Port. Send writes the value followed by CR LF and counts it
 * in MessagesSent. Close shuts the server down. The properties raise change notifications for
 * bound views.
 */
namespace SimulatorManager.ViewModel
{
   using NLog;
   using System;
   using System.Net.Sockets;
   using System.Windows;
   using JALVIRIO.Utilities.Communications;

   public class OutputTCPSocketViewModel : OutputViewModelBase, IOutput
   {
      private string  _updateRate;
      private string _port;

      private TCP_Server tcpServer;
      private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

      public string UpdateRate
      {
         get
         {
            return _updateRate;
         }
         set
         {
            _updateRate = value;
            RaisePropertyChanged("UpdateRate");
         }
      }
      public string TemplateDetail
      {
         get
         {
            return string.Format("TC PSocket: Port:{0}/Update Rate: {1} Milliseconds", _port, _updateRate);
         }
      }

      public string Port
      {
         get
         {
            return _port;
         }
         set
         {
            _port = value;
            RaisePropertyChanged("Port");
         }
      }

      public OutputTCPSocketViewModel()
      {
         UpdateRate = "1000";
         Port = "80";
      }

      public void Open()
      {
         try
         {
            // The port text is parsed only here, so later Port changes take effect on the next
            // Open. A socket failure is logged and shown in a dialog, and the assignment does not
            // happen, so tcpServer keeps its previous value.
            this.tcpServer = new TCP_Server(Int32.Parse(_port));
         }
         catch (SocketException e)
         {
            _logger.Error(e, "OutputTCPSocketViewModel::Open() - Error to listen and accept data through PORT='{0}'.", Port);
            MessageBox.Show("Unable to connect to server.");
         }
      }
      public void Close()
      {
         // Closes nothing when Open created no server.
         tcpServer?.Close();
         tcpServer?.Dispose();
      }

      public void Send(DAL.message dataObj)
      {
         try
         {
            // Before a successful Open, tcpServer is null; the exception is caught and logged, and
            // MessagesSent is not incremented.
            tcpServer.SendMsg(dataObj.message_value + "\r\n");
            MessagesSent++;
         }
         catch (Exception e)
         {
            _logger.Error(e, "OutputTCPSocketViewModel::Send() - Error to listen and accept data through PORT='{0}'.", Port);
         }
      }
   }
}
