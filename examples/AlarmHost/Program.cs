using System;
using System.Dynamic;
using CALLAREL.AlarmModel;
using Microsoft.AspNet.SignalR.Hubs;

namespace AlarmHost
{
    /// <summary>
    /// Does the host's part for AlarmHub: creates the hub, gives it the connected clients (here the
    /// console, which prints each call on All) and sends one alert.
    /// Usage: AlarmHost.exe title text NOTIFY|POPUPBOX
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: AlarmHost.exe title text NOTIFY|POPUPBOX");
                return 2;
            }

            var style = (AlertDisplayStyle)Enum.Parse(typeof(AlertDisplayStyle), args[2], true);
            using (var hub = new AlarmHub { Clients = new ConsoleClients() })
            {
                hub.SendAlert(new AlarmMessage(args[0], args[1], style));
            }
            return 0;
        }

        private class ConsoleClients : IHubCallerConnectionContext<object>
        {
            public object All { get { return new ConsoleClient(); } }
        }

        private class ConsoleClient : DynamicObject
        {
            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                Console.WriteLine("All.{0}({1})", binder.Name, string.Join(", ", args));
                result = null;
                return true;
            }
        }
    }
}
