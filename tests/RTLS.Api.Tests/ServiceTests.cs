/*
 * Checks the Service endpoints: start parameters and tracked MACs, the settings that hold broker
 * and motion-threshold values, certificate uploads written to disk, battery updates by MAC, and
 * the categorized log. All tests share one ApiFactory through xUnit's class fixture, so settings
 * written by one test remain for the next. Each test asserts only values it has just written.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace RTLS.Api.Tests;

public class ServiceTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public ServiceTests(ApiFactory factory) => _factory = factory;

    [Fact]
    public async Task StartParameters_CarrySettingsAndTrackedTags()
    {
        var admin = await _factory.SignInSeededAsync();
        await admin.SendJsonAsync(HttpMethod.Put, "api/Service/brokerConfigs", new { brokerHost = "localhost", brokerPort = 1883 });
        await admin.AddBeaconAsync("Tracked", "0102030405AA");
        // Posted straight to api/Beacon with tracked false, so this MAC must stay out of the
        // tracked list, while the tag added through AddBeaconAsync appears in it.
        await admin.SendJsonAsync(HttpMethod.Post, "api/Beacon", new { name = "Shelf", mac = "0102030405BB", tracked = false, size = 1 });

        // The start parameters carry the broker host from the settings and the area list, which
        // includes Hall.
        var parameters = await admin.GetJsonAsync("api/Service/startparameters");
        Assert.Equal("localhost", parameters.GetProperty("brokerHost").GetString());
        Assert.Contains(parameters.GetProperty("locals").EnumerateArray(), l => l.GetProperty("name").GetString() == "Hall");
        var macs = (await admin.GetJsonAsync("api/Service/trackedbeaconsmacs")).EnumerateArray().Select(m => m.GetString()).ToArray();
        Assert.Contains("0102030405AA", macs);
        Assert.DoesNotContain("0102030405BB", macs);
        Assert.Equal(1883, (await admin.GetJsonAsync("api/Service/settings")).GetProperty("brokerPort").GetInt32());
    }

    [Fact]
    public async Task MotionThresholdAndBroker_AreStoredInTheSettings()
    {
        var admin = await _factory.SignInSeededAsync();
        // The PUT returns the stored threshold. The later broker PUT leaves it in place, since the
        // settings read at the end still show 0.75.
        Assert.Equal(0.75m, (await admin.SendJsonAsync(HttpMethod.Put, "api/Service/zAxisThreshold/0.75")).GetDecimal());
        Assert.Equal(0.75m, (await admin.GetJsonAsync("api/Service/zAxisThreshold")).GetDecimal());
        await admin.SendJsonAsync(HttpMethod.Put, "api/Service/brokerConfigs", new { brokerHost = "broker.local", brokerPort = 8883, brokerSSL = true });

        var settings = await admin.GetJsonAsync("api/Service/settings");
        Assert.Equal("broker.local", settings.GetProperty("brokerHost").GetString());
        Assert.True(settings.GetProperty("brokerSSL").GetBoolean());
        Assert.Equal(0.75m, settings.GetProperty("zAccelerometerThreshold").GetDecimal());
    }

    [Fact]
    public async Task BrokerCertificates_AreSavedUnderMqttcerts()
    {
        var admin = await _factory.SignInAsync();
        // Each upload route writes to a fixed file name under mqttcerts, resolved against the
        // current directory, and the test compares the stored bytes with the sent ones.
        foreach (var (route, file) in new[] { ("uploadCacrt", "ca.crt"), ("uploadCertFile", "client.crt"), ("uploadKeyFile", "client.key") })
        {
            // The content is only a header-like line; the test checks that the bytes come back
            // unchanged, not that they form a valid certificate.
            var bytes = System.Text.Encoding.ASCII.GetBytes($"-----BEGIN {file}-----");
            var form = new MultipartFormDataContent { { new ByteArrayContent(bytes), "file", file } };
            (await admin.PostAsync($"api/Service/{route}", form)).EnsureSuccessStatusCode();
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine("mqttcerts", file)));
        }
    }

    [Fact]
    public async Task Battery_IsSetByMac_UnknownMacRefused()
    {
        var admin = await _factory.SignInAsync();
        var id = await admin.AddBeaconAsync("Scanner", "0A0A0A0A0A0A");
        // The MAC in the path is lower case with colons and still matches 0A0A0A0A0A0A. A MAC with
        // no beacon gets a non-success status.
        await admin.SendJsonAsync(HttpMethod.Post, "api/Service/setBattery/0a:0a:0a:0a:0a:0a/42");
        Assert.Equal(42, (await admin.GetJsonAsync($"api/Beacon/{id}")).GetProperty("battery").GetInt32());
        Assert.False((await admin.PostAsync("api/Service/setBattery/FFFFFFFFFFFF/42", null)).IsSuccessStatusCode);
    }

    [Fact]
    public async Task AuditLog_KeepsEntriesByCategoryWithoutUserSecrets()
    {
        var admin = await _factory.SignInAsync();
        // Posted with type warning in lower case, the entry is found by filtering on Warning in
        // the rtls category. It must be the only such entry, and its user comes back without a
        // password hash.
        await admin.SendJsonAsync(HttpMethod.Post, "api/Service/log", new { description = "Engine restarted", type = "warning" });
        await admin.AddBeaconAsync("Logged", "0B0B0B0B0B0B");

        var rtls = await admin.GetJsonAsync("api/Service/loghistory/1/50?systemLogCategory=rtls&systemLogType=Warning");
        var entry = Assert.Single(rtls.GetProperty("result").EnumerateArray());
        Assert.Equal("Engine restarted", entry.GetProperty("description").GetString());
        Assert.Equal(JsonValueKind.Null, entry.GetProperty("user").GetProperty("passwordHash").ValueKind);

        // Adding a beacon logs a Configuration entry, and the posted warning does not appear under
        // that category.
        var configuration = await admin.GetJsonAsync("api/Service/loghistory/1/50?systemLogCategory=Configuration");
        Assert.Contains(configuration.GetProperty("result").EnumerateArray(), e => e.GetProperty("description").GetString().StartsWith("Beacon 0B0B0B0B0B0B added as"));
        Assert.DoesNotContain(configuration.GetProperty("result").EnumerateArray(), e => e.GetProperty("description").GetString() == "Engine restarted");
    }
}
