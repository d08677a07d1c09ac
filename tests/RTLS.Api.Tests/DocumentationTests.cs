/*
 * Checks, without signing in, that the served OpenAPI document carries the contact and licence
 * configured under ApiDocumentation, and that the Swagger UI page loads.
 */
namespace RTLS.Api.Tests;

public class DocumentationTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public DocumentationTests(ApiFactory factory) => _factory = factory;

    [Fact]
    public async Task OpenApiDocument_CarriesContactAndLicenceFromSettings()
    {
        // No token is attached; both Swagger endpoints answer anonymous calls.
        var client = _factory.CreateClient();
        var info = (await client.GetJsonAsync("swagger/v1/swagger.json")).GetProperty("info");
        Assert.Equal("RTLS back end", info.GetProperty("contact").GetProperty("name").GetString());
        Assert.Equal("https://example.com/contact", info.GetProperty("contact").GetProperty("url").GetString());
        Assert.Equal("Proprietary", info.GetProperty("license").GetProperty("name").GetString());
        Assert.True(info.GetProperty("title").GetString().Length > 0);
        (await client.GetAsync("swagger/index.html")).EnsureSuccessStatusCode();
    }
}
