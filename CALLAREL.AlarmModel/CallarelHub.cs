using Microsoft.AspNet.SignalR;

namespace CALLAREL.SignalR
{
    /// <summary>
    /// Base of the hubs, T being the hub itself. The hubs use what a SignalR Hub gives.
    /// </summary>
    public abstract class CallarelHub<T> : Hub
    {
    }
}
