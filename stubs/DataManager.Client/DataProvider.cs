// STAND-IN for CALLAREL.DataManager.Client's DataProvider, the maker's client of its data hub, which
// can't be had: the members OutputDataHubViewModel uses, handing on to the ASP.NET Core SignalR client.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;

namespace CALLAREL.DataManager.Client.Provider
{
    public class DataProvider
    {
        private readonly HubConnection _connection;

        /// <summary>A connection to the hub at url + "/" + hubName, opened by Connect.</summary>
        public DataProvider(string url, string hubName)
        {
            HubName = hubName;
            _connection = new HubConnectionBuilder().WithUrl(url + "/" + hubName).Build();
        }

        public string HubName { get; }

        public Task Connect()
        {
            return _connection.StartAsync();
        }

        /// <summary>
        /// Invokes the hub's InvokeObservation with one observation and waits for it, so a failure
        /// reaches the caller. The simulator passes false for flag.
        /// </summary>
        public void InvokeObservation(string value, DateTime timestamp, Guid messageDefinitionId, bool flag)
        {
            _connection.InvokeAsync("InvokeObservation", value, timestamp, messageDefinitionId, flag).GetAwaiter().GetResult();
        }
    }
}
