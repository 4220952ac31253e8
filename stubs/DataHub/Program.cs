// STAND-IN for the maker's data hub server, which can't be had: an ASP.NET Core app with a SignalR hub
// at /DataHub that prints one line per observation it receives (definition id, timestamp, value).
// Start: dotnet run --project stubs/DataHub --urls http://127.0.0.1:49582
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
var app = builder.Build();
app.MapHub<DataHub>("/DataHub");
app.Run();

public class DataHub : Hub
{
    public void InvokeObservation(string value, DateTime timestamp, Guid messageDefinitionId, bool flag)
    {
        Console.WriteLine($"{messageDefinitionId} {timestamp:yyyy-MM-dd HH:mm:ss} {value}");
    }
}
