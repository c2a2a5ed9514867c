/*
 * Edit input for a parking: the creation fields plus a reference price and NegociationPercentage.
 * Status again defaults to Available, so an edit that omits it carries Available.
 */
using System.ComponentModel.DataAnnotations;
using CytaVex.Cashiers;
using CytaVex.Enums;

namespace CytaVex.Projects.Parkings.Dtos;

public class EditParkingDto : EntityDto<Guid>
{
    [Required]
    public string Name { get; set; }

    [Required]
    public Guid ProjectId { get; set; }

    public CashierType? PaymentType { get; set; }
    public Guid? ClientId { get; set; }
    public double? Amount { get; set; }
    public decimal? Payments { get; set; }
    public decimal? TotalPrice { get; set; }
    public decimal? ReferencePrice { get; set; }
    public double? NegociationPercentage { get; set; }
    public Status Status { get; set; } = Status.Available;
    public decimal TotalPaymentAmount { get; set; }
    public decimal RestOfPayment { get; set; }
}
