/*
 * Sends message values as UDP datagrams, either broadcast or to a multicast group, and keeps the
 * port, mode and address settings a user edits. Open configures and starts a UDP_Server for the
 * chosen mode, while Send writes each value through the static UDP_Client to IpText and Port.
 * IpText accepts only text that parses as an IP address, and keeps the parsed IPAddress that Open
 * uses as the multicast group. CurrentUDP holds the mode; IsBroadcast and IsMulticast present it
 * as two flags.
 */
namespace SimulatorManager.ViewModel
{
   using NLog;
   using System;
   using System.Net;
   using System.Net.Sockets;
   using System.Windows;
   using JALVIRIO.Utilities.Communications;

   public class OutputUDPSocketViewModel : OutputViewModelBase, IOutput
   {
      /// <summary>
      /// SimulatorTemplate saves and restores this mode by its member name.
      /// </summary>
      public enum UDP
      {
         Broadcast,
         Multicast,
      }

      private string       _updateRate;
      private string       _port;
      private NLog.Logger  _logger = LogManager.GetCurrentClassLogger();

      private UDP_Server udpServer;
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
            if (this.CurrentUDP == UDP.Broadcast)
               return string.Format("UDP: Broadcast/Port:{0}/Update Rate: {1} Milliseconds", _port, _updateRate);
            else
               return string.Format("UDP: Multicast/IP = {0}/Port:{1}/Update Rate: {2} Milliseconds", ipText, _port, _updateRate);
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

      /// <summary>
      /// Parsed form of ipText. ParseIpString assigns it only on success, and IpText stores its
      /// text only then, so the two stay in step.
      /// </summary>
      private IPAddress ipAddress = null;
      private string ipText = null;
      private UDP currentUDP = UDP.Broadcast;
      public OutputUDPSocketViewModel()
      {
         UpdateRate = "1000";
         Port = "12345";

         IpText = "127.0.0.1";
      }

      public void Open()
      {
         try
         {
            // A port that does not parse, or lies outside 0 to 65535, is reported by the catch below.
            this.udpServer = new UDP_Server(int.Parse(_port));

            // Multicast turns broadcast off and sets the group from ipAddress before Start. In
            // broadcast mode, none of these server properties is changed here.
            if (this.CurrentUDP == UDP.Multicast)
            {
               this.udpServer.IsBroadcast = false;
               this.udpServer.IsMulticast = true;
               this.udpServer.MCastGroupAddress = this.ipAddress;
            }

            this.udpServer.Start();
         }
         catch (Exception e)
         {
            _logger.Error(e, "OutputUDPSocketViewModel::Open() - Error open UDP PORT ='{0}'. ", Port);
            MessageBox.Show(string.Format("Unable to open UDP PORT ='{0}'. ", Port));
         }
      }

      public void Close()
      {
         this.udpServer?.Stop();
         this.udpServer?.Dispose();
      }

      public void Send(DAL.message dataObj)
      {
         try
         {
            // Sends through the static UDP_Client, not udpServer, to IpText and Port on every
            // call. The port is re-parsed each time. The last argument is true only for multicast.
            UDP_Client.SendMessage(
               this.IpText,
               int.Parse(_port),
               dataObj.message_value,
               this.CurrentUDP == UDP.Multicast);

            MessagesSent++;
         }
         catch (Exception e)
         {
            _logger.Error(e, "OutputUDPSocketViewModel::Send() - Error send data by UDP_Client.SendMessage. IP Address ='{0}'  PORT='{1}'.", IpText, Port );
         }
      }

      public UDP CurrentUDP
      {
         get
         {
            return this.currentUDP;
         }
         set
         {
            // Returns early on an unchanged value, so no notifications fire. Otherwise it also
            // notifies IsBroadcast and IsMulticast, whose values derive from the mode.
            if (this.currentUDP == value)
               return;

            this.currentUDP = value;

            this.RaisePropertyChanged("CurrentUDP");
            this.RaisePropertyChanged("IsBroadcast");
            this.RaisePropertyChanged("IsMulticast");
         }
      }
      public bool IsBroadcast
      {
         get
         {
            return this.currentUDP == UDP.Broadcast;
         }
         set
         {
            // Only true selects broadcast; false leaves the mode as it is. The field is written
            // directly, so no change notification is raised.
            this.currentUDP = value ? UDP.Broadcast : this.currentUDP;
         }
      }
      public bool IsMulticast
      {
         get
         {
            return this.currentUDP == UDP.Multicast;
         }
         set
         {
            // Same rule as IsBroadcast: only true changes the mode, and no notification is raised.
            this.currentUDP = value ? UDP.Multicast : this.currentUDP;
         }
      }

      public string IpText
      {
         get
         {
            return ipText;
         }
         set
         {
            // An unchanged value is skipped. A new value is stored and announced only if it
            // parses; otherwise a dialog has been shown, and the previous text and address remain.
            if (ipText != value)
            {
               if (this.ParseIpString(value))
               {
                  ipText = value;
                  RaisePropertyChanged("IpText");
               }
            }
         }
      }

      /// <summary>
      /// The parameter hides the ipText field. On success, ipAddress holds the parsed result and
      /// true is returned. A null, badly formed (for example "abc") or otherwise rejected text
      /// shows a dialog for its exception type and returns false.
      /// </summary>
      private bool ParseIpString(string ipText)
      {
         bool retVal=false;
         try
         {
            this.ipAddress = IPAddress.Parse(ipText);
            retVal = true;
         }
         catch (ArgumentNullException e)
         {
            MessageBox.Show("IP address is required!\r\nMessage : " + e.Message + "\r\nSource : " + e.Source, "ArgumentNullException Error!", MessageBoxButton.OK);
         }
         catch (FormatException e)
         {
            MessageBox.Show("Invalid IP address format!\r\nMessage : " + e.Message + "\r\nSource : " + e.Source, "FormatException Error!", MessageBoxButton.OK);
         }
         catch (Exception e)
         {
            MessageBox.Show("Invalid IP address!\r\nMessage : " + e.Message + "\r\nSource : " + e.Source, "Exception Error!", MessageBoxButton.OK);
         }
         return retVal;
      }
   }
}
