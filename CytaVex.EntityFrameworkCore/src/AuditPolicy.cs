namespace CytaVex.EntityFrameworkCore;

/// <summary>
/// What the activity log audits (consumed by <see cref="PlatformDbContext"/>).
/// </summary>
public static class AuditPolicy
{
    /// <summary>True when the entity with this CLR name is audited.</summary>
    public static bool Audits(string entityClrName) => !ExcludedEntities.Contains(entityClrName);

    /// <summary>
    /// Audited entities. Everything is audited except these internal system entities
    /// (<c>AuditLogs</c>, <c>NumberSequences</c>, <c>AiChat…</c>, <c>ClientStats</c>).
    /// </summary>
    public static readonly HashSet<string> ExcludedEntities =
    [
        "AuditLog", "NumberSequence", "ClientStats", "AiChatSession", "AiChatEntry", "AiEmbedding"
    ];

    /// <summary>Technical / append-only fields never logged as modifications.</summary>
    public static readonly HashSet<string> ExcludedFields =
    [
        "RowVersion", "LastModificationTime", "LastModifierUserId",
        "CreationTime", "CreatorUserId", "DeletionTime", "DeleterUserId", "LastInteractionAt"
    ];
}
