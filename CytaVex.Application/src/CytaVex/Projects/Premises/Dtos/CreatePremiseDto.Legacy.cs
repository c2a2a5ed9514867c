/*
 * Input for creating one premise: the data annotations validate it, and ABP AutoMapper copies it
 * onto the Premise entity.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Abp.AutoMapper;
using cytaVex.Clients;
using cytaVex.Cashiers;
using cytaVex.Enums;

namespace cytaVex.Projects.Premises.Dtos;

[AutoMapTo(typeof(Premise))] // Mapping object
public class CreatePremiseDto
{
    [Required] public string Name { get; set; }

    [Required] public int Size { get; set; }

    /// <summary>
    /// A new premise gets Status.Avaliable when the caller sends no status.
    /// </summary>
    public Status Status { get; set; } = Status.Avaliable;

    public PaymentType? PaymentType { get; set; }

    public Client Client { get; set; }
    public Guid? ClientId { get; set; }
    public decimal? TotalPrice { get; set; }
}
