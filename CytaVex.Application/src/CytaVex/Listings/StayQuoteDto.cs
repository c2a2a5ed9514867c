namespace CytaVex.Listings;

/// <summary>
/// Le détail d'un séjour, tel que la saisie le calcule : chaque
/// nuit et son tarif, pour que la facture en dise le pourquoi.
/// </summary>
public sealed class StayQuoteDto
{
    public decimal Total { get; set; }
    public int Nights { get; set; }
    /// <summary>
    /// One entry per night, so Detail holds as many entries as Nights and their rates add up to
    /// Total.
    /// </summary>
    public List<QuotedNightDto> Detail { get; set; } = [];
}

public sealed class QuotedNightDto
{
    public DateTime Night { get; set; }
    public decimal Rate { get; set; }
    /// <summary>
    /// The season whose rate applied to that night, printed so the bill shows why the price
    /// differs.
    /// </summary>
    public string SeasonName { get; set; } = string.Empty;
}
