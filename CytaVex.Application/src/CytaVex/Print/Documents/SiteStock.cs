namespace CytaVex.Print.Documents;

/// <summary>
/// Inventaire d'un site : le disponible par article, les alertes sous seuil
/// et la valeur de l'inventaire.
/// </summary>
public sealed class SiteStock
{
    /// <summary>
    /// Site name may be null; the inventory still renders.
    /// </summary>
    public string? SiteName { get; init; }

    public string AsOf { get; init; } = string.Empty;

    public IReadOnlyList<SiteStockLine> Lines { get; init; } = Array.Empty<SiteStockLine>();

    /// <summary>
    /// Already-formatted inventory value; not recomputed from the lines here.
    /// </summary>
    public string Total { get; init; } = string.Empty;
}
