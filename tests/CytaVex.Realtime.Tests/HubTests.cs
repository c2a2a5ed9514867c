/*
 * Integration tests that launch the realtime hub as a separate dotnet process on a free loopback
 * port and connect RealtimeBus clients to it. StartHubAsync polls the health endpoint until the
 * hub answers. JoinAsync waits until each bus is connected and sees itself in the roster. Until
 * polls a condition and then asserts it. The tests cover presence per company and screen, delivery
 * of published changes only to watching screens of the same company, and reconnection after the
 * hub restarts. Dispose stops every bus and kills the hub if it is still running.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using CytaVex.Apps.Services;
using CytaVex.Realtime.Hub;

namespace CytaVex.Realtime.Tests;

/// <summary>The hub program on a free port of this machine, joined by the desktop's own bus.</summary>
public sealed class HubTests : IDisposable
{
    private readonly int _port;
    private Process _hub;
    private readonly List<RealtimeBus> _buses = new();

    public HubTests()
    {
        // Binding to port 0 makes the OS assign a free port. That port is read and the listener is
        // stopped so the hub can bind to it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
    }

    private async Task StartHubAsync()
    {
        // The hub assembly is run through dotnet with its port passed as a configuration argument.
        // Standard output is redirected and read asynchronously by BeginOutputReadLine.
        _hub = Process.Start(new ProcessStartInfo("dotnet",
            $"\"{typeof(PresenceHub).Assembly.Location}\" --Realtime:Port={_port}") { RedirectStandardOutput = true });
        _hub.BeginOutputReadLine();
        using var http = new HttpClient();
        // The health check is tried up to 100 times, 100 ms apart, which is about ten seconds.
        // Connection errors while the hub is still starting are ignored, and a TimeoutException is
        // thrown if it never answers "OK".
        for (var i = 0; i < 100; i++)
        {
            try
            {
                if ((await http.GetStringAsync($"http://localhost:{_port}/health")) == "OK") return;
            }
            catch (HttpRequestException) { }
            await Task.Delay(100);
        }
        throw new TimeoutException("hub did not start");
    }

    private void StopHub()
    {
        // The whole process tree is killed, and the call waits for exit so the port is released
        // before any restart.
        _hub.Kill(true);
        _hub.WaitForExit();
    }

    private async Task<RealtimeBus> JoinAsync(long userId, string name, Guid company)
    {
        var bus = new RealtimeBus(RealtimeEndpoint.Resolve("localhost", _port));
        _buses.Add(bus);
        await bus.StartAsync(userId, name, company);
        // Joining counts as done only when the bus is connected and its own user appears in the
        // roster.
        await Until(() => bus.IsConnected && bus.Roster.Any(p => p.UserId == userId));
        return bus;
    }

    private static async Task Until(Func<bool> condition)
    {
        // The condition is checked up to 150 times, 100 ms apart, which is about fifteen seconds.
        // It is then asserted once more, so a timeout fails the test.
        for (var i = 0; i < 150 && !condition(); i++) await Task.Delay(100);
        Assert.True(condition());
    }

    [Fact]
    public async Task Clients_see_who_else_of_their_company_is_on_their_screen()
    {
        await StartHubAsync();
        var company = Guid.NewGuid();
        var alice = await JoinAsync(1, "Alice", company);
        var bob = await JoinAsync(2, "Bob", company);
        var carol = await JoinAsync(3, "Carol", Guid.NewGuid());
        var screen = ScreenKey.For("SiteDetailsViewModel", "Site", Guid.NewGuid());

        await alice.SetScreenAsync(screen);
        await bob.SetScreenAsync(screen);
        await carol.SetScreenAsync(screen);

        await Until(() => alice.OthersOn(screen).Count == 1);
        Assert.Equal("Bob", alice.OthersOn(screen).Single().UserName);
        // The roster holds only Alice and Bob, because Carol belongs to another company even
        // though she is on the same screen.
        Assert.Equal(2, alice.Roster.Count);
        Assert.Empty(carol.OthersOn(screen));
    }

    [Fact]
    public async Task A_published_change_reaches_the_watching_screens_of_the_same_company_only()
    {
        await StartHubAsync();
        var company = Guid.NewGuid();
        var writer = await JoinAsync(1, "Writer", company);
        var colleague = await JoinAsync(2, "Colleague", company);
        var stranger = await JoinAsync(3, "Stranger", Guid.NewGuid());
        var colleagueScreen = new Screen("Client");
        var otherScreen = new Screen("Supplier");
        var strangerScreen = new Screen("Client");
        colleague.Subscribe(colleagueScreen);
        colleague.Subscribe(otherScreen);
        stranger.Subscribe(strangerScreen);
        var writerEvents = 0;
        writer.EntityChanged += (_, _) => writerEvents++;

        await writer.PublishAsync(new[] { new EntityChange("Client", "42", "Updated", 1) });

        await Until(() => colleagueScreen.Received.Count == 1);
        // The extra wait gives any wrongly routed change time to arrive before the empty checks
        // run.
        await Task.Delay(300);
        Assert.Equal("42", colleagueScreen.Received.Single().EntityId);
        Assert.Empty(otherScreen.Received);
        Assert.Empty(strangerScreen.Received);
        // The writer's own handler must not fire for a change it published.
        Assert.Equal(0, writerEvents);
    }

    [Fact]
    public async Task The_bus_reports_the_hub_down_and_announces_again_after_it_restarts()
    {
        await StartHubAsync();
        var company = Guid.NewGuid();
        var bus = await JoinAsync(1, "Alice", company);
        await bus.SetScreenAsync("pipeline");

        StopHub();
        await Until(() => !bus.IsConnected);
        await StartHubAsync();

        // After the restart the bus must reconnect and announce again with its earlier screen,
        // with no further call from the test.
        await Until(() => bus.IsConnected && bus.Roster.Any(p => p.UserId == 1 && p.Screen == "pipeline"));
    }

    public void Dispose()
    {
        // The buses are stopped synchronously first, then the hub, and the hub is killed only if
        // it is still running.
        foreach (var bus in _buses) bus.StopAsync().Wait();
        if (_hub is { HasExited: false }) StopHub();
    }

    private sealed class Screen(string entity) : IRealtimeSubscriber
    {
        public List<EntityChange> Received { get; } = new();

        public IReadOnlyCollection<string> WatchedEntityNames { get; } = new[] { entity };

        public void OnEntityChanged(IReadOnlyList<EntityChange> changes) => Received.AddRange(changes);
    }
}
