/*
 * Covers stored notifications and their live push over the SignalR hub. The tests create
 * notifications, page through them by id, track read state through a last-seen id, and hide, edit
 * and delete them. ListenAsync opens a hub connection that collects incoming messages into a list,
 * and the push test polls that list. Both tests sign in with SignInAsync and share one ApiFactory
 * through xUnit's class fixture.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using static RTLS.Api.Tests.HttpClientExtensions;

namespace RTLS.Api.Tests;

public class NotificationTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public NotificationTests(ApiFactory factory) => _factory = factory;

    /// <summary>
    /// Posts a notification of type 2, stamped with the local time, and returns its id.
    /// </summary>
    private static async Task<long> AddAsync(HttpClient admin, string text) =>
        (await admin.SendJsonAsync(HttpMethod.Post, "api/Notification", new { notificationText = text, time = DateTime.Now, notificationType = 2 })).GetProperty("id").GetInt64();

    [Fact]
    public async Task Notifications_AreStoredReadUnreadAndHidden()
    {
        var admin = await _factory.SignInAsync();
        var older = await AddAsync(admin, "Door open");
        var newer = await AddAsync(admin, "Door closed");

        Assert.Equal("Door open", (await admin.GetJsonAsync($"api/Notification/{older}")).GetProperty("notificationText").GetString());
        // With an id, the set holds notifications below that id, here only older. Without an id,
        // N=1 returns just the newest.
        Assert.Equal(new[] { older }, Ids(await admin.GetJsonAsync($"api/Notification/setOfNotifications?N=5&id={newer}")));
        Assert.Equal(new[] { newer }, Ids(await admin.GetJsonAsync("api/Notification/setOfNotifications?N=1")));

        // Marking as read sets the last-seen id, and unread then lists only ids above it. Marking
        // older unread again resets last-seen to 0.
        await admin.SendJsonAsync(HttpMethod.Post, $"api/Notification/markasread/{older}");
        Assert.Equal(older, (await admin.GetJsonAsync("api/Notification/lastSeen")).GetInt64());
        Assert.Equal(new[] { newer }, Ids(await admin.GetJsonAsync("api/Notification/unread")));
        await admin.SendJsonAsync(HttpMethod.Post, $"api/Notification/markasunread/{older}");
        Assert.Equal(0, (await admin.GetJsonAsync("api/Notification/lastSeen")).GetInt64());

        // With delete=true the notification is hidden from the default list, though includeRemoved
        // still returns it. The DELETE below removes a notification from both lists.
        await admin.SendJsonAsync(HttpMethod.Post, $"api/Notification/markasread/{newer}?delete=true");
        Assert.DoesNotContain(newer, Ids(await admin.GetJsonAsync("api/Notification")));
        Assert.Contains(newer, Ids(await admin.GetJsonAsync("api/Notification?includeRemoved=true")));

        await admin.SendJsonAsync(HttpMethod.Put, $"api/Notification/{older}", new { id = older, notificationText = "Door left open", time = DateTime.Now, notificationType = 0 });
        Assert.Equal("Door left open", (await admin.GetJsonAsync($"api/Notification/{older}")).GetProperty("notificationText").GetString());
        await admin.SendJsonAsync(HttpMethod.Delete, $"api/Notification/{older}");
        Assert.DoesNotContain(older, Ids(await admin.GetJsonAsync("api/Notification?includeRemoved=true")));
    }

    [Fact]
    public async Task Hub_PushesOnMessageToClients()
    {
        var admin = await _factory.SignInAsync();
        var received = new List<JsonElement>();
        var connection = await _factory.ListenAsync(received);

        var id = await AddAsync(admin, "Pushed");
        await admin.SendJsonAsync(HttpMethod.Post, $"api/Notification/markasunread/{id}");
        // The hub echoes hello back as a string message, while the add and the mark-as-unread each
        // push an object.
        await connection.InvokeAsync("Send", "hello");
        // Polls up to 50 times at 100 ms until all three messages are in.
        for (var i = 0; i < 50 && received.Count < 3; i++)
            await Task.Delay(100);
        await connection.DisposeAsync();

        lock (received)
        {
            // Exactly two object messages are expected, each a notificationUpdate whose first
            // content entry is the new notification.
            var updates = received.Where(m => m.ValueKind == JsonValueKind.Object).ToArray();
            Assert.Equal(2, updates.Length);
            foreach (var update in updates)
            {
                Assert.Equal("notificationUpdate", update.GetProperty("subject").GetString());
                Assert.Equal("Pushed", update.GetProperty("content")[0].GetProperty("notificationText").GetString());
            }
            Assert.Contains(received, m => m.ValueKind == JsonValueKind.String && m.GetString() == "hello");
        }
    }
}
