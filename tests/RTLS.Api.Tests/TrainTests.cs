/*
 * Drives the Train API. A run is created, set up with tags and gateways, started, given progress,
 * and ended with an accuracy and a model file; a run can also be stopped by an error log or by
 * age. EndRunAsync posts that end result as a JSON part plus the model bytes. The last test
 * switches the current model to such a run and checks that its gateway order and map index are
 * copied into the live settings, gateways and area. Every test starts from AdminAsync, one
 * ApiFactory is shared through xUnit's class fixture, and one test edits the database directly
 * through a service scope.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using RTLS.Api.Entities;
using static RTLS.Api.Tests.HttpClientExtensions;

namespace RTLS.Api.Tests;

public class TrainTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public TrainTests(ApiFactory factory) => _factory = factory;

    /// <summary>
    /// Signs in with the seeded data and writes a local broker host and port into the settings
    /// before the test's own calls.
    /// </summary>
    private async Task<HttpClient> AdminAsync()
    {
        var admin = await _factory.SignInSeededAsync();
        await admin.SendJsonAsync(HttpMethod.Put, "api/Service/brokerConfigs", new { brokerHost = "localhost", brokerPort = 1883 });
        return admin;
    }

    /// <summary>
    /// Creates a run with gateway time 1.5, predict time 2 and filter width 3; the response body is
    /// the bare id.
    /// </summary>
    private static async Task<long> AddRunAsync(HttpClient admin, string description, bool manual = false) =>
        (await admin.SendJsonAsync(HttpMethod.Post, "api/Train", new { description, gatewayTime = 1.5, predictTime = 2, filterWidth = 3, manual })).GetInt64();

    [Fact]
    public async Task Runs_AreAddedChangedAndRemoved_StalledRunStoppedWhenListed()
    {
        var admin = await AdminAsync();
        var id = await AddRunAsync(admin, "First");
        // The PUT sends only id, description and filter width.
        await admin.SendJsonAsync(HttpMethod.Put, $"api/Train/{id}", new { id, description = "Renamed", filterWidth = 4 });
        Assert.Equal("Renamed", (await admin.GetJsonAsync($"api/Train/{id}")).GetProperty("description").GetString());
        // Delete answers with true, and the run then leaves the list.
        Assert.True((await admin.SendJsonAsync(HttpMethod.Delete, $"api/Train/{id}")).GetBoolean());
        Assert.DoesNotContain(id, Ids(await admin.GetJsonAsync("api/Train")));

        var stalled = await AddRunAsync(admin, "Stalled", manual: true);
        // The run is started, then its StartTime is moved back 16 minutes in the database. Listing
        // the runs then reports it as not running.
        await admin.GetJsonAsync($"api/Train/trainstart?trainId={stalled}");
        // The context comes from a fresh scope, and the change is saved before the scope ends and
        // before the next HTTP call.
        using (var scope = _factory.Services.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            (await context.Train.FindAsync(stalled)).StartTime = DateTime.Now.AddMinutes(-16);
            await context.SaveChangesAsync();
        }
        var listed = (await admin.GetJsonAsync("api/Train")).EnumerateArray().Single(t => t.GetProperty("id").GetInt64() == stalled);
        Assert.False(listed.GetProperty("isRunning").GetBoolean());
    }

    [Fact]
    public async Task SetUp_AssignsTagsAndGatewaysToARun()
    {
        var admin = await AdminAsync();
        var run = await AddRunAsync(admin, "Set-up");
        var tag = await admin.AddBeaconAsync("Probe", "505050505050");
        var gateway = (await admin.SendJsonAsync(HttpMethod.Post, "api/Gateway", new { mac = "GW50" })).GetProperty("id").GetInt64();

        // Assigns the tag to area 1 for this run, then flags the assignment as test data.
        var assigned = (await admin.SendJsonAsync(HttpMethod.Post, "api/Train/trainbeaconlocal", new { trainId = run, beaconId = tag, localId = 1 })).GetProperty("id").GetInt64();
        await admin.SendJsonAsync(HttpMethod.Post, $"api/Train/trainbeaconlocal/setbeacontest/{assigned}/true");
        // Listing by run and area 1 shows the tag's MAC and the test flag, and the tag drops out
        // of the beacons not yet in the run.
        var listed = Assert.Single((await admin.GetJsonAsync($"api/Train/trainbeaconlocal/{run}/1")).EnumerateArray());
        Assert.Equal("505050505050", listed.GetProperty("beaconMac").GetString());
        Assert.True(listed.GetProperty("test").GetBoolean());
        Assert.DoesNotContain(tag, Ids(await admin.GetJsonAsync($"api/Train/beaconsnotintrain/{run}")));

        // Adds the gateway at order 0 in area 1. It then appears in the run's sorted list and
        // leaves the list of gateways not in the run.
        var sorted = (await admin.SendJsonAsync(HttpMethod.Post, "api/Train/traingatewaysorted", new { trainId = run, gatewayId = gateway, mac = "GW50", order = 0, localId = 1 })).GetProperty("id").GetInt64();
        Assert.Equal(new[] { sorted }, Ids(await admin.GetJsonAsync($"api/Train/traingatewaysorted/{run}/1")));
        Assert.DoesNotContain(gateway, Ids(await admin.GetJsonAsync($"api/Train/gatewaysnotintrain/{run}")));

        // Removing both assignments puts the tag and the gateway back into the not-in-run lists.
        await admin.SendJsonAsync(HttpMethod.Delete, $"api/Train/trainbeaconlocal/{assigned}");
        await admin.SendJsonAsync(HttpMethod.Delete, $"api/Train/traingatewaysorted/{sorted}");
        Assert.Contains(tag, Ids(await admin.GetJsonAsync($"api/Train/beaconsnotintrain/{run}")));
        Assert.Contains(gateway, Ids(await admin.GetJsonAsync($"api/Train/gatewaysnotintrain/{run}")));
    }

    /// <summary>
    /// Sends an end result as a multipart form. The jsonData part holds accuracy 0.93, gateway GWB
    /// at order 0 and GWA at order 1 in the given area, and map index 4 for that area. The
    /// modelFile part holds the bytes 1, 2, 3. JsonSerializer keeps the PascalCase property names
    /// as written.
    /// </summary>
    private static async Task EndRunAsync(HttpClient admin, long run, long local)
    {
        var result = new
        {
            TrainId = run,
            Accuracy = 0.93,
            TrainGatewaySorted = new[] { new { TrainId = run, Mac = "GWB", Order = 0, LocalId = local }, new { TrainId = run, Mac = "GWA", Order = 1, LocalId = local } },
            TrainLocalMapIndex = new[] { new { TrainId = run, LocalId = local, MapIndex = 4 } }
        };
        var modelFile = new ByteArrayContent(new byte[] { 1, 2, 3 });
        modelFile.Headers.ContentType = new("application/octet-stream");
        var form = new MultipartFormDataContent
        {
            { new StringContent(JsonSerializer.Serialize(result)), "jsonData" },
            { modelFile, "modelFile", "model.bin" }
        };
        (await admin.PostAsync("api/Train/trainend", form)).EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task TrainerCalls_StartProgressEndAndFailARun_UnknownRunIs400()
    {
        var admin = await AdminAsync();
        var run = await AddRunAsync(admin, "Trainer");
        var tag = await admin.AddBeaconAsync("Sample", "606060606060");
        await admin.SendJsonAsync(HttpMethod.Post, "api/Train/trainbeaconlocal", new { trainId = run, beaconId = tag, localId = 1 });

        // Starting returns the run's tag assignments, here the one MAC, and marks the run as
        // running.
        var start = await admin.GetJsonAsync($"api/Train/trainstart?trainId={run}");
        Assert.Equal("606060606060", start.GetProperty("trainBeaconLocal")[0].GetProperty("beaconMac").GetString());
        Assert.True((await admin.GetJsonAsync($"api/Train/{run}")).GetProperty("isRunning").GetBoolean());
        // Posts progress mid-run, step 1 of 2.
        await admin.SendJsonAsync(HttpMethod.Post, "api/Train/executionprogress", new { trainId = run, step = 1, totalSteps = 2, message = "Result by location LOCATIONID1" });

        await EndRunAsync(admin, run, 1);
        // After the end, the run reads Ended with accuracy 0.93, and its modelFileId downloads the
        // same three bytes that were uploaded.
        var ended = await admin.GetJsonAsync($"api/Train/{run}");
        Assert.Equal("Ended", ended.GetProperty("status").GetString());
        Assert.Equal(0.93m, ended.GetProperty("accuracy").GetDecimal());
        var model = ended.GetProperty("modelFileId").GetInt64();
        Assert.Equal(new byte[] { 1, 2, 3 }, await admin.GetByteArrayAsync($"api/FileStorage/download/{model}"));

        var failing = await AddRunAsync(admin, "Failing", manual: true);
        await admin.GetJsonAsync($"api/Train/trainstart?trainId={failing}");
        // An Error log whose description starts with Training:, the run id and a newline stops
        // that run.
        await admin.SendJsonAsync(HttpMethod.Post, "api/Train/log", new { description = $"Training:{failing}\nout of memory", type = "Error" });
        Assert.False((await admin.GetJsonAsync($"api/Train/{failing}")).GetProperty("isRunning").GetBoolean());

        // For run 9999, which does not exist, both the start and the error log answer 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.GetAsync("api/Train/trainstart?trainId=9999")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/Train/log", new { description = "Training:9999\nlost", type = "Error" })).StatusCode);
    }

    [Fact]
    public async Task ResultsByLocation_NameEachArea_AlsoWhereIdsShareAPrefix()
    {
        var admin = await AdminAsync();
        // Creates areas until one gets an id of at least 10, so its placeholder begins with
        // LOCATIONID1 too. With area 10, for example, replacing LOCATIONID1 first would turn
        // LOCATIONID10 into Hall0; the expected text has Hall and the new area's name instead.
        long area = 0;
        // Holds the name of the last area created, the one whose id passes 9.
        var name = "";
        for (var i = 0; area < 10; i++)
        {
            name = $"Spot {i}";
            area = (await admin.SendJsonAsync(HttpMethod.Post, "api/Local", new { name, currentAccessLevelId = 1 })).GetProperty("id").GetInt64();
        }
        var text = $"Result by location LOCATIONID1 LOCATIONID{area}";
        var received = new List<JsonElement>();
        var connection = await _factory.ListenAsync(received);

        // The progress post for run 1 reaches hub listeners with the area ids in its message
        // replaced by area names.
        await admin.SendJsonAsync(HttpMethod.Post, "api/Train/executionprogress", new { trainId = 1, step = 1, totalSteps = 1, message = text });
        // The log post returns the stored entry with the same replacement applied.
        var log = await admin.SendJsonAsync(HttpMethod.Post, "api/Train/log", new { description = text, type = "Info" });
        Assert.Equal($"Result by location Hall {name}", log.GetProperty("description").GetString());
        // Polls for up to 5 seconds for the first hub message; exactly one is expected.
        for (var i = 0; i < 50 && received.Count < 1; i++)
            await Task.Delay(100);
        await connection.DisposeAsync();
        lock (received)
            Assert.Equal($"Result by location Hall {name}", Assert.Single(received).GetProperty("content").GetProperty("message").GetString());
    }

    [Fact]
    public async Task SwitchingTheModel_MovesSettingsGatewayOrderAndMapIndexes()
    {
        var admin = await AdminAsync();
        var area = (await admin.SendJsonAsync(HttpMethod.Post, "api/Local", new { name = "Calibrated", currentAccessLevelId = 1 })).GetProperty("id").GetInt64();
        var run = await AddRunAsync(admin, "Model");
        // Ends the run with its gateway order and map index pointing at the new area, Calibrated.
        await EndRunAsync(admin, run, area);

        // Switching answers with the run id and stores it as currentTrainId. It also copies the
        // run's gateway time, 1.5, into the settings.
        Assert.Equal(run, (await admin.SendJsonAsync(HttpMethod.Post, $"api/Train/currenttrainswitch?trainId={run}")).GetInt64());
        var settings = await admin.GetJsonAsync("api/Service/settings");
        Assert.Equal(run, settings.GetProperty("currentTrainId").GetInt64());
        Assert.Equal(1.5m, settings.GetProperty("gatewayTime").GetDecimal());
        // The gateway list must then hold exactly GWB at order 0 and GWA at order 1, keyed by MAC;
        // ToDictionary throws on a repeated MAC.
        var gateways = (await admin.GetJsonAsync("api/Gateway")).EnumerateArray().ToDictionary(g => g.GetProperty("mac").GetString(), g => g.GetProperty("order").GetInt32());
        Assert.Equal(new Dictionary<string, int> { ["GWB"] = 0, ["GWA"] = 1 }, gateways);
        // The area receives map index 4 from the run's result.
        Assert.Equal(4, (await admin.GetJsonAsync($"api/Local/{area}")).GetProperty("mapIndex").GetInt32());
    }
}
