// STAND-IN for what AlarmHub uses of Microsoft.AspNet.SignalR's Hub (the ASP.NET SignalR 2 server,
// not served here): a settable Clients whose All takes dynamic calls, and Dispose. The hub's host
// sets Clients to the connected clients.
using System;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub : IDisposable
    {
        public Hubs.IHubCallerConnectionContext<dynamic> Clients { get; set; }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubCallerConnectionContext<T>
    {
        /// <summary>Every connected client; a call on it is made on each of them.</summary>
        T All { get; }
    }
}
