/*
 * Holds one payment-schedule entry whose Amount follows Percentage of TotalAppartmentAmount
 * whenever a percentage above zero is set.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using cytaVex.Projects;
using ReactiveUI.Validation.Extensions;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Modules.Projects.Models;

public class CreateScheduleAmountDto : ReactiveObject
{
	public CreateScheduleAmountDto()
	{
		this.WhenAnyValue(x => x.Percentage)
			.Subscribe(_ =>
			{
				var percentage = Percentage;
				if (percentage > 0)
				{
					// Divides before multiplying: a total of 200000 at 25 percent gives 200000 /
					// 100 * 25 = 50000.
					Amount = TotalAppartmentAmount / 100 * (decimal)percentage;
				}
			});
		
		this.WhenAnyValue(x => x.Amount)
			.Subscribe(_ =>
			{
				// While Percentage is above zero, an edited Amount is recomputed from it, so the
				// percentage wins; with Percentage at zero the typed amount stays.
				if (Amount > 0)
				{
					if (Percentage > 0)
					{
						Amount = TotalAppartmentAmount / 100 * (decimal)Percentage;
					}
					else
					{
						Amount = Amount;
					}
				}
			});
		
		this.WhenAnyValue(x => x.PaymentDate)
			.WhereNotNull()
			.Subscribe(_ =>
			{
				PaymentDate = PaymentDate;
			});
	}

	public Guid? Id { get; set; }
	
	/// <summary>
	/// Gets or sets the appartment's total amount from which other prices are derived.
	/// </summary>
	[Reactive]
	public decimal TotalAppartmentAmount { get; set; }
	
	/// <summary>
	/// Gets or sets the date on which the schedule amount is expected to be paid.
	/// </summary>
	[Reactive] 
	public DateTime PaymentDate { get; set; }
	
	/// <summary>
	/// Declared range 0 to 100; zero means Amount is entered directly.
	/// </summary>
	[Reactive]
	[Required]
	[Range(0, 100)]
	public double Percentage { get; set; }
	
	[Reactive] 
	public decimal Amount { get; set; }
	
	[Reactive] 
	public PaymentStatus PaymentStatus { get; set; }
	
	[Reactive] 
	public bool IsPaid { get; set; }
	
	[Reactive] 
	public Guid? ClientId { get; set; }
	
	[Reactive] 
	public int Counter { get; set; }
	
	[Reactive] 
	public Guid? AppartmentId { get; set; }
	
	[Reactive] 
	public string? ButtonContent { get; set; }
	
	[Reactive] 
	public string? Color { get; set; }
}
