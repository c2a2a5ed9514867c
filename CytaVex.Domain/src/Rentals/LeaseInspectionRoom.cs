/*
 * One room's condition within an inspection, tied to it by InspectionId, with an optional note and
 * an optional photo file id.
 */
using System.ComponentModel.DataAnnotations;
using CytaVex.Company;

namespace CytaVex.Rentals;

[System.ComponentModel.DataAnnotations.Schema.Table("LeaseInspectionRooms")]
public class LeaseInspectionRoom : CompanyEntityBase<Guid>
{
    public Guid InspectionId { get; set; }

    [Required]
    [MaxLength(120)]
    public string Name { get; set; } = string.Empty;

    public RoomCondition Condition { get; set; }

    [MaxLength(300)]
    public string? Note { get; set; }

    // Photo : fichier existant du gestionnaire, réutilisé tel quel.
    public Guid? PhotoFileId { get; set; }
}
