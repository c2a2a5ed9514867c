/*
 * Input for creating a parking in a project: required name and project id, plus optional client,
 * payment type, amount, payments and total price. Status starts as Available, and the non-nullable
 * payment totals default to 0.
 */
using System.ComponentModel.DataAnnotations;
using CytaVex.Cashiers;
using CytaVex.Enums;

namespace CytaVex.Projects.Parkings.Dtos;

public class CreateParkingDto : EntityDto<Guid>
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
    public Status Status { get; set; } = Status.Available;
    public decimal TotalPaymentAmount { get; set; }
    public decimal RestOfPayment { get; set; }
}
