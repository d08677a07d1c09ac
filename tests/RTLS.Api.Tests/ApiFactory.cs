using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;

namespace RTLS.Api.Tests;

/// <summary>
/// The program as it starts, on a SQLite file of its own, with the engine stand-ins on the PATH.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>
{
    private readonly string _database = Path.Combine(Path.GetTempPath(), $"rtls-tests-{Guid.NewGuid():N}.db");
    private bool _seeded;

    static ApiFactory()
    {
        var dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "engines")))
            dir = Path.GetDirectoryName(dir);
        Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs", "engines") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DefaultConnection", $"Data Source={_database};Pooling=false");
    }

    public async Task<HttpClient> SignInAsync(string username = "admin", string password = "admin")
    {
        var client = CreateClient();
        var response = await client.PostAsJsonAsync("api/User/authenticate", new { username, password });
        response.EnsureSuccessStatusCode();
        var token = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    /// <summary>
    /// Signs in as the first admin, once this database holds the area of SeedAreaAsync.
    /// </summary>
    public async Task<HttpClient> SignInSeededAsync()
    {
        var client = await SignInAsync();
        if (!_seeded)
            await client.SeedAreaAsync();
        _seeded = true;
        return client;
    }

    /// <summary>
    /// Connects to the SignalR hub and collects every "OnMessage" that it pushes.
    /// </summary>
    public async Task<HubConnection> ListenAsync(List<JsonElement> received)
    {
        var connection = new HubConnectionBuilder()
            .WithUrl(new Uri(Server.BaseAddress, "notificationHub"), options =>
            {
                options.HttpMessageHandlerFactory = _ => Server.CreateHandler();
                options.Transports = HttpTransportType.LongPolling;
            })
            .Build();
        connection.On<JsonElement>("OnMessage", message => { lock (received) received.Add(message); });
        await connection.StartAsync();
        return connection;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        File.Delete(_database);
    }
}

public static class HttpClientExtensions
{
    /// <summary>
    /// The ids of a listed array: the numbers themselves, or each item's property.
    /// </summary>
    public static long[] Ids(JsonElement list, string property = "id") =>
        list.EnumerateArray().Select(e => e.ValueKind == JsonValueKind.Number ? e.GetInt64() : e.GetProperty(property).GetInt64()).ToArray();

    public static async Task<JsonElement> GetJsonAsync(this HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// Sends the body as JSON, requires a success status and returns the answer, if any.
    /// </summary>
    public static async Task<JsonElement> SendJsonAsync(this HttpClient client, HttpMethod method, string url, object body = null)
    {
        var response = await client.SendAsync(new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) });
        response.EnsureSuccessStatusCode();
        var text = await response.Content.ReadAsStringAsync();
        return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone();
    }

    /// <summary>
    /// Access levels 1 (value 0) and 2 (value 5), and area 1 named "Hall" at level 1.
    /// </summary>
    public static async Task SeedAreaAsync(this HttpClient client)
    {
        await client.SendJsonAsync(HttpMethod.Post, "api/AccessLevel", new { id = 1, name = "Public", levelValue = 0 });
        await client.SendJsonAsync(HttpMethod.Post, "api/AccessLevel", new { id = 2, name = "Restricted", levelValue = 5 });
        await client.SendJsonAsync(HttpMethod.Post, "api/Local", new { name = "Hall", currentAccessLevelId = 1 });
    }

    public static async Task<long> AddBeaconAsync(this HttpClient client, string name, string mac, bool notifyOffline = false)
    {
        await client.SendJsonAsync(HttpMethod.Post, "api/Beacon", new { name, mac, tracked = true, size = 1, notifyOffline });
        return (await client.GetJsonAsync($"api/Beacon/getbymac/{mac}")).GetProperty("id").GetInt64();
    }
}
