using System.ComponentModel.DataAnnotations;
using CytaVex.Company;

namespace CytaVex.Rentals;

/// <summary>
/// Unlike the other rental tables, no schema is given here, so this lands in the default schema.
/// </summary>
[System.ComponentModel.DataAnnotations.Schema.Table("LeaseInspections")]
public class LeaseInspection : CompanyEntityBase<Guid>
{
    public Guid LeaseId { get; set; }

    public InspectionKind Kind { get; set; }

    public DateTime Date { get; set; }

    [MaxLength(500)]
    public string? Notes { get; set; }

    /// <summary>
    /// Both signatures are tracked separately; one party may sign before the other.
    /// </summary>
    public bool TenantSigned { get; set; }

    public bool LandlordSigned { get; set; }

    // EF hydrate cette liste depuis la table enfant ; l'initialisation
    // garantit une liste non nulle.
    public List<LeaseInspectionRoom> Rooms { get; set; } = new();
}
