/*
 * Models one floor whose Apartments collection is grown or trimmed to match NumberOfApartment. New
 * apartments are priced from a reference price per square metre. Trimmed apartments move to
 * ApartmentsToRemove. SetApartmentsPriceByM2 replaces both the reference price and the Price of
 * each existing apartment.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;

namespace cytaVex.Modules.Projects.Models;

public class FloorLocal : ReactiveObject
{
	/// <summary>
	/// NumberOfApartment stays null here, so no apartments exist until it is assigned.
	/// </summary>
	public FloorLocal(decimal referencePriceByM2)
	{
		_referencePriceByM2 = referencePriceByM2;
		FloorCount = 1;
		SubscribeToProperties();
	}
	
	/// <summary>
	/// The count is set before subscribing, and WhenAnyValue emits the current value on
	/// subscription, so apartments are created at once. A one-argument call binds to the other
	/// constructor.
	/// </summary>
	public FloorLocal(decimal referencePriceByM2, int? numberOfApartment = 1)
	{
		_referencePriceByM2 = referencePriceByM2;
		NumberOfApartment = numberOfApartment ?? 1;
		SubscribeToProperties();
	}

	
	/// <summary>
	/// Apartment count already reflected in Apartments; null reads as zero.
	/// </summary>
	private double? _previousNumberOfApartment;
	
	private decimal _referencePriceByM2;
	
	private void SubscribeToProperties()
	{
		ApartmentsToRemove = new ObservableCollection<ApartmentLocal>();
		Apartments = new ObservableCollection<ApartmentLocal>();
		this.WhenAnyValue(x => x.NumberOfApartment)
			.WhereNotNull()
			.Subscribe(_ => 
			{
				// Zero leaves Apartments untouched, so the number of apartments still present is
				// remembered as the previous count.
				if(NumberOfApartment == 0)
				{
					_previousNumberOfApartment = Apartments.Count;
					return;
				}
				var previous = (int)_previousNumberOfApartment.GetValueOrDefault();
				var current = (int)NumberOfApartment;

				if (NumberOfApartment > previous)
				{
					// Going from 2 to 4 adds apartments "3" and "4", each with a fresh id.
					for (var i = previous+1; i < NumberOfApartment + 1; i++)
					{
						Apartments.Add(new ApartmentLocal
						{
							Id = Guid.NewGuid(),
							Name = i.ToString(),
							Price = _referencePriceByM2
						});
					}
				}
				else if (NumberOfApartment < previous)
				{
					var diff = previous - current;
					ApartmentsToRemove.AddRange(Apartments.Skip((int)current));
					// Going from 4 to 2, apartments "3" and "4" go to ApartmentsToRemove and
					// Apartments becomes a new collection holding the first two.
					Apartments = new ObservableCollection<ApartmentLocal>(Apartments.SkipLast(diff));
				}
				_previousNumberOfApartment = NumberOfApartment;
			});
	}
	
	public void SetApartmentsPriceByM2(decimal priceByM2)
	{
		_referencePriceByM2 = priceByM2;
		foreach (var apartment in Apartments)
		{
			apartment.Price = priceByM2;
		}
	}
	
	public Guid Id { get; set; }
	[Reactive] 
	public string Name { get; set; } 
	[Reactive] 
	public int SelectedFloor { get; set; }
	[Required]
	[Reactive] 
	public int FloorCount { get; set; }
	[Reactive] 
	public ApartmentLocal SelectedApartment { get; set; }

	[Reactive] 
	public ObservableCollection<ApartmentLocal> ApartmentsToRemove { get; set; }
	
	[Reactive] 
	public ObservableCollection<ApartmentLocal> Apartments { get; set; }
	[Reactive] 
	public ObservableCollection<ApartmentLocal> ApartmentTypeList { get; set; }
	[Required]
	[Range(1, 100)]
	[Reactive] 
	public double? NumberOfApartment { get; set; }
}
