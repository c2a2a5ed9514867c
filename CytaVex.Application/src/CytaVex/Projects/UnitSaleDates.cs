namespace CytaVex.Projects;

/// <summary>
/// Dates de mutation d'un lot : date de réservation et date de vente.
/// </summary>
public readonly record struct UnitSaleDates(
    Guid UnitId,
    DateTime? ReservedAt,
    DateTime? SoldAt);
