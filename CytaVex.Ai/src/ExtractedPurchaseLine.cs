namespace CytaVex.Ai;

/// <summary>
/// Document-format-agnostic shape of one extracted purchase line.
/// </summary>
/// <param name="Designation">Designation found verbatim, or <see langword="null"/> if not extracted.</param>
/// <param name="Quantity">Quantity found verbatim, or <see langword="null"/> if not extracted.</param>
/// <param name="Unit">Unit found verbatim, or <see langword="null"/> if not extracted.</param>
/// <param name="UnitPrice">Unit price found verbatim, or <see langword="null"/> if not extracted.</param>
/// <param name="VatRate">VAT rate found verbatim, or <see langword="null"/> if not extracted.</param>
public sealed record ExtractedPurchaseLine(
    string? Designation,
    decimal? Quantity,
    string? Unit,
    decimal? UnitPrice,
    int? VatRate)
{
    /// <summary>
    /// True when the designation, quantity, unit price or VAT rate is <see langword="null"/>.
    /// A missing unit does not count as a gap.
    /// </summary>
    public bool HasGap =>
        Designation is null
        || Quantity is null
        || UnitPrice is null
        || VatRate is null;
}
