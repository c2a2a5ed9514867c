/*
 * Holds the clearance report as init-only properties. The period bounds and the buyers are plain
 * strings that stay empty when not set.
 */
namespace CytaVex.Print.Documents;

/// <summary>Suivi des phases de dégagement — modèle plat du rapport (valeurs déjà formatées).</summary>
public sealed class ClearanceReport
{
    public string? ProjectName { get; init; }
    public string? ScopeLabel { get; init; }
    public string From { get; init; } = string.Empty;
    public string To { get; init; } = string.Empty;
    public int ClearedCount { get; init; }
    public string ScopeKey { get; init; } = string.Empty;
    public string BuyersKey { get; init; } = string.Empty;
    public string Buyers { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to an empty array, so an unset list reads as empty, not null.
    /// </summary>
    public IReadOnlyList<ClearedReserve> Reserves { get; init; } = Array.Empty<ClearedReserve>();
}
