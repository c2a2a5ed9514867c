namespace CytaVex.Sales;

/// <summary>
/// What the system would charge today for a (project, property) pair — the
/// effective price, where it came from, and which phase provided it. Surfaced
/// read-only on the quote screen.
/// </summary>
public sealed class PriceResolutionDto
{
    /// <summary>
    /// Either a price from the active phase or a manual price; Source tells which.
    /// </summary>
    public decimal EffectivePrice { get; set; }
    public PriceSource Source { get; set; }

    /// <summary>Name of the active phase, or <c>null</c> for a manual price.</summary>
    public string? PhaseName { get; set; }
}
