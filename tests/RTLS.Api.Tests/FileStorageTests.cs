/*
 * Round-trips a three-byte file through upload, metadata read, listing, download and delete, as an
 * admin.
 */
using System.Text.Json;

namespace RTLS.Api.Tests;

public class FileStorageTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public FileStorageTests(ApiFactory factory) => _factory = factory;

    [Fact]
    public async Task Files_AreUploadedListedDownloadedAndDeleted()
    {
        var admin = await _factory.SignInAsync();
        var content = new ByteArrayContent(new byte[] { 9, 8, 7 });
        content.Headers.ContentType = new("image/png");
        // The multipart field is named "File" and carries the file name floor.png and the
        // image/png type, both of which the download must return.
        var response = await admin.PostAsync("api/FileStorage", new MultipartFormDataContent { { content, "File", "floor.png" } });
        response.EnsureSuccessStatusCode();
        var id = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("id").GetInt64();

        var stored = await admin.GetJsonAsync($"api/FileStorage/{id}");
        Assert.Equal("floor.png", stored.GetProperty("fileName").GetString());
        // fileSize is the byte count of the upload: three bytes give 3.
        Assert.Equal(3, stored.GetProperty("fileSize").GetInt64());
        Assert.Contains((await admin.GetJsonAsync("api/FileStorage")).EnumerateArray(), f => f.GetProperty("id").GetInt64() == id);

        var download = await admin.GetAsync($"api/FileStorage/download/{id}");
        // The download returns the original file name in Content-Disposition, the stored media
        // type and the exact bytes.
        Assert.Equal("floor.png", download.Content.Headers.ContentDisposition.FileName);
        Assert.Equal("image/png", download.Content.Headers.ContentType.MediaType);
        Assert.Equal(new byte[] { 9, 8, 7 }, await download.Content.ReadAsByteArrayAsync());

        await admin.SendJsonAsync(HttpMethod.Delete, $"api/FileStorage/{id}");
        Assert.DoesNotContain((await admin.GetJsonAsync("api/FileStorage")).EnumerateArray(), f => f.GetProperty("id").GetInt64() == id);
    }
}
