/*
 * Input for updating an existing premise: the Guid Id from EntityDto picks the record, and
 * AutoMapTo lets ABP copy these values onto a Premise.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Cashiers;

namespace cytaVex.Projects.Premises.Dtos;

[AutoMapTo(typeof(Premise))]
public class EditPremiseDto : EntityDto<Guid>
{
    [Required] public string Name { get; set; }

    public int Size { get; set; }

    public int NumberOfParking { get; set; }

    /// <summary>
    /// Falls back to Status.Avaliable when no status is sent.
    /// </summary>
    public Status Status { get; set; } = Status.Avaliable;

    public CashierType? PaymentType { get; set; }

    public Guid? ClientId { get; set; }

    public decimal? Payments { get; set; }

    public decimal? TotalPrice { get; set; }
}
