/*
 * Checks that AlarmHub.SendAlert calls SendAlert on Clients.All with the title, text and display
 * style as three separate arguments, in that order. RecordingClients returns itself as All, so the
 * hub's dynamic call reaches its TryInvokeMember, which keeps the last call's name and arguments.
 */
using System.Dynamic;
using CALLAREL.AlarmModel;
using Microsoft.AspNet.SignalR.Hubs;
using Xunit;

namespace Tests
{
    public class AlarmHubTests
    {
        private class RecordingClients : DynamicObject, IHubCallerConnectionContext<object>
        {
            public string Method;
            public object[] Arguments;

            public object All { get { return this; } }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                Method = binder.Name;
                Arguments = args;
                result = null;
                // Returning true marks the dynamic call as handled; false would make the call on
                // All throw.
                return true;
            }
        }

        [Fact]
        public void SendAlertCallsSendAlertOnAllClients()
        {
            var clients = new RecordingClients();
            var hub = new AlarmHub { Clients = clients };

            hub.SendAlert(new AlarmMessage("Engine", "Oil pressure low", AlertDisplayStyle.POPUPBOX));

            Assert.Equal("SendAlert", clients.Method);
            Assert.Equal(new object[] { "Engine", "Oil pressure low", AlertDisplayStyle.POPUPBOX }, clients.Arguments);
        }
    }
}
