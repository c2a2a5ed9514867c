/*
 * Read model of a parking, with its project, client, status, payment type and prices. Paid and
 * remaining amounts are computed from the attached schedule records rather than stored.
 */
using System.ComponentModel.DataAnnotations;
using CytaVex.Clients.Dtos;
using CytaVex.Enums;
using CytaVex.Projects.Dtos;

namespace CytaVex.Projects.Parkings.Dtos;

public class GetParkingDto : EntityDto<Guid>
{
    [Required]
    public string Name { get; set; } = default!;

    [Required]
    public Guid ProjectId { get; set; }
    public GetProjectDto? Project { get; set; }
    public string? ProjectName { get; set; }
    public Status Status { get; set; }
    /// <summary>
    /// True only for Sold or Reserved. Any other status, Available included, gives false.
    /// </summary>
    public bool IsReservedOrSold => Status is Status.Sold or Status.Reserved;
    public PaymentType? PaymentType { get; set; }

    public decimal? TotalPrice { get; set; }
    public decimal? ReferencePrice { get; set; }
    public double? NegociationPercentage { get; set; }
    public decimal? Payments { get; set; }
    public Guid? ClientId { get; set; }
    public GetClientDto? Client { get; set; }
    /// <summary>
    /// The summed cashier amounts are subtracted from TotalPrice. For example, TotalPrice 20000
    /// with schedules holding 5000, 3000 and no cashier gives 8000 paid and 12000 left. A null
    /// TotalPrice gives null, and null ScheduleParkings counts as 0 paid.
    /// </summary>
    public decimal? RestOfPayment => TotalPrice - TotalPaymentAmount;
    public decimal? TotalPaymentAmount =>
        ScheduleParkings?.Sum(s => s.Cashier?.Amount ?? 0) ?? 0;
    public virtual List<ScheduleParking>? ScheduleParkings { get; set; }
    public bool IsCancelled { get; set; }
}
