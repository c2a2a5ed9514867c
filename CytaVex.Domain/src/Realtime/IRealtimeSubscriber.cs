using System.Collections.Generic;

namespace CytaVex.Realtime;

/// <summary>
/// A screen that listens while it is open.
/// </summary>
public interface IRealtimeSubscriber
{
    /// <summary>The collections whose changes this screen presents, empty for none.</summary>
    IReadOnlyCollection<string> WatchedEntityNames { get; }

    /// <summary>
    /// Receives only changes to the names listed in WatchedEntityNames.
    /// </summary>
    void OnEntityChanged(IReadOnlyList<EntityChange> changes);
}
