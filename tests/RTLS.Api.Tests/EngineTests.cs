/*
 * Drives the endpoints that start, stop and probe the rtls and trainer processes, and the training
 * start that launches the trainer. These are real processes found through the PATH that ApiFactory
 * extends, so checks that depend on a process use EventuallyAsync instead of assuming an immediate
 * effect.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace RTLS.Api.Tests;

/// <summary>
/// Starts and stops the engine stand-ins of stubs/engines, which run as processes named rtls and
/// trainer; the only class that does.
/// </summary>
public class EngineTests : IClassFixture<ApiFactory>
{
    private readonly ApiFactory _factory;

    public EngineTests(ApiFactory factory) => _factory = factory;

    private static async Task<bool> EventuallyAsync(Func<Task<bool>> condition)
    {
        // Polls up to 50 times with 100 ms between tries, about five seconds, returning true at
        // the first success and false on timeout, so a slow process fails the assertion rather
        // than hanging.
        for (var i = 0; i < 50; i++)
        {
            if (await condition())
                return true;
            await Task.Delay(100);
        }
        return false;
    }

    [Fact]
    public async Task EngineAndTrainer_StartRunAndStop_OtherNamesAre400()
    {
        var admin = await _factory.SignInAsync();
        foreach (var name in new[] { "rtls", "trainer" })
        {
            // Start takes the executable name with .exe, while stop and isrunning take the bare
            // process name.
            Assert.Equal("Service started", (await admin.SendJsonAsync(HttpMethod.Post, $"api/Service/startservice/{name}.exe")).GetString());
            Assert.True((await admin.GetJsonAsync($"api/Service/isrunning/{name}")).GetBoolean());
            Assert.Equal("Service stopped", (await admin.SendJsonAsync(HttpMethod.Post, $"api/Service/stopservice/{name}")).GetString());
            Assert.False((await admin.GetJsonAsync($"api/Service/isrunning/{name}")).GetBoolean());
        }

        // Any name other than the two is refused with 400, and so is a form that belongs to the
        // other endpoint, such as stopping "rtls.exe".
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("api/Service/startservice/sh", null)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsync("api/Service/stopservice/rtls.exe", null)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.GetAsync("api/Service/isrunning/sleep")).StatusCode);
    }

    [Fact]
    public async Task TrainStart_LaunchesTheTrainerWithPortRunAndAuth()
    {
        var admin = await _factory.SignInAsync();
        var run = (await admin.SendJsonAsync(HttpMethod.Post, "api/Train", new { description = "Calibration" })).GetInt64();
        var console = new StringWriter();
        var original = Console.Out;
        // Console.Out is process-wide and written from other threads, so a synchronized writer
        // captures the launch line, and the finally block restores the original.
        Console.SetOut(TextWriter.Synchronized(console));
        try
        {
            await admin.SendJsonAsync(HttpMethod.Post, $"api/Train/trainstart/{run}");
            // The launch line must show trainer.exe, a numeric port, this run's id and a Bearer
            // JWT.
            Assert.True(await EventuallyAsync(() => Task.FromResult(Regex.IsMatch(console.ToString(), $@"trainer\.exe \d+ {run} Bearer ey"))), console.ToString());
            Assert.True(await EventuallyAsync(async () => (await admin.GetJsonAsync("api/Service/isrunning/trainer")).GetBoolean()));
        }
        finally
        {
            Console.SetOut(original);
            // The trainer is stopped even on failure, so later tests do not find it running.
            await admin.SendJsonAsync(HttpMethod.Post, "api/Service/stopservice/trainer");
        }
    }
}
