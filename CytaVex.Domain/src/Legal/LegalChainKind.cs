namespace CytaVex.Legal;

/// <summary>
/// Nature of a sale's legal path: a sale off plan (VSP) or the sale of a completed unit.
/// </summary>
public enum LegalChainKind
{
    VendiCompra = 0,
    Completed = 1,
    Vente = Completed,
}
