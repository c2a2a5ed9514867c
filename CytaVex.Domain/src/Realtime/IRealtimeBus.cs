using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Realtime;

/// <summary>
/// The connection to the realtime hub, owned by the app.
/// </summary>
public interface IRealtimeBus
{
    /// <summary>
    /// Whether the connection is up right now.
    /// </summary>
    bool IsConnected { get; }

    /// <summary>The endpoint the bus was configured with, for diagnostics.</summary>
    Uri Endpoint { get; }

    /// <summary>Raised when the connection goes up or down.</summary>
    event EventHandler ConnectionChanged;

    /// <summary>
    /// The changes to surface on screen.
    /// </summary>
    event EventHandler<IReadOnlyList<EntityChange>> EntityChanged;

    /// <summary>
    /// The roster changed.
    /// </summary>
    event EventHandler<IReadOnlyList<PresenceEntry>> PresenceChanged;

    /// <summary>
    /// Everyone connected on the company, the own entry included.
    /// </summary>
    IReadOnlyList<PresenceEntry> Roster { get; }

    /// <summary>The people on a screen.</summary>
    IReadOnlyList<PresenceEntry> OthersOn(string screen);

    /// <summary>The screen the own connection declared.</summary>
    string CurrentScreen { get; }

    /// <summary>
    /// Registers a screen that listens while it is open. The returned value ends the
    /// subscription.
    /// </summary>
    IDisposable Subscribe(IRealtimeSubscriber subscriber);

    /// <summary>Connects as this user, for this company.</summary>
    Task StartAsync(long userId, string userName, Guid companyId);

    /// <summary>
    /// Declares the screen the person is on to the room of its company.
    /// </summary>
    Task SetScreenAsync(string screen);

    /// <summary>
    /// Publishes saved changes through this user's connection. Called after the
    /// database confirmed the write, never before.
    /// </summary>
    Task PublishAsync(IReadOnlyList<EntityChange> changes);

    /// <summary>Leaves the room and disconnects.</summary>
    Task StopAsync();
}
