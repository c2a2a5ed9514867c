/*
 * Carries the editable fields of an existing premise, identified by the Id from EntityDto<Guid>.
 * It adds a parking count, reference price and negotiation percentage.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CytaVex.Domain;

namespace CytaVex.Projects.Premises.Dtos;

public class EditPremiseDto : EntityDto<Guid>
{
    [Required]
    public string? Name { get; set; }
    /// <summary>
    /// Unlike on create, Size has no Required attribute here.
    /// </summary>
    public int Size { get; set; }
    public int NumberOfParking { get; set; }
    public Status Status { get; set; } = Status.Disponible;
    /// <summary>
    /// The payment type here uses Cashiers.CashierType, not PaymentType.
    /// </summary>
    public Cashiers.CashierType? PaymentType { get; set; }
    public Guid? ClientId { get; set; }
    public decimal? Payments { get; set; }
    public decimal? TotalPrice { get; set; }
    public decimal? ReferencePrice { get; set; }
    public double? NegociationPercentage { get; set; }
    public decimal TotalPaymentAmount { get; set; }
    public decimal RestOfPayment { get; set; }
}
