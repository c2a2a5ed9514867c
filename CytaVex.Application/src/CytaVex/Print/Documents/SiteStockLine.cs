namespace CytaVex.Print.Documents;

/// <summary>
/// Une ligne de l'état des stocks de chantier :
/// libellés et montants déjà formatés.
/// </summary>
public sealed record SiteStockLine(
    string ArticleName,
    string Family,
    string Quantity,
    string AverageCost,
    string Value);
