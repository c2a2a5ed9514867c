namespace CytaVex.Sav;

/// <summary>Affectation d'une intervention : prestataire résolu, ou saisie libre s'il ne l'est pas encore.</summary>
public sealed class AssignReserveDto
{
    public Guid ReserveId { get; set; }
    /// <summary>
    /// Set when the supplier is known; otherwise Team holds the free-text assignee, which the order
    /// prints after the supplier names.
    /// </summary>
    public Guid? SupplierId { get; set; }
    public string? Team { get; set; }
    public DateTime? PlannedDate { get; set; }

    /// <summary>Le provisionnel n'est connu qu'à l'affectation.</summary>
    public decimal? ProvisionalCost { get; set; }

    /// <summary>
    /// The purchase order the provisional cost comes from.
    /// </summary>
    public Guid? CostPurchaseOrderId { get; set; }
}
