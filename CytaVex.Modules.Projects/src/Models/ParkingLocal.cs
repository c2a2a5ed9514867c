/*
 * Reactive model of a parking space tied to a project, optionally linked to a client with a
 * payment type and total price.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using cytaVex.Enums;
using cytaVex.Projects;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;

namespace cytaVex.Modules.Projects.Models;

public class ParkingLocal : ReactiveObject
{
	public Guid Id { get; set; }

	[Required]
	[Reactive] 
	public string Name { get; set; }

	/// <summary>
	/// Marked required like Name; being virtual, a subclass may override it.
	/// </summary>
	[Required]
	[Reactive] 
	
	public virtual Guid ProjectId { get; set; }

	[Reactive] 
	public Status Status { get; set; }
	[Reactive] 
	public PaymentType? PaymentType { get; set; }
	[Reactive] 
	public Guid? ClientId { get; set; }
	[Reactive] 
	public decimal? TotalPrice { get; set; }

	public ParkingLocal()
	{
		Status = Status.Available; // Par défaut, le parking est disponible
	}
}
