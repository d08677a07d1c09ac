/*
 * Covers user accounts over HTTP. The tests sign in and inspect the JWT, register users as an
 * admin, read users without secrets, change and remove accounts, promote and demote admins with a
 * guard for the last one, and store a per-user dashboard layout. SignInAsync with no arguments
 * signs in as the default admin, and with a name and password it signs in as that user. User names
 * come back in lower case. One ApiFactory is shared through xUnit's class fixture, so each test
 * registers its own names.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace RTLS.Api.Tests;

public class UserTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public UserTests(ApiFactory factory) => _factory = factory;

    /// <summary>
    /// Builds a registration body with fixed first and last names and a default password.
    /// </summary>
    private static object NewUser(string username, string password = "secret") =>
        new { firstName = "Ana", lastName = "Lima", username, password };

    [Fact]
    public async Task SignIn_TokenCarriesIdAndRole_WrongPasswordIs400()
    {
        var client = _factory.CreateClient();
        // The user name is sent in upper case and still signs in.
        var response = await client.PostAsJsonAsync("api/User/authenticate", new { username = "ADMIN", password = "admin" });
        var token = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();
        // The token's unique_name claim holds user id 1, and its role claim holds admin.
        var jwt = new JwtSecurityTokenHandler().ReadJwtToken(token);
        Assert.Equal("1", jwt.Claims.Single(c => c.Type == "unique_name").Value);
        Assert.Equal("admin", jwt.Claims.Single(c => c.Type == "role").Value);

        // A wrong password gives 400 with a fixed message.
        var wrong = await client.PostAsJsonAsync("api/User/authenticate", new { username = "admin", password = "nope" });
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        Assert.Equal("Username or password is incorrect", (await wrong.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
    }

    [Fact]
    public async Task Register_TakenNameOrEmptyPasswordIs400()
    {
        var admin = await _factory.SignInAsync();
        // Registered as Reg, the user comes back as reg with role user.
        var user = await admin.SendJsonAsync(HttpMethod.Post, "api/User/register", NewUser("Reg"));
        Assert.Equal("reg", user.GetProperty("username").GetString());
        Assert.Equal("user", user.GetProperty("role").GetString());
        await _factory.SignInAsync("reg", "secret");

        // The name reg is taken once case is ignored, and an empty password is refused; both
        // requests give 400.
        var taken = await admin.PostAsJsonAsync("api/User/register", NewUser("reg"));
        Assert.Equal(HttpStatusCode.BadRequest, taken.StatusCode);
        var empty = await admin.PostAsJsonAsync("api/User/register", NewUser("other", ""));
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);

        // A signed-in non-admin may not register users, and gets 403.
        var asUser = await (await _factory.SignInAsync("reg", "secret")).PostAsJsonAsync("api/User/register", NewUser("third"));
        Assert.Equal(HttpStatusCode.Forbidden, asUser.StatusCode);
    }

    [Fact]
    public async Task ListAndGet_NeverReturnHashSaltOrToken()
    {
        var admin = await _factory.SignInAsync();
        var users = await admin.GetJsonAsync("api/User");
        var one = await admin.GetJsonAsync("api/User/1");
        // The single user is appended to the list so that both routes get the same three checks.
        foreach (var user in users.EnumerateArray().Append(one))
        {
            Assert.Equal(JsonValueKind.Null, user.GetProperty("passwordHash").ValueKind);
            Assert.Equal(JsonValueKind.Null, user.GetProperty("passwordSalt").ValueKind);
            Assert.Equal(JsonValueKind.Null, user.GetProperty("token").ValueKind);
        }
        Assert.Equal("admin", one.GetProperty("username").GetString());
    }

    [Fact]
    public async Task ChangeOwnAccount_NeedsCurrentPassword()
    {
        var admin = await _factory.SignInAsync();
        var id = (await admin.SendJsonAsync(HttpMethod.Post, "api/User/register", NewUser("own"))).GetProperty("id").GetInt64();
        var user = await _factory.SignInAsync("own", "secret");

        // Changing the password needs the current one, and a wrong one gives 400.
        var wrong = await user.PutAsJsonAsync($"api/User/{id}", new { username = "own", currentPassword = "bad", password = "changed" });
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);

        // With the right current password, the password and first name change together. The new
        // password then signs in, and the admin sees Bea.
        var changed = await user.SendJsonAsync(HttpMethod.Put, $"api/User/{id}", new { username = "own", currentPassword = "secret", password = "changed", firstName = "Bea" });
        Assert.Equal("Bea", changed.GetProperty("firstName").GetString());
        await _factory.SignInAsync("own", "changed");
        Assert.Equal("Bea", (await admin.GetJsonAsync($"api/User/{id}")).GetProperty("firstName").GetString());
    }

    [Fact]
    public async Task PromoteAndDemote_LastAdminCannotBeDemoted()
    {
        var admin = await _factory.SignInAsync();
        var id = (await admin.SendJsonAsync(HttpMethod.Post, "api/User/register", NewUser("promoted"))).GetProperty("id").GetInt64();

        // Promotion and demotion each return the updated user, and a fresh read confirms the role.
        Assert.Equal("admin", (await admin.SendJsonAsync(HttpMethod.Put, $"api/User/promoteAdmin/{id}")).GetProperty("role").GetString());
        Assert.Equal("admin", (await admin.GetJsonAsync($"api/User/{id}")).GetProperty("role").GetString());
        Assert.Equal("user", (await admin.SendJsonAsync(HttpMethod.Put, $"api/User/demoteAdmin/{id}")).GetProperty("role").GetString());
        Assert.Equal("user", (await admin.GetJsonAsync($"api/User/{id}")).GetProperty("role").GetString());

        // A removed user whose name was taken again is not brought back by a promotion.
        await admin.SendJsonAsync(HttpMethod.Delete, $"api/User/{id}");
        // The name is free again after the delete, so a new account takes it. Promoting the old id
        // is then refused with 400, and only one user named promoted is listed.
        await admin.SendJsonAsync(HttpMethod.Post, "api/User/register", NewUser("promoted"));
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PutAsync($"api/User/promoteAdmin/{id}", null)).StatusCode);
        Assert.Single((await admin.GetJsonAsync("api/User")).EnumerateArray(), u => u.GetProperty("username").GetString() == "promoted");

        // With promoted demoted above, user 1 is the only admin left, so demoting it is refused
        // with a fixed message.
        var last = await admin.PutAsync("api/User/demoteAdmin/1", null);
        Assert.Equal(HttpStatusCode.BadRequest, last.StatusCode);
        Assert.Equal("Can't remove last Admin", (await last.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
    }

    [Fact]
    public async Task Remove_ByCredentialsOrById_NeverTheLastAdmin()
    {
        var admin = await _factory.SignInAsync();
        await admin.SendJsonAsync(HttpMethod.Post, "api/User/register", NewUser("leaving"));
        var byId = (await admin.SendJsonAsync(HttpMethod.Post, "api/User/register", NewUser("removed"))).GetProperty("id").GetInt64();

        // A user removes their own account by sending their name and current password in the
        // DELETE body. The admin removes another account by id.
        await (await _factory.SignInAsync("leaving", "secret")).SendJsonAsync(HttpMethod.Delete, "api/User", new { username = "leaving", currentPassword = "secret" });
        await admin.SendJsonAsync(HttpMethod.Delete, $"api/User/{byId}");
        // The removed account can no longer sign in.
        var left = await _factory.CreateClient().PostAsJsonAsync("api/User/authenticate", new { username = "leaving", password = "secret" });
        Assert.Equal(HttpStatusCode.BadRequest, left.StatusCode);
        Assert.DoesNotContain((await admin.GetJsonAsync("api/User")).EnumerateArray(), u => u.GetProperty("id").GetInt64() == byId);

        // Deleting user 1 fails, and the admin can still sign in afterwards.
        var last = await admin.DeleteAsync("api/User/1");
        Assert.False(last.IsSuccessStatusCode);
        await _factory.SignInAsync();
    }

    [Fact]
    public async Task DashboardLayout_IsKeptPerSignedInUser()
    {
        var admin = await _factory.SignInAsync();
        // The layout is sent as a JSON string body and comes back as the same string for the
        // signed-in user.
        await admin.SendJsonAsync(HttpMethod.Put, "api/User/dashboardWidgetList", "[\"map\",\"alerts\"]");
        Assert.Equal("[\"map\",\"alerts\"]", (await admin.GetJsonAsync("api/User/dashboardWidgetList")).GetString());
    }
}
