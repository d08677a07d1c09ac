/*
 * Covers licensing in two ways: anonymous HTTP calls while no key is stored, and direct
 * construction of LicenseKey with bad input, which throws.
 */
using System.Text.Json;
using RTLS.Api.Licensing;

namespace RTLS.Api.Tests;

public class LicenseTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public LicenseTests(ApiFactory factory) => _factory = factory;

    [Fact]
    public async Task WithNoStoredKey_EveryLicenceCallRefuses()
    {
        var client = _factory.CreateClient();
        Assert.False((await client.GetJsonAsync("api/License")).GetBoolean());
        Assert.False((await client.GetJsonAsync("api/License/isFeatureEnabled/1")).GetBoolean());
        var info = await client.GetJsonAsync("api/License/info");
        Assert.False(info.GetProperty("isValid").GetBoolean());
        Assert.Equal(JsonValueKind.Null, info.GetProperty("serialNumber").ValueKind);
        Assert.Equal(JsonValueKind.Null, info.GetProperty("softwareKey").ValueKind);

        // A well-formed but unaccepted activation answers false rather than an error status, and
        // afterwards the licence is still invalid.
        var activate = await client.SendJsonAsync(HttpMethod.Post, "api/License/activate?company=Acme&serialNumber=ABC123&softwareKey=1234-5678-9ABC-DEF0-1234");
        Assert.False(activate.GetBoolean());
        Assert.False((await client.GetJsonAsync("api/License")).GetBoolean());
    }

    /// <summary>
    /// Each row pairs one bad input with its message: an empty company reports missing information,
    /// a malformed key reports an invalid format, and a well-formed key that does not fit the
    /// serial reports an invalid serial number.
    /// </summary>
    [Theory]
    [InlineData("", "ABC123", "0000-0000-0000-0000-0000", "The licence information was not found.")]
    [InlineData("Acme", "ABC123", "not-a-key", "The software key has an invalid format.")]
    [InlineData("Acme", "ABC123", "0000-0000-0000-0000-0000", "The serial number is invalid.")]
    public void Key_IsRefused(string company, string serialNumber, string softwareKey, string message)
    {
        var refused = Assert.Throws<VeltebexInvalidLicenseKeyException>(() => new LicenseKey(company, serialNumber, softwareKey));
        Assert.Equal(message, refused.Message);
    }
}
