/*
 * Holds a premise's data as a ReactiveUI object, where [Reactive] properties raise change
 * notifications when set and [Required] flags Name and Size for validation.
 */
using System;
using ReactiveUI.Fody.Helpers;
using System.ComponentModel.DataAnnotations;
using cytaVex.Enums;
using cytaVex.Projects;

namespace cytaVex.Modules.Projects.Models;

public class PremiseLocal : ReactiveUI.ReactiveObject
{
    /// <summary>
    /// Id has no [Reactive], so setting it raises no change notification.
    /// </summary>
    public Guid Id { get; set; }
    [Required, Reactive] public string? Name { get; set; }
    [Required, Reactive]public int? Size { get; set; }
    [Reactive] public Status Status { get; set; }
    [Reactive] public PaymentType? PaymentType { get; set; }
    [Reactive]public Guid? ClientId { get; set; }
    [Reactive] public decimal? TotalPrice { get; set; }

    public PremiseLocal()
    {
        Status = Status.Available;
    }
}
