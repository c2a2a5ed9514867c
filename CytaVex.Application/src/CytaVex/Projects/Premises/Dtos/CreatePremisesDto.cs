/*
 * Input for creating premises in a project: size, parking count, count, status, payment and
 * client.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CytaVex.Enums;

namespace CytaVex.Projects.Premises.Dtos;

public class CreatePremisesDto
{
    [Required]
    public int Size { get; set; }

    [Required]
    public int NumberOfParking { get; set; }

    /// <summary>
    /// If left unset, the status starts as initiation.
    /// </summary>
    public Status Status { get; set; } = Status.initiation;

    public int PremisesCount { get; set; }

    public Guid ProjectId { get; set; }

    /// <summary>
    /// Payment type and client may both stay null.
    /// </summary>
    public PaymentType? PaymentType { get; set; }
    public Guid? ClientId { get; set; }
}
