/*
 * Exercises tags, groups, tag-to-group links, per-area group access and gateways over HTTP, signed
 * in as the seeded admin. The class fixture gives every test in the class one ApiFactory and
 * therefore one database. Each test creates its own rows with distinct MACs and names, and asserts
 * with Contains where rows from other tests may also be listed. SignInSeededAsync supplies access
 * levels 1 and 2 and area 1, which the group tests refer to by id.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using static RTLS.Api.Tests.HttpClientExtensions;

namespace RTLS.Api.Tests;

public class BeaconTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public BeaconTests(ApiFactory factory) => _factory = factory;

    [Fact]
    public async Task Tags_KeepMacsUpperCaseAlphanumeric_DeleteMarksRemoved()
    {
        var admin = await _factory.SignInSeededAsync();
        // The MAC is entered with colons, dashes and lower case; the stored form drops the
        // separators and is upper case, so "aa:bb-cc:01:02:03" becomes "AABBCC010203".
        var id = await admin.AddBeaconAsync("Forklift", "aa:bb-cc:01:02:03");
        var tag = await admin.GetJsonAsync($"api/Beacon/{id}");
        Assert.Equal("AABBCC010203", tag.GetProperty("mac").GetString());
        // Lookup by MAC normalises its argument the same way, so a dashed lower-case form finds
        // the same tag.
        Assert.Equal(id, (await admin.GetJsonAsync("api/Beacon/getbymac/aa-bb-cc-01-02-03")).GetProperty("id").GetInt64());

        // PUT sends the whole object with the id repeated in the body; the lower-case MAC matches
        // the stored one after normalising.
        await admin.SendJsonAsync(HttpMethod.Put, $"api/Beacon/{id}", new { id, name = "Forklift 2", mac = "aabbcc010203", tracked = true, size = 2 });
        Assert.Equal("Forklift 2", (await admin.GetJsonAsync($"api/Beacon/{id}")).GetProperty("name").GetString());

        // Deleting a tag is soft: it is still readable by id with removed set to true, and it
        // still appears in the default list.
        await admin.SendJsonAsync(HttpMethod.Delete, $"api/Beacon/{id}");
        Assert.True((await admin.GetJsonAsync($"api/Beacon/{id}")).GetProperty("removed").GetBoolean());
        Assert.Contains(id, Ids(await admin.GetJsonAsync("api/Beacon")));
    }

    [Fact]
    public async Task Tags_SameMacTwiceIsRefused()
    {
        var admin = await _factory.SignInSeededAsync();
        await admin.AddBeaconAsync("Cart", "0A0B0C0D0E0F");
        // The MAC differs from the stored one only in case and colons, so after normalising it
        // collides and the POST is refused; only non-success is checked, not a specific status.
        Assert.False((await admin.PostAsJsonAsync("api/Beacon", new { name = "Cart copy", mac = "0a:0b:0c:0d:0e:0f", tracked = true, size = 1 })).IsSuccessStatusCode);
    }

    [Fact]
    public async Task Groups_AreAddedChangedAndRemoved()
    {
        var admin = await _factory.SignInSeededAsync();
        // POST returns the created group, so its id is read from the answer rather than looked up.
        var id = (await admin.SendJsonAsync(HttpMethod.Post, "api/BeaconGroup", new { name = "Staff", accessLevelId = 1 })).GetProperty("id").GetInt64();
        await admin.SendJsonAsync(HttpMethod.Put, $"api/BeaconGroup/{id}", new { id, name = "Staff", accessLevelId = 2 });
        var group = await admin.GetJsonAsync($"api/BeaconGroup/{id}");
        // Levels 1 and 2 come from the seed; after the group moves to level 2, the read includes
        // the level's navigation with levelValue 5.
        Assert.Equal(5, group.GetProperty("accessLevel").GetProperty("levelValue").GetInt32());
        Assert.Contains(id, Ids(await admin.GetJsonAsync("api/BeaconGroup")));

        // Unlike a tag, a deleted group no longer appears in the list.
        await admin.SendJsonAsync(HttpMethod.Delete, $"api/BeaconGroup/{id}");
        Assert.DoesNotContain(id, Ids(await admin.GetJsonAsync("api/BeaconGroup")));
    }

    [Fact]
    public async Task Membership_LinksTagsAndGroups_UnknownTagOrGroupIs400()
    {
        var admin = await _factory.SignInSeededAsync();
        var tag = await admin.AddBeaconAsync("Badge", "11:22:33:44:55:66");
        var group = (await admin.SendJsonAsync(HttpMethod.Post, "api/BeaconGroup", new { name = "Visitors", accessLevelId = 1 })).GetProperty("id").GetInt64();

        // Before linking, the new tag is listed among the tags not in this group.
        Assert.Contains(tag, Ids(await admin.GetJsonAsync($"api/BeaconGroup/beaconnotinbeacongroup/{group}")));
        var link = (await admin.SendJsonAsync(HttpMethod.Post, "api/BeaconGroup/beaconbeacongroup", new { beaconId = tag, beaconGroupId = group })).GetProperty("id").GetInt64();
        // The listings by group and by tag return link rows, so ids are taken from beaconId and
        // beaconGroupId rather than id.
        Assert.Equal(new[] { tag }, Ids(await admin.GetJsonAsync($"api/BeaconGroup/beaconbeacongroup/beacongroup/{group}"), "beaconId"));
        Assert.Equal(new[] { group }, Ids(await admin.GetJsonAsync($"api/BeaconGroup/beaconbeacongroup/beacon/{tag}"), "beaconGroupId"));
        Assert.Contains(link, Ids(await admin.GetJsonAsync("api/BeaconGroup/beaconbeacongroup")));
        Assert.DoesNotContain(tag, Ids(await admin.GetJsonAsync($"api/BeaconGroup/beaconnotinbeacongroup/{group}")));
        Assert.DoesNotContain(group, Ids(await admin.GetJsonAsync($"api/BeaconGroup/beacongroupnotwithbeacon/{tag}")));

        // Id 9999 on either side names no row, and the answer is 400 rather than a failed insert.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/BeaconGroup/beaconbeacongroup", new { beaconId = 9999, beaconGroupId = group })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("api/BeaconGroup/beaconbeacongroup", new { beaconId = tag, beaconGroupId = 9999 })).StatusCode);

        await admin.SendJsonAsync(HttpMethod.Delete, $"api/BeaconGroup/beaconbeacongroup/{link}");
        Assert.Empty((await admin.GetJsonAsync($"api/BeaconGroup/beaconbeacongroup/beacongroup/{group}")).EnumerateArray());
    }

    [Fact]
    public async Task GroupAreaAccess_KeepsOneRowPerAreaAndGroup()
    {
        var admin = await _factory.SignInSeededAsync();
        var group = (await admin.SendJsonAsync(HttpMethod.Post, "api/BeaconGroup", new { name = "Cleaners", accessLevelId = 1 })).GetProperty("id").GetInt64();
        var first = (await admin.SendJsonAsync(HttpMethod.Post, "api/BeaconGroup/beacongrouplocalaccesslevel", new { beaconGroupId = group, localId = 1, accessLevelId = 1 })).GetProperty("id").GetInt64();
        // A second POST for the same group and area, with another level, updates the existing row:
        // the same id comes back.
        var second = (await admin.SendJsonAsync(HttpMethod.Post, "api/BeaconGroup/beacongrouplocalaccesslevel", new { beaconGroupId = group, localId = 1, accessLevelId = 2 })).GetProperty("id").GetInt64();
        Assert.Equal(first, second);

        var rows = await admin.GetJsonAsync($"api/BeaconGroup/beacongrouplocalaccesslevel/beacongroup/{group}");
        // Only one row exists for the group, and it now carries level 2.
        Assert.Equal(2, Assert.Single(rows.EnumerateArray()).GetProperty("accessLevelId").GetInt64());
        // PUT sets the level back to 1 and turns on forceNotification; the row is then found again
        // through the listing for area 1.
        await admin.SendJsonAsync(HttpMethod.Put, $"api/BeaconGroup/beacongrouplocalaccesslevel/{first}", new { id = first, beaconGroupId = group, localId = 1, accessLevelId = 1, forceNotification = true });
        var row = (await admin.GetJsonAsync("api/BeaconGroup/beacongrouplocalaccesslevel/local/1")).EnumerateArray().Single(r => r.GetProperty("id").GetInt64() == first);
        Assert.True(row.GetProperty("forceNotification").GetBoolean());
        Assert.Contains(first, Ids(await admin.GetJsonAsync("api/BeaconGroup/beacongrouplocalaccesslevel")));

        await admin.SendJsonAsync(HttpMethod.Delete, $"api/BeaconGroup/beacongrouplocalaccesslevel/{first}");
        Assert.Empty((await admin.GetJsonAsync($"api/BeaconGroup/beacongrouplocalaccesslevel/beacongroup/{group}")).EnumerateArray());
    }

    [Fact]
    public async Task Gateways_AreKeptAndGoOnlineByMac()
    {
        var admin = await _factory.SignInSeededAsync();
        var id = (await admin.SendJsonAsync(HttpMethod.Post, "api/Gateway", new { mac = "GW01" })).GetProperty("id").GetInt64();
        // The online endpoint is keyed by the MAC in the path, not by id.
        await admin.SendJsonAsync(HttpMethod.Post, "api/Gateway/online/GW01/true");
        Assert.True((await admin.GetJsonAsync($"api/Gateway/{id}")).GetProperty("onLine").GetBoolean());
        await admin.SendJsonAsync(HttpMethod.Put, $"api/Gateway/{id}", new { id, mac = "GW02", onLine = true });
        Assert.Equal("GW02", (await admin.GetJsonAsync($"api/Gateway/{id}")).GetProperty("mac").GetString());
        Assert.Contains(id, Ids(await admin.GetJsonAsync("api/Gateway")));

        await admin.SendJsonAsync(HttpMethod.Delete, $"api/Gateway/{id}");
        // Even with getRemoved=true the deleted gateway is absent, so gateway deletion is not soft
        // the way tag deletion is.
        Assert.DoesNotContain(id, Ids(await admin.GetJsonAsync("api/Gateway?getRemoved=true")));
    }
}
