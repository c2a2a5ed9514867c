/*
 * Returns a premise for reading, together with its project, client and payment schedules. Status
 * and payment figures are computed from these on each access instead of being stored.
 */
using CytaVex.Clients.Dtos;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Projects.Dtos;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.InteropServices;

namespace CytaVex.Projects.Premises.Dtos;

public class GetPremiseDto : EntityDto<Guid>
{
    [Required]
    public string? Name { get; set; }
    [Required]
    public int Size { get; set; }
    [Required]
    public int NumberOfParking { get; set; }
    public decimal? TotalPrice { get; set; }
    public decimal? ReferencePrice { get; set; }
    public double? NegociationPercentage { get; set; }
    [Required]
    public virtual Guid ProjectId { get; set; }
    public GetProjectDto? Project { get; set; }
    public string ProjectName { get; set; }
    public Status Status { get; set; }
    /// <summary>
    /// True only for Vendu or Reserve; Disponible or any other status gives false.
    /// </summary>
    public bool IsReservedOrSold => Status == Status.Vendu || Status == Status.Reserve;
    public PaymentType? PaymentType { get; set; }
    public Guid? ClientId { get; set; }
    public GetClientDto? Client { get; set; }
    /// <summary>
    /// Null when TotalPrice is null. Example: a price of 100000 with cashier amounts of 30000 and
    /// 20000 gives 50000.
    /// </summary>
    public decimal? RestOfPayment => TotalPrice - TotalPaymentAmount;
    /// <summary>
    /// Sums each schedule's cashier amount and counts a schedule with no cashier as 0. A null list
    /// also gives 0.
    /// </summary>
    public decimal? TotalPaymentAmount => SchedulePremises?.Sum(s => s.Cashier?.Amount ?? 0) ?? 0;
    public virtual List<SchedulePremise>? SchedulePremises { get; set; } = new();
    public bool IsCancelled { get; set; }
}
