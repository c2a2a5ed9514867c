namespace CytaVex.Accounting;

/// <summary>
/// Entrée du moteur d'amortissement.
/// </summary>
public class FixedAssetDto
{
    /// <summary>
    /// Libellé du bien (affichage).
    /// </summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// Identifiant de la ligne d'immobilisation.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Date d'acquisition du bien.
    /// </summary>
    public DateTime AcquisitionDate { get; set; }

    /// <summary>
    /// Coût d'acquisition (assiette amortissable).
    /// </summary>
    public decimal Cost { get; set; }

    /// <summary>
    /// Durée d'amortissement en années.
    /// </summary>
    public int DurationYears { get; set; }

    /// <summary>
    /// Indique si le bien a été cédé. Faux par défaut.
    /// </summary>
    public bool IsDisposed { get; set; }

    /// <summary>
    /// Date de la cession, sinon <c>null</c>.
    /// </summary>
    public DateTime? DisposedAt { get; set; }

    /// <summary>
    /// Prix de vente de la cession (produit de cession).
    /// </summary>
    public decimal? SalePrice { get; set; }
}
