/*
 * Exercises the location API over HTTP. Tags report areas one at a time or in MAC batches, and
 * each test reads back alerts, authorization, current positions or history. xUnit shares one
 * ApiFactory across all tests of the class, so areas, tags and notifications pile up between
 * tests. Each test therefore uses its own names and MACs and finds its rows by id rather than by
 * position. The three private helpers create an area, list every notification text, and pick one
 * tag's entry from the current-location list. The assertions rely on area 1 being named Hall.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace RTLS.Api.Tests;

public class LocationTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public LocationTests(ApiFactory factory) => _factory = factory;

    /// <summary>
    /// Posts a new area with its required access level and two alert flags, both false by default,
    /// and returns the id from the response body.
    /// </summary>
    private static async Task<long> AddAreaAsync(HttpClient admin, string name, long accessLevelId, bool forceAllNotification = false, bool notifyAllRegularization = false) =>
        (await admin.SendJsonAsync(HttpMethod.Post, "api/Local", new { name, currentAccessLevelId = accessLevelId, forceAllNotification, notifyAllRegularization })).GetProperty("id").GetInt64();

    /// <summary>
    /// Returns the text of every stored notification, not only this test's, so the assertions look
    /// for text that names the test's own tag.
    /// </summary>
    private static async Task<string[]> NotificationsAsync(HttpClient admin) =>
        (await admin.GetJsonAsync("api/Notification")).EnumerateArray().Select(n => n.GetProperty("notificationText").GetString()).ToArray();

    /// <summary>
    /// Single throws when the tag has no entry or more than one, so each call also checks that the
    /// current list holds exactly one row per tag.
    /// </summary>
    private static async Task<JsonElement> CurrentAsync(HttpClient admin, long beaconId) =>
        (await admin.GetJsonAsync("api/BeaconLocal/currentbeaconslocation")).EnumerateArray().Single(l => l.GetProperty("beaconId").GetInt64() == beaconId);

    [Fact]
    public async Task Reports_RaiseIntrusionItsEndEntryAndOfflineAlerts()
    {
        var admin = await _factory.SignInSeededAsync();
        // Vault needs level 2 and announces the end of an intrusion; Lobby needs level 1 and
        // announces every entry; Tom is in no group and asks for offline alerts.
        var vault = await AddAreaAsync(admin, "Vault", 2, notifyAllRegularization: true);
        var lobby = await AddAreaAsync(admin, "Lobby", 1, forceAllNotification: true);
        var tom = await admin.AddBeaconAsync("Tom", "A1A1A1A1A1A1", notifyOffline: true);

        // Tom has no group, so entering Vault is unauthorized and raises the intrusion alert.
        await admin.SendJsonAsync(HttpMethod.Post, $"api/BeaconLocal?beaconId={tom}&localId={vault}");
        Assert.Contains("Beacon Tom is in the unauthorized local Vault.", await NotificationsAsync(admin));
        Assert.False((await CurrentAsync(admin, tom)).GetProperty("authorized").GetBoolean());

        // The batch names the tag by MAC in lower case with colons, and it still matches Tom,
        // stored as A1A1A1A1A1A1. Leaving Vault ends the intrusion and entering Lobby is
        // announced, because of the two flags set above.
        await admin.SendJsonAsync(HttpMethod.Post, "api/Service/locationlist", new[] { new { beaconMac = "a1:a1:a1:a1:a1:a1", localId = lobby } });
        var texts = await NotificationsAsync(admin);
        Assert.Contains("Beacon Tom is not infringing on local Vault anymore.", texts);
        Assert.Contains("Beacon Tom entered local Lobby.", texts);

        // Area id 0 reports the tag offline. It is sent twice, yet there must be exactly one
        // offline alert, because Assert.Single with an expected value counts only the matching
        // texts.
        await admin.SendJsonAsync(HttpMethod.Post, $"api/BeaconLocal?beaconId={tom}&localId=0");
        await admin.SendJsonAsync(HttpMethod.Post, $"api/BeaconLocal?beaconId={tom}&localId=0");
        Assert.Single(await NotificationsAsync(admin), "Beacon Tom is offline.");
        Assert.False((await CurrentAsync(admin, tom)).GetProperty("online").GetBoolean());
    }

    /// <summary>
    /// Authorization uses the highest access level among the tag's groups. A group's override for
    /// an area replaces that group's general level there.
    /// </summary>
    [Fact]
    public async Task Authorization_IsTheHighestGroupLevel_AreaOverrideFirst()
    {
        var admin = await _factory.SignInSeededAsync();
        // Level 3 has value 3 and level 4 has value 7; the later steps compare these with the
        // seeded levels 1 and 2.
        await admin.SendJsonAsync(HttpMethod.Post, "api/AccessLevel", new { id = 3, name = "Staff", levelValue = 3 });
        await admin.SendJsonAsync(HttpMethod.Post, "api/AccessLevel", new { id = 4, name = "Security", levelValue = 7 });
        var lab = await AddAreaAsync(admin, "Lab", 3);
        var strongRoom = await AddAreaAsync(admin, "Strong room", 2);
        var ann = await admin.AddBeaconAsync("Ann", "B2B2B2B2B2B2");
        var everyone = (await admin.SendJsonAsync(HttpMethod.Post, "api/BeaconGroup", new { name = "Everyone", accessLevelId = 1 })).GetProperty("id").GetInt64();
        var staff = (await admin.SendJsonAsync(HttpMethod.Post, "api/BeaconGroup", new { name = "Staff", accessLevelId = 3 })).GetProperty("id").GetInt64();

        // Ann has no group yet, so she is unauthorized in Lab.
        await admin.SendJsonAsync(HttpMethod.Post, $"api/BeaconLocal?beaconId={ann}&localId={lab}");
        Assert.False((await CurrentAsync(admin, ann)).GetProperty("authorized").GetBoolean());

        // No new report follows, yet the current row turns authorized: joining Staff (level 3)
        // meets Lab's level 3, so group changes re-evaluate the current location.
        await admin.SendJsonAsync(HttpMethod.Post, "api/BeaconGroup/beaconbeacongroup", new { beaconId = ann, beaconGroupId = everyone });
        await admin.SendJsonAsync(HttpMethod.Post, "api/BeaconGroup/beaconbeacongroup", new { beaconId = ann, beaconGroupId = staff });
        Assert.True((await CurrentAsync(admin, ann)).GetProperty("authorized").GetBoolean());

        // Staff's override to level 1 in Lab leaves Ann with level 1 from both groups, which is
        // below Lab's level 3.
        await admin.SendJsonAsync(HttpMethod.Post, "api/BeaconGroup/beacongrouplocalaccesslevel", new { beaconGroupId = staff, localId = lab, accessLevelId = 1 });
        Assert.False((await CurrentAsync(admin, ann)).GetProperty("authorized").GetBoolean());

        // Staff's level 3 (value 3) falls short of Strong room's level 2, so the seeded level 2
        // must carry a higher value. Everyone's override to level 4 (value 7) is then enough.
        await admin.SendJsonAsync(HttpMethod.Post, $"api/BeaconLocal?beaconId={ann}&localId={strongRoom}");
        Assert.False((await CurrentAsync(admin, ann)).GetProperty("authorized").GetBoolean());
        await admin.SendJsonAsync(HttpMethod.Post, "api/BeaconGroup/beacongrouplocalaccesslevel", new { beaconGroupId = everyone, localId = strongRoom, accessLevelId = 4 });
        Assert.True((await CurrentAsync(admin, ann)).GetProperty("authorized").GetBoolean());
    }

    [Fact]
    public async Task Report_ToAnUnknownAreaOrOfAnUnknownTagIs400_TheOtherReadingsKept()
    {
        var admin = await _factory.SignInSeededAsync();
        var tag = await admin.AddBeaconAsync("Lost", "C3C3C3C3C3C3");
        // An unknown area id is refused with 400 and a message that names the id.
        var response = await admin.PostAsync($"api/BeaconLocal?beaconId={tag}&localId=9999", null);
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("LocalId 9999 not found in database", (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());

        // The batch fails on the unknown first MAC, yet the known reading after it is still
        // stored: the tag's current area becomes 1.
        var batch = await admin.PostAsJsonAsync("api/Service/locationlist", new[] { new { beaconMac = "0C0C0C0C0C0C", localId = 1 }, new { beaconMac = "C3C3C3C3C3C3", localId = 1 } });
        Assert.Equal(HttpStatusCode.BadRequest, batch.StatusCode);
        Assert.Equal("Beacon Mac 0C0C0C0C0C0C not found in database", (await batch.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
        Assert.Equal(1, (await CurrentAsync(admin, tag)).GetProperty("localId").GetInt64());
    }

    [Fact]
    public async Task CurrentLocations_AreListedForAllOrOneArea()
    {
        var admin = await _factory.SignInSeededAsync();
        var dock = await AddAreaAsync(admin, "Dock", 1);
        var inDock = await admin.AddBeaconAsync("Crate", "D4D4D4D4D4D4");
        var nowhere = await admin.AddBeaconAsync("Pallet", "E5E5E5E5E5E5");
        await admin.SendJsonAsync(HttpMethod.Post, $"api/BeaconLocal?beaconId={inDock}&localId={dock}");

        // The per-area route lists only the tag now in Dock. Pallet, which never reported, still
        // appears in the full list with the area name Offline.
        var inArea = await admin.GetJsonAsync($"api/BeaconLocal/currentbeaconslocation/{dock}");
        Assert.Equal("Dock", Assert.Single(inArea.EnumerateArray()).GetProperty("localName").GetString());
        Assert.Equal("Offline", (await CurrentAsync(admin, nowhere)).GetProperty("localName").GetString());
        Assert.Equal(dock, (await CurrentAsync(admin, inDock)).GetProperty("localId").GetInt64());
    }

    [Fact]
    public async Task History_IsPagedAndListedByPeriod()
    {
        var admin = await _factory.SignInSeededAsync();
        var yard = await AddAreaAsync(admin, "Yard", 1);
        var tag = await admin.AddBeaconAsync("Truck", "F6F6F6F6F6F6");
        // Three reports in order: area 1 (Hall), Yard, then 0 for offline.
        foreach (var local in new[] { 1, yard, 0 })
            await admin.SendJsonAsync(HttpMethod.Post, $"api/BeaconLocal?beaconId={tag}&localId={local}");

        // After the tag come page 1 and page size 2, then -1 and 0, then the period. Three rows at
        // two per page make two pages, and the first page holds the two newest reports, Offline
        // then Yard.
        var page = await admin.GetJsonAsync($"api/BeaconLocal/beaconhistory/{tag}/1/2/-1/0/2000-01-01/2100-01-01");
        Assert.Equal(3, page.GetProperty("totalRows").GetInt32());
        Assert.Equal(2, page.GetProperty("pages").GetInt32());
        Assert.Equal(new[] { "Offline", "Yard" }, page.GetProperty("result").EnumerateArray().Select(r => r.GetProperty("localName").GetString()));
        // Setting the fifth segment to 1 narrows the same three rows to two.
        var online = await admin.GetJsonAsync($"api/BeaconLocal/beaconhistory/{tag}/1/10/-1/1/2000-01-01/2100-01-01");
        Assert.Equal(2, online.GetProperty("totalRows").GetInt32());
        // A period that ends before any report returns no rows.
        var beforeAll = await admin.GetJsonAsync($"api/BeaconLocal/beaconhistory/{tag}/1/10/-1/0/2000-01-01/2001-01-01");
        Assert.Equal(0, beforeAll.GetProperty("totalRows").GetInt32());

        // The period list runs Hall, Yard, Offline, Offline, one entry more than the three stored
        // reports.
        var period = await admin.GetJsonAsync($"api/BeaconLocal/byPeriod?beaconId={tag}&startPeriod=2000-01-01&endPeriod=2100-01-01");
        Assert.Equal(new[] { "Hall", "Yard", "Offline", "Offline" }, period.EnumerateArray().Select(r => r.GetProperty("localName").GetString()));

        // The raw list is filtered to this tag because other tests in the class add rows too.
        // Deleting the first row by id removes it from the list.
        var rows = (await admin.GetJsonAsync("api/BeaconLocal")).EnumerateArray().Where(r => r.GetProperty("beaconId").GetInt64() == tag).ToArray();
        Assert.Equal(3, rows.Length);
        var first = rows[0].GetProperty("id").GetInt64();
        await admin.SendJsonAsync(HttpMethod.Delete, $"api/BeaconLocal/{first}");
        var left = await admin.GetJsonAsync("api/BeaconLocal");
        Assert.DoesNotContain(left.EnumerateArray(), r => r.GetProperty("id").GetInt64() == first);
    }
}
