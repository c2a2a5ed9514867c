using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Carriers;
using CytaVex.Company;
using CytaVex.Projects;

namespace CytaVex.Cashiers;

/// <summary>
/// One cash movement: money in or out of a cash desk or a bank account, attributed to a party
/// (client, supplier, employee), a unit and a carrier.
/// </summary>
[Table("Cashier", Schema = "cashiers")]
public class Cashier : CompanyEntityBase<Guid>
{
    public CashierType CashierType { get; set; }

    public TransactionType TransactionType { get; set; }

    public DateTime Date { get; set; }

    public decimal? Amount { get; set; }

    public string? Comment { get; set; }

    public string? Reference { get; set; }

    public CashierEntityType? EntityType { get; set; }

    public Guid? EntityId { get; set; }

    public Guid? CashierNameId { get; set; }

    [ForeignKey(nameof(CashierNameId))]
    public CashierName? CashierName { get; set; }

    public Guid? ProjectId { get; set; }

    [ForeignKey(nameof(ProjectId))]
    public Project? Project { get; set; }

    public CashierPropertyType? PropertyType { get; set; }

    public Guid? PropertyId { get; set; }

    /// <summary>Compte comptable de contrepartie, quand il est choisi à la saisie.</summary>
    public Guid? AccountId { get; set; }

    public Guid? BankAccountId { get; set; }

    public Guid? InvoiceId { get; set; }

    public Guid? AttachmentId { get; set; }

    /// <summary>Annulée : la ligne reste mais ne compte plus.</summary>
    public bool IsRemoved { get; set; }

    public int VatRate { get; set; }

    public decimal StampDuty { get; set; }

    public ChequeStatus? ChequeStatus { get; set; }

    [MaxLength(200)]
    public string? ChequeBankName { get; set; }

    [MaxLength(100)]
    public string? ChequeNumber { get; set; }

    public DateTime? ChequeDueDate { get; set; }

    /// <summary>A cheque received from a payer (money in), the only kind a deposit slip takes.</summary>
    [NotMapped]
    public bool IsReceivedCheque => CashierType == CashierType.Cheque && TransactionType == TransactionType.In;

    /// <summary>Remise en banque qui porte ce chèque.</summary>
    public Guid? ChequeDepositId { get; set; }

    [StringLength(50)]
    public string? CarrierType { get; set; }

    /// <summary>
    /// Set only through SetCarrier so that type and id stay paired.
    /// </summary>
    public Guid? CarrierId { get; set; }

    [NotMapped]
    public CarrierRef? Carrier => CarrierRef.Of(CarrierType, CarrierId);

    /// <summary>
    /// Type and id are written together; ProjectId mirrors the carrier id only for a promotion.
    /// </summary>
    public void SetCarrier(CarrierRef carrier)
    {
        CarrierType = carrier.Kind;
        CarrierId = carrier.Id;
        ProjectId = carrier.PromotionId;
    }
}
