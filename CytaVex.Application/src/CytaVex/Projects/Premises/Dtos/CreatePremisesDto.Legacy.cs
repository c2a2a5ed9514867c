/*
 * Describes a batch of premises for one project, with PremisesCount as the number wanted. Unlike
 * CreatePremiseDto, it has no AutoMapTo mapping.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Abp.AutoMapper;
using cytaVex.Enums;

namespace cytaVex.Projects.Premises.Dtos;

public class CreatePremisesDto
{
    [Required] public int Size { get; set; }

    [Required] public int NumberOfParking { get; set; }

    public int PremisesCount { get; set; }

    public Guid ProjectId { get; set; }

    public Status Status { get; set; } = Status.Avaliable;

    public PaymentType? PaymentType { get; set; }
    public Guid? ClientId { get; set; }
}
