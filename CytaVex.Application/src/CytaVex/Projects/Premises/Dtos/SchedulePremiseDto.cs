/*
 * Describes one payment schedule entry of a premise. It holds client and premise links, due date,
 * amount and percentage, payment status and type, cheque reference, linked cashier and origin,
 * along with a separate pending date, amount and reference.
 */
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Cashiers.Dtos;
using CytaVex.Domain;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Enums;

namespace CytaVex.Projects.Premises.Dtos;

public class SchedulePremiseDto : EntityDto<Guid>
{
    public Guid? ClientId { get; set; }
    public virtual Client? Client { get; set; }
    public Guid? PremiseId { get; set; }
    public virtual Premise? Premise { get; set; }
    /// <summary>
    /// NotMapped tells Entity Framework to leave PaymentDate and Amount out of any table mapping.
    /// </summary>
    [NotMapped]
    public DateTime PaymentDate { get; set; }
    [NotMapped]
    public decimal Amount { get; set; }
    public double Percentage { get; set; }
    public PaymentStatus PaymentStatus { get; set; }
    public PaymentType PaymentType { get; set; }
    public bool IsLatestSchedule { get; set; }
    public string? ChequeReference { get; set; }
    public Guid? CashierId { get; set; }
    public ScheduleOrigin Origin { get; set; }
    public GetCashierDto? Cashier { get; set; }
    public DateTime? PendingPaymentDate { get; set; }
    public decimal? PendingAmount { get; set; }
    public string? PendingReference { get; set; }
}
