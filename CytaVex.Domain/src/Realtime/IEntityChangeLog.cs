using System.Collections.Generic;

namespace CytaVex.Realtime;

/// <summary>
/// The changes a save recorded and the database then confirmed. Read once, then
/// cleared.
/// </summary>
public interface IEntityChangeLog
{
    /// <summary>
    /// A second call returns only what was recorded after the first one.
    /// </summary>
    IReadOnlyList<EntityChange> DrainChanges();
}
