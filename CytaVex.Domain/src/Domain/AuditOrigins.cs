namespace CytaVex.Domain;

/// <summary>
/// The origin a recorded act describes. One string is enough for the moment.
/// Modularity reads the audit ledger and must not depend on Core.
/// </summary>
public static class AuditOrigins
{
    /// <summary>
    /// Stored as text in the ledger, so keep the value fixed.
    /// </summary>
    public const string Assistant = "assistant";
}
