namespace CytaVex.Domain;

/// <summary>
/// Constant rather than enum so Modularity stays dependency-free.
/// </summary>
public static class AuditAccessKind
{
    /// <summary>
    /// Stored as text in the audit ledger, so renaming it splits old rows from new.
    /// </summary>
    public const string Read = "Read";
}
