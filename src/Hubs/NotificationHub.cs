/*
 * SignalR hub whose Send relays a message to every connected client as an OnMessage event.
 */
namespace RTLS.Api.Hubs
{
    using Microsoft.AspNetCore.SignalR;
    using RTLS.Api.Models;
    using System.Threading.Tasks;

    public class NotificationHub : Hub
    {
        public async Task Send(string message)
        {
            await Clients.All.SendAsync("OnMessage", message);
        }
    }
}
