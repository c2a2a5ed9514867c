namespace CytaVex.Print.Documents;

/// <summary>
/// La fiche d'un lot — ce que l'on remet à un client qui s'intéresse, ce
/// qu'on y joint au compromis, ce qu'on consulte pour savoir où en est un lot
/// vendu en plusieurs fois.
/// </summary>
public sealed class UnitSheet
{
    public string Name { get; init; }
    public string ProjectName { get; init; }
    public string KindKey { get; init; } = string.Empty;
    public string? Size { get; init; }
    /// <summary>
    /// A key to translate, not display text, like KindKey.
    /// </summary>
    public string StatusKey { get; init; }
    public string TotalPrice { get; init; } = string.Empty;
    public string? BuyerName { get; init; }
    /// <summary>
    /// Paid, remaining and buyer stay null until the unit is sold.
    /// </summary>
    public string? Paid { get; init; }
    public string? Remaining { get; init; }
    public string IssuedOn { get; init; } = string.Empty;
}
