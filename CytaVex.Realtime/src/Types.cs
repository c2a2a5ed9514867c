namespace CytaVex.Realtime;

/// <summary>
/// Change notification for an entity: which entity, which instance, what kind of change,
/// and optionally who made it.
/// </summary>
public sealed record EntityChange(
    string EntityName,
    string EntityId,
    string Kind,
    long? ByUserId,
    string? ByUserName = null);

/// <summary>
/// Presence snapshot entry: a connection, its user and the screen being viewed.
/// </summary>
public sealed record PresenceEntry(
    string ConnectionId,
    long UserId,
    string UserName,
    string Screen);
