namespace CytaVex.Domain;

/// <summary>
/// Service names the ledger and the report filter against. Out of Core so a
/// reader in Modularity does not have to reference the runtime for two words.
/// </summary>
public static class AuditServiceNames
{
    /// <summary>
    /// Readers filter the ledger on these exact strings; changing one hides rows already written.
    /// </summary>
    public const string EntityChange = "EntityChange";
    public const string EntityAccess = "EntityAccess";
}
