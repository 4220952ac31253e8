/*
 * Broadcasts alarm messages by logging each alert and then pushing its title, text and display
 * style to all connected clients.
 */
using CALLAREL.SignalR;
using NLog;

namespace CALLAREL.AlarmModel
{
    public class AlarmHub : CallarelHub<AlarmHub>
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        public AlarmHub()
        {
            
        }

        public void SendAlert(AlarmMessage newalert)
        {
            _logger.Info($"Alert Message:Title='{newalert.Title}'   Message='{newalert.TxtMessage}'");
            // A null alert throws at the log line above, so nothing is sent for it.
            this.Clients.All.SendAlert(newalert.Title, newalert.TxtMessage, newalert.DisplayStyle);
        }

        public void Dispose()
        {
            
        }
    }
}
