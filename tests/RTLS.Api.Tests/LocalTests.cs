/*
 * Tests areas and access levels over HTTP as the first admin, without the seeded data. The class
 * shares one database, so each test creates its own access level with a distinct id (11, 21, 31,
 * 41, 51) and uses its own area names, since area names must be unique regardless of case.
 */
using System.Net.Http.Json;
using System.Text.Json;
using static RTLS.Api.Tests.HttpClientExtensions;

namespace RTLS.Api.Tests;

public class LocalTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public LocalTests(ApiFactory factory) => _factory = factory;

    /// <summary>
    /// POSTs an area and returns the id of the created row.
    /// </summary>
    private static async Task<long> AddAsync(HttpClient client, object local) =>
        (await client.SendJsonAsync(HttpMethod.Post, "api/Local", local)).GetProperty("id").GetInt64();

    [Fact]
    public async Task AccessLevels_AreStoredWithTheCallersId()
    {
        var admin = await _factory.SignInAsync();
        await admin.SendJsonAsync(HttpMethod.Post, "api/AccessLevel", new { id = 11, name = "Public", levelValue = 0 });
        await admin.SendJsonAsync(HttpMethod.Post, "api/AccessLevel", new { id = 12, name = "Lab", levelValue = 3 });
        await admin.SendJsonAsync(HttpMethod.Put, "api/AccessLevel/12", new { id = 12, name = "Lab", levelValue = 4 });

        // Ids chosen by the caller are kept, so level 12 is read back by that id with its updated
        // value.
        Assert.Equal(4, (await admin.GetJsonAsync("api/AccessLevel/12")).GetProperty("levelValue").GetInt32());
        // Access levels are also listed by the area controller.
        Assert.Contains(12L, Ids(await admin.GetJsonAsync("api/Local/accesslevels")));
        // Deleting an access level removes it from the list, and other levels stay.
        await admin.SendJsonAsync(HttpMethod.Delete, "api/AccessLevel/12");
        Assert.DoesNotContain(12L, Ids(await admin.GetJsonAsync("api/AccessLevel")));
        Assert.Contains(11L, Ids(await admin.GetJsonAsync("api/AccessLevel")));
    }

    [Fact]
    public async Task Areas_AreAddedChangedAndMarkedRemovedWithChildrenUnlinked()
    {
        var admin = await _factory.SignInAsync();
        await admin.SendJsonAsync(HttpMethod.Post, "api/AccessLevel", new { id = 21, name = "Open", levelValue = 0 });
        // A map is an area with isMap set; the room becomes its child through parentLocalId.
        var map = await AddAsync(admin, new { name = "Plant", currentAccessLevelId = 21, isMap = true });
        var room = await AddAsync(admin, new { name = "Room", currentAccessLevelId = 21, parentLocalId = map });

        await admin.SendJsonAsync(HttpMethod.Put, $"api/Local/{room}", new { id = room, name = "Store room", currentAccessLevelId = 21, parentLocalId = map });
        Assert.Equal("Store room", (await admin.GetJsonAsync($"api/Local/{room}")).GetProperty("name").GetString());

        // Deleting an area is soft: it leaves the list but stays readable by id with removed true.
        await admin.SendJsonAsync(HttpMethod.Delete, $"api/Local/{map}");
        Assert.DoesNotContain(map, Ids(await admin.GetJsonAsync("api/Local")));
        Assert.True((await admin.GetJsonAsync($"api/Local/{map}")).GetProperty("removed").GetBoolean());
        // The deleted area's children are unlinked, so the room's parentLocalId becomes null.
        Assert.Equal(JsonValueKind.Null, (await admin.GetJsonAsync($"api/Local/{room}")).GetProperty("parentLocalId").ValueKind);
    }

    [Fact]
    public async Task Areas_RefuseDuplicateNameOwnParentAndInFrontOfItself()
    {
        var admin = await _factory.SignInAsync();
        await admin.SendJsonAsync(HttpMethod.Post, "api/AccessLevel", new { id = 31, name = "Open", levelValue = 0 });
        var dock = await AddAsync(admin, new { name = "Dock", currentAccessLevelId = 31 });

        // "DOCK" is refused because name uniqueness ignores case.
        Assert.False((await admin.PostAsJsonAsync("api/Local", new { name = "DOCK", currentAccessLevelId = 31 })).IsSuccessStatusCode);
        // An area may not be its own parent, nor its own front.
        Assert.False((await admin.PutAsJsonAsync($"api/Local/{dock}", new { id = dock, name = "Dock", currentAccessLevelId = 31, parentLocalId = dock })).IsSuccessStatusCode);
        Assert.False((await admin.PutAsJsonAsync($"api/Local/{dock}", new { id = dock, name = "Dock", currentAccessLevelId = 31, frontLocalId = dock })).IsSuccessStatusCode);

        // The refused updates changed nothing: both links are still null.
        var stored = await admin.GetJsonAsync($"api/Local/{dock}");
        Assert.Equal(JsonValueKind.Null, stored.GetProperty("parentLocalId").ValueKind);
        Assert.Equal(JsonValueKind.Null, stored.GetProperty("frontLocalId").ValueKind);
        Assert.Single((await admin.GetJsonAsync("api/Local")).EnumerateArray(), l => l.GetProperty("name").GetString().ToUpper() == "DOCK");
    }

    [Fact]
    public async Task MapsAndNonMaps_AreListedApart()
    {
        var admin = await _factory.SignInAsync();
        await admin.SendJsonAsync(HttpMethod.Post, "api/AccessLevel", new { id = 41, name = "Open", levelValue = 0 });
        var floor = await AddAsync(admin, new { name = "Floor 1", currentAccessLevelId = 41, isMap = true });
        var office = await AddAsync(admin, new { name = "Office", currentAccessLevelId = 41, parentLocalId = floor });
        var yard = await AddAsync(admin, new { name = "Yard", currentAccessLevelId = 41 });

        var maps = Ids(await admin.GetJsonAsync("api/Local/maps"));
        Assert.Contains(floor, maps);
        Assert.DoesNotContain(office, maps);
        // nonmaps/{id} lists only the non-map children of that map, here just the office.
        Assert.Equal(new[] { office }, Ids(await admin.GetJsonAsync($"api/Local/nonmaps/{floor}")));
        // Without an id, every non-map is listed, including the yard that has no parent, but no
        // map.
        var nonMaps = Ids(await admin.GetJsonAsync("api/Local/nonmaps"));
        Assert.Contains(office, nonMaps);
        Assert.Contains(yard, nonMaps);
        Assert.DoesNotContain(floor, nonMaps);
    }

    [Fact]
    public async Task Relations_FollowParentsAndFronts()
    {
        var admin = await _factory.SignInAsync();
        await admin.SendJsonAsync(HttpMethod.Post, "api/AccessLevel", new { id = 51, name = "Open", levelValue = 0 });
        var site = await AddAsync(admin, new { name = "Site", currentAccessLevelId = 51, isMap = true });
        var wing = await AddAsync(admin, new { name = "Wing", currentAccessLevelId = 51, isMap = true, parentLocalId = site });
        var lab = await AddAsync(admin, new { name = "Lab", currentAccessLevelId = 51, parentLocalId = wing });
        var hall = await AddAsync(admin, new { name = "Lab hall", currentAccessLevelId = 51, parentLocalId = wing, frontLocalId = lab });

        // Descendants begin with the area itself and then go down the tree: site, its child wing,
        // then wing's children lab and hall.
        Assert.Equal(new[] { site, wing, lab, hall }, Ids(await admin.GetJsonAsync($"api/Local/descendants/{site}")));
        // Ascendants begin with the area itself and walk up the parents: lab, wing, site.
        Assert.Equal(new[] { lab, wing, site }, Ids(await admin.GetJsonAsync($"api/Local/ascendants/{lab}")));
        // behind/{lab} gives the lab and the areas whose front is the lab, here the hall;
        // inFront/{hall} gives the hall followed by its front, the lab.
        Assert.Equal(new[] { lab, hall }, Ids(await admin.GetJsonAsync($"api/Local/behind/{lab}")));
        Assert.Equal(new[] { hall, lab }, Ids(await admin.GetJsonAsync($"api/Local/inFront/{hall}")));
    }
}
