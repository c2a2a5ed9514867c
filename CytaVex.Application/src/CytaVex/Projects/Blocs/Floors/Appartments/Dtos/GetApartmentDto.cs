using System.ComponentModel.DataAnnotations;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;
using CytaVex.Enums;
using Mapster;

namespace CytaVex.Projects.Blocs.Floors.Appartments.Dtos;

public class GetApartmentDto : EntityDto<Guid>
{
    [Required] public string Name { get; set; }

    public string Description { get; set; }

    [Required] public double Size { get; set; }

    /// <summary>
    ///     Prix unitaire
    /// </summary>
    /// <remarks>
    /// Can be modified
    /// </remarks>
    [Required]
    public decimal? Price { get; set; }
    
    public Status Status { get; set; }

    /// <summary>
    /// True for both reserved and sold apartments; every other status counts as free.
    /// </summary>
    public bool IsReservedOrSold => Status == Status.BookedFor || Status == Status.Sold;
    public PaymentType? PaymentType { get; set; }

    public Guid? ClientId { get; set; }

    public GetClientDto Client { get; set; }

    [Required] public Guid ApartmentTypeId { get; set; }

    public ApartmentType ApartmentType { get; set; }

    [Required] public Guid ApartmentFacadeId { get; set; }

    public ApartmentFacade ApartmentFacade { get; set; }

    public List<ApartmentMode> ApartmentModes { get; set; }

    [Required] public Guid FloorId { get; set; }

    public Floor Floor { get; set; }

    /// <summary>
    ///     Montant Total
    /// </summary>
    public decimal? Amount { get; set; }

    /// <summary>
    /// This name is used in the private link for the project
    /// </summary>
    public string ProjectName { get; set; }

    /// <summary>
    /// Only use from Contract, present in the schedule list
    /// </summary>
    public decimal? NextPayment { get; set; }

    /// <summary>
    /// Only use from Contract, present in the schedule list
    /// </summary>
    public DateTime? NextPaymentDate { get; set; }
    public decimal? Payment { get; set; }

    /// <summary>
    /// Agreed total: Amount if set, otherwise Size * Price.
    /// Handles apartments with an agreed amount without individual Price set.
    /// </summary>
    public decimal? TotalPrice => UnitPricing.Agreed(Amount, Size, Price ?? 0);

    /// <summary>
    /// Null when TotalPrice is null; e.g. total 100000 with 30000 and 20000 paid gives 50000.
    /// </summary>
    public decimal? RestOfPayments => TotalPrice - TotalPaymentAmount;

    /// <summary>
    /// A null schedule list counts as 0 paid; entries without a Cashier add 0, whatever their
    /// payment type.
    /// </summary>
    public decimal? TotalPaymentAmount =>
        (ScheduleApartment ?? new List<ScheduleApartment>()).Sum(s => s.Cashier?.Amount ?? 0);

    /// <summary>
    /// Montant total payé en espèces.
    /// </summary>
    public decimal TotalPaymentByCash => PaidWith(CytaVex.Enums.PaymentType.Cash);

    /// <summary>
    /// Montant total payé par crédit.
    /// </summary>
    public decimal TotalPaymentByCredit => PaidWith(CytaVex.Enums.PaymentType.Credit);

    /// <summary>
    /// Montant total payé par virement bancaire.
    /// </summary>
    public decimal TotalPaymentByBank => PaidWith(CytaVex.Enums.PaymentType.BankTransfer) + PaidWith(CytaVex.Enums.PaymentType.Loan);

    /// <summary>
    /// Only schedule entries with a Cashier and the exact payment type count; a null Cashier amount
    /// adds 0.
    /// </summary>
    private decimal PaidWith(PaymentType type) =>
        (ScheduleApartment ?? new List<ScheduleApartment>())
        .Where(s => s.Cashier != null && s.PaymentType == type)
        .Sum(s => s.Cashier.Amount ?? 0);
    public decimal? ReferencePrice { get; set; }
    public double? NegociationPercentage { get; set; }
    public virtual List<ScheduleApartment> ScheduleApartment { get; set; }

    /// <summary>
    /// Vrai si l'appartement a été annulé (existait dans une facture qui a depuis été annulée).
    /// </summary>
    public bool IsCancelled { get; set; }

    public Guid ProjectId { get; set; }

    /// <summary>
    /// Display name falls back to a dash when no client is linked; AdaptIgnore keeps Mapster from
    /// mapping it.
    /// </summary>
    [AdaptIgnore]
    public string ClientName => ClientId is null ? "—" : $"{Client.FirstName} {Client.LastName}";
}

/// <summary>
/// Paging request for apartments, filtered by keyword and optionally by client.
/// </summary>
public class PagedApartmentResultRequestDto : PagedInputDto
{
    public string Keyword { get; set; }

    public Guid? ClientId { get; set; }
}
