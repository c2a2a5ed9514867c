using CytaVex.Allocations;
using CytaVex.Carriers;
using CytaVex.Cashiers;
using CytaVex.Company;
using CytaVex.Enums;
using CytaVex.Files;
using File = CytaVex.Files.File;
using CytaVex.Projects;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Suppliers;

/// <summary>
/// One supplier expense, attached either to an internal project or to an external carrier.
/// </summary>
[Table("SupplierProjects", Schema = "suppliers")]
public class SupplierProject : CompanyEntityBase<Guid>
{
    public Guid SupplierId { get; set; }
    public Supplier Supplier { get; set; }

    // A. Promoter project
    public Guid? ProjectId { get; set; }

    // Navigation property (optionnel)
    public Project Project { get; set; }

    // B. External — intervenant polymorphe (voir CytaVex.Carriers).
    // Les anciennes colonnes ExternalProjectType/Name/Type ont été retirées :
    // déclarer soi-même son programme comme une chaîne en texte libre rendait
    // impossible le rapprochement des dépenses avec le bon programme.
    [StringLength(50)]
    public string? CarrierType { get; set; }
    public Guid? CarrierId { get; set; }

    [NotMapped]
    public CarrierRef? Carrier => CarrierRef.Of(CarrierType, CarrierId);

    /// <summary>
    /// Carrier, ProjectId and the type/id pair must change together; set them here rather than one
    /// at a time.
    /// </summary>
    public void SetCarrier(CarrierRef? carrier)
    {
        CarrierType = carrier?.Kind;
        CarrierId = carrier?.Id;
        // ProjectId mirrors the carrier's id only for the "promotion" kind; any other kind, or
        // null, clears it.
        ProjectId = carrier is { Kind: "promotion" } c ? c.Id : null;
    }

    [StringLength(50)]
    public string? AllocationType { get; set; }

    public Guid? AllocationId { get; set; }

    [NotMapped]
    public AllocationRef? Allocation => AllocationRef.Of(AllocationType, AllocationId);

    /// <summary>
    /// Keeps AllocationType and AllocationId in step; passing null clears both.
    /// </summary>
    public void SetAllocation(AllocationRef? allocation)
    {
        AllocationType = allocation?.Kind;
        AllocationId = allocation?.Id;
    }

    // Common fields
    public string Description { get; set; }
    public string? Reference { get; set; }
    public File File { get; set; }
    public Guid? FileId { get; set; }
    public PaymentType PaymentType { get; set; }
    public PaymentStatus Status { get; set; }
    /// <summary>
    /// Stored as UTC; convert before showing it or comparing it with local dates.
    /// </summary>
    public DateTime Date { get; set; }                  // UTC
    public Guid? CashierId { get; set; }
    [ForeignKey("CashierId")]
    public Cashier? Cashier { get; set; }
    public Guid? CategoryId { get; set; }

    [ForeignKey("CategoryId")]
    public virtual Category? Category { get; set; }

    // PENDING only: amount not yet covered by a payment, and not yet charged in
    // accounting. Once a first payment occurs the remaining amount moves to a
    // regular partial payment (this field is cleared). Null = no pending portion.
    public decimal? PendingAmount { get; set; }
}
