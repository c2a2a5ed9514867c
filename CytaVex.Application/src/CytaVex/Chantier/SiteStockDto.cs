using global::CytaVex.Carriers;
using global::CytaVex.Domain;

namespace CytaVex.Chantier;

/// <summary>Un article consommé en chantier.</summary>
public sealed class StockArticleDto
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Unit { get; set; } = string.Empty;

    public string? Family { get; set; }

    public bool IsActive { get; set; }
}

/// <summary>Ce qu'on fiche pour un article de chantier.</summary>
public sealed class SaveStockArticleDto : IHasConcurrencyToken
{
    /// <summary>Le jeton d'état lu (null à la création) — voir <see cref="IHasConcurrencyToken"/>.</summary>
    public byte[]? RowVersion { get; set; }

    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Unit { get; set; } = string.Empty;

    public string? Family { get; set; }
}

/// <summary>L'inventaire d'un chantier : une ligne par article valorisé.</summary>
public sealed class StockRowDto
{
    /// <summary>
    /// Carrier and SiteName repeat the site on each row so that rows from several sites can be
    /// listed together.
    /// </summary>
    public CarrierRef? Carrier { get; set; }

    public string SiteName { get; set; } = string.Empty;

    public Guid ArticleId { get; set; }

    public string ArticleName { get; set; } = string.Empty;

    public string Unit { get; set; } = string.Empty;

    public string? Family { get; set; }

    /// <summary>
    /// Quantity and cost are kept as decimal so quantities and amounts are summed without binary
    /// rounding.
    /// </summary>
    public decimal Quantity { get; set; }

    public decimal AverageCost { get; set; }

    /// <summary>
    /// Value is taken as given and is not recomputed here from quantity times average cost.
    /// </summary>
    public decimal Value { get; set; }
}

/// <summary>
/// Un mouvement du stock de chantier : réception (entrée), retour dépôt
/// (sortie), inventaire, ajustement.
/// </summary>
public sealed class StockMovementDto
{
    public CarrierRef? Carrier { get; set; }

    public string SiteName { get; set; } = string.Empty;

    public Guid Id { get; set; }

    public Guid ArticleId { get; set; }

    public string ArticleName { get; set; } = string.Empty;

    public string Unit { get; set; } = string.Empty;

    public StockMovementKind Kind { get; set; }

    /// <summary>Signée : un inventaire inférieur au stock théorique porte une quantité négative.</summary>
    public decimal Quantity { get; set; }

    /// <summary>
    /// UnitCost is not signed; the sign of a movement's value comes from the quantity.
    /// </summary>
    public decimal UnitCost { get; set; }

    /// <summary>Signée comme la quantité.</summary>
    public decimal Value { get; set; }

    public DateTime Date { get; set; }

    /// <summary>
    /// The phase is optional; PhaseName is expected to be null when PhaseId is null.
    /// </summary>
    public Guid? PhaseId { get; set; }

    public string? PhaseName { get; set; }

    public string? Note { get; set; }

    /// <summary>
    /// Reason and AuthorizedBy are free text kept alongside the movement, for example to explain an
    /// adjustment.
    /// </summary>
    public string? Reason { get; set; }

    public string? AuthorizedBy { get; set; }
}
