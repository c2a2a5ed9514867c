/*
 * Carries the input for creating a premise: its name, size, owning project, sale status, payment
 * type, optional client and price figures. Status falls back to Disponible when the caller sends
 * none.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CytaVex.Clients;
using CytaVex.Enums;

namespace CytaVex.Projects.Premises.Dtos;

public class CreatePremiseDto 
{
    [Required]
    public string? Name { get; set; }
    [Required]
    public int Size { get; set; }
    public Guid ProjectId { get; set; }
    public Status Status { get; set; } = Status.Disponible;
    public PaymentType? PaymentType { get; set; }
    public Client? Client { get; set; }
    public Guid? ClientId { get; set; }
    /// <summary>
    /// TotalPrice may stay null, while the two payment totals default to 0 when omitted.
    /// </summary>
    public decimal? TotalPrice { get; set; }
    public decimal TotalPaymentAmount { get; set; }
    public decimal RestOfPayment { get; set; }
}
