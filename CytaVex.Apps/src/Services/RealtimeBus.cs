using System.Data.Common;
using System.Reactive.Disposables;
using CytaVex.Realtime;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;

namespace CytaVex.Apps.Services;

/// <summary>
/// The desktop side of the presence hub (SignalR): one connection per signed-in company that
/// announces the user, declares the screen, publishes saved changes and hands what the hub sends
/// (roster, other clients' changes) to the open screens. Without an endpoint it stays inert.
/// While the hub is unreachable it tries again every few seconds, and announces again after a
/// reconnection.
/// </summary>
public sealed class RealtimeBus : IRealtimeBus, IRetryPolicy
{
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(2);

    private readonly List<IRealtimeSubscriber> _subscribers = new();
    private HubConnection _connection;
    private CancellationTokenSource _session;
    private object _announce;

    public RealtimeBus(Uri endpoint) => Endpoint = endpoint;

    /// <summary>The hub on the database host and the configured port, or null when real-time is off.</summary>
    public static Uri ResolveEndpoint(IConfiguration configuration)
    {
        if (!configuration.GetValue(RealtimeContract.EnabledSettingKey, true)) return null;
        var builder = new DbConnectionStringBuilder();
        try { builder.ConnectionString = configuration.GetConnectionString("Default") ?? string.Empty; }
        catch (ArgumentException) { return null; }
        var host = new[] { "Server", "Data Source", "Host" }
            .Select(key => builder.TryGetValue(key, out var value) ? value?.ToString() : null)
            .FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
        // "tcp:host,1433" names the host before its SQL Server port.
        return RealtimeEndpoint.Resolve(host?.Replace("tcp:", string.Empty).Split(',')[0],
            configuration.GetValue(RealtimeContract.PortSettingKey, RealtimeContract.DefaultPort));
    }

    public bool IsConnected => _connection?.State == HubConnectionState.Connected;

    public Uri Endpoint { get; }

    public event EventHandler ConnectionChanged;

    public event EventHandler<IReadOnlyList<EntityChange>> EntityChanged;

    public event EventHandler<IReadOnlyList<PresenceEntry>> PresenceChanged;

    public IReadOnlyList<PresenceEntry> Roster { get; private set; } = Array.Empty<PresenceEntry>();

    public string CurrentScreen { get; private set; }

    public IReadOnlyList<PresenceEntry> OthersOn(string screen) =>
        Roster.Where(entry => entry.Screen == screen && entry.ConnectionId != _connection?.ConnectionId).ToList();

    public IDisposable Subscribe(IRealtimeSubscriber subscriber)
    {
        lock (_subscribers) _subscribers.Add(subscriber);
        return Disposable.Create(() => { lock (_subscribers) _subscribers.Remove(subscriber); });
    }

    public async Task StartAsync(long userId, string userName, Guid companyId)
    {
        await StopAsync();
        if (Endpoint is null) return;

        _announce = new { UserId = userId, UserName = userName };
        var connection = _connection = new HubConnectionBuilder()
            .WithUrl(new UriBuilder(Endpoint) { Query = "companyId=" + companyId.ToString("N") }.Uri)
            .WithAutomaticReconnect(this)
            .Build();
        connection.On<IReadOnlyList<EntityChange>>(RealtimeContract.EntityChanged, OnEntityChanged);
        connection.On<IReadOnlyList<PresenceEntry>>(RealtimeContract.PresenceChanged, roster =>
        {
            Roster = roster;
            PresenceChanged?.Invoke(this, roster);
        });
        connection.Reconnecting += _ => RaiseConnectionChanged();
        connection.Closed += _ => RaiseConnectionChanged();
        connection.Reconnected += _ => JoinAsync(connection);

        var session = _session = new CancellationTokenSource();
        _ = ConnectAsync(connection, session.Token);
    }

    public async Task SetScreenAsync(string screen)
    {
        CurrentScreen = screen;
        // The hub keeps the last declared screen; a screen without a key is not declared.
        if (screen is null || !IsConnected) return;
        try
        {
            await _connection.InvokeAsync(RealtimeContract.Viewing, new { Screen = screen });
        }
        catch (Exception)
        {
            // A lost connection announces again with the current screen once it is back.
        }
    }

    public async Task PublishAsync(IReadOnlyList<EntityChange> changes)
    {
        if (changes is not { Count: > 0 } || !IsConnected) return;
        try
        {
            await _connection.InvokeAsync(RealtimeContract.Publish, changes);
        }
        catch (Exception)
        {
            // The write is saved; the other clients see it at their next reload.
        }
    }

    public async Task StopAsync()
    {
        _session?.Cancel();
        _session = null;
        if (_connection is { } connection)
        {
            _connection = null;
            await connection.DisposeAsync();
        }
        Roster = Array.Empty<PresenceEntry>();
        await RaiseConnectionChanged();
    }

    TimeSpan? IRetryPolicy.NextRetryDelay(RetryContext retryContext) => RetryDelay;

    private async Task ConnectAsync(HubConnection connection, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                await connection.StartAsync(token);
                await JoinAsync(connection);
                return;
            }
            catch (Exception) when (!token.IsCancellationRequested)
            {
                await RaiseConnectionChanged();
                try { await Task.Delay(RetryDelay, token); }
                catch (OperationCanceledException) { return; }
            }
            catch (Exception)
            {
                return;
            }
        }
    }

    /// <summary>Announces the user (again after a reconnection, on a new connection id) and the screen.</summary>
    private async Task JoinAsync(HubConnection connection)
    {
        await connection.InvokeAsync(RealtimeContract.Announce, _announce);
        if (CurrentScreen is not null)
            await connection.InvokeAsync(RealtimeContract.Viewing, new { Screen = CurrentScreen });
        await RaiseConnectionChanged();
    }

    private Task RaiseConnectionChanged()
    {
        ConnectionChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    /// <summary>Each screen receives only the changes to the entities it watches.</summary>
    private void OnEntityChanged(IReadOnlyList<EntityChange> changes)
    {
        IRealtimeSubscriber[] subscribers;
        lock (_subscribers) subscribers = _subscribers.ToArray();
        foreach (var subscriber in subscribers)
        {
            var watched = changes.Where(change => subscriber.WatchedEntityNames.Contains(change.EntityName)).ToList();
            if (watched.Count > 0) subscriber.OnEntityChanged(watched);
        }
        EntityChanged?.Invoke(this, changes);
    }
}
