/*
 * Models a block of floors for editing. Setting FloorsCount grows or trims Floors. Selecting a
 * floor fills its apartments from the same-named apartments of the first floor. New floors price
 * their apartments from the block's reference price per square metre, which
 * PopulateApartmentsPriceByM2 can later replace on every floor. Only the two-argument constructor
 * wires these reactions and the auto-fill flag.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using DynamicData;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Image;
using cytaVex.Projects;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using ReactiveUI.Validation.Collections;
using System.Linq;
using cytaVex.Modules.Projects.ViewModels;

namespace cytaVex.Modules.Projects.Models;

public class BlocLocal : ReactiveObject
{
	/// <summary>
	/// Floor count already reflected in Floors. It is null until a count is first handled, and each
	/// later change is measured against it.
	/// </summary>
	private double? _previousFloorCount;
	private decimal _referencePriceByM2;
	
	/// <summary>
	/// Mirrors the latest value of the constructor's observable and decides whether new floors copy
	/// the first floor's apartment count.
	/// </summary>
	private readonly ObservableAsPropertyHelper<bool> _isAutoFillEnabled;
	
	public bool IsAutoFillEnabled 
		=> _isAutoFillEnabled.Value;
	
	/// <summary>
	/// Collects floors cut off when FloorsCount shrinks so a caller can delete them; nothing here
	/// clears it.
	/// </summary>
	public List<FloorLocal> FloorsToRemove = new();

	public BlocLocal()
	{
	}
		
		
		public BlocLocal(IObservable<bool> autoFillEnabledObservable, decimal referencePriceByM2)
		{
			_isAutoFillEnabled = autoFillEnabledObservable.ToProperty(this, x => x.IsAutoFillEnabled);
			_referencePriceByM2 = referencePriceByM2;
			Floors = new ObservableCollection<FloorLocal>();
			this.WhenAnyValue(x => x.SelectedFloor)
				.WhereNotNull()
				.Subscribe(_ =>
				{
					int defaultPrice = 100000;
					// Floor "1" is the template the others copy from, so selecting it changes
					// nothing.
					if (SelectedFloor.Name == "1")
					{
						return;
					}
					foreach (var appartment in SelectedFloor.Apartments)
					{
						if (appartment.ApartmentType == null)
							appartment.ApartmentType = new ApartmentType();

						if (appartment.ApartmentFacade == null)
							appartment.ApartmentFacade = new ApartmentFacade();
					
						if(appartment.ApartmentModes == null)
							appartment.ApartmentModes = new ObservableCollection<ApartmentMode>();

						// The template is the same-named apartment on the first floor of Floors,
						// e.g. apartment "2" on floor "3" copies apartment "2" of floor "1".
						var preSelectedFloor = GetAppartmentValuesByName(appartment.Name);
					
						if(preSelectedFloor != null)
						{
						
							// A template without a facade gets the first known facade and type.
							if (preSelectedFloor.ApartmentFacadeId == Guid.Empty)
							{
								var apptFacade = 
									ApplicationLocalDataProvider.ApartmentFacades.FirstOrDefault();
								var apptType = 
									ApplicationLocalDataProvider.ApartmentTypes.FirstOrDefault();
							
								preSelectedFloor.ApartmentFacade = new ApartmentFacade()
								{
									Id = apptFacade.Id,
									Name = apptFacade.Name
								};
							
								preSelectedFloor.ApartmentType = new ApartmentType()
								{
									Id = apptType.Id,
									Name = apptType.Name
								};
							}
						
							// Fields still at their initial values (size 100, "Description", price
							// 100000, empty ids, no modes) count as unedited and are taken from
							// the template; e.g. size 100 with a template of 85 becomes 85, size
							// 120 stays.
							appartment.Size = appartment.Size == 100 
								? preSelectedFloor.Size : appartment.Size;
							appartment.Description = appartment.Description == "Description" 
								? preSelectedFloor.Description : appartment.Description;
							appartment.Price = appartment.Price == defaultPrice 
								? preSelectedFloor.Price : appartment.Price;
							appartment.ApartmentFacadeId = 
								appartment.ApartmentFacadeId == Guid.Empty 
									? preSelectedFloor.ApartmentFacadeId 
									: appartment.ApartmentFacadeId;
							appartment.ApartmentTypeId = 
								appartment.ApartmentTypeId == Guid.Empty 
									? preSelectedFloor.ApartmentTypeId 
									: appartment.ApartmentTypeId;
							appartment.ApartmentType = appartment.ApartmentType.Id == Guid.Empty 
								? preSelectedFloor.ApartmentType : appartment.ApartmentType;
							appartment.ApartmentFacade = appartment.ApartmentFacade.Id == Guid.Empty 
								? preSelectedFloor.ApartmentFacade : appartment.ApartmentFacade;
							appartment.ApartmentModes = appartment.ApartmentModes.Count == 0 && preSelectedFloor.ApartmentModes is not null
								? preSelectedFloor.ApartmentModes : appartment.ApartmentModes;
						}
					
					}
				});
			
			this.WhenAnyValue(x => x.FloorsCount)
				.WhereNotNull()
				.Subscribe(_ =>
				{
					// Zero leaves Floors untouched, so the number of floors still present is
					// remembered as the previous count.
					if (FloorsCount == 0)
					{
						_previousFloorCount = Floors?.Count ?? 0;
						return;
					}

					// Floors loaded before the first count, e.g. 4 floors with FloorsCount 4,
					// count as already present, so none are added twice.
					if (_previousFloorCount == null && 
					    FloorsCount > 0 && 
					    (Floors is null ? 0 : Floors.Count) == (int)FloorsCount)
					{
						_previousFloorCount = FloorsCount;
					}
					
					var previous = (int)_previousFloorCount.GetValueOrDefault();
					var current = (int)FloorsCount;
					
					if (FloorsCount > previous)
					{
						Floors ??= new ObservableCollection<FloorLocal>();

						int floorNumber = 1;
						
						 // With auto-fill, new floors take the first floor's apartment count;
						 // otherwise each starts with one apartment.
						 if(IsAutoFillEnabled)
						 {
							var firstFloor = Floors.FirstOrDefault();
							if (firstFloor != null)
							{
								floorNumber = (int)(firstFloor.NumberOfApartment ?? 1);
							}
						 }
						// Adds floors numbered after the previous count: going from 3 to 5 adds
						// floors "4" and "5".
						for (int i = previous+1; i < FloorsCount + 1; i++)
						{
							Floors.Add(new FloorLocal(_referencePriceByM2)
							{
								Name = i.ToString(),
								Id = Guid.NewGuid(),
								NumberOfApartment = floorNumber
							});
						}
					}
					else if (FloorsCount < previous)
					{
						Floors ??= new ObservableCollection<FloorLocal>();
						var diff = previous - current;
						// Going from 5 to 3, floors at index 3 and 4 move to FloorsToRemove and
						// Floors becomes a new collection of the first 3, raising a change
						// notification.
						FloorsToRemove.AddRange(Floors.Skip(current));
						Floors = new ObservableCollection<FloorLocal>(Floors.SkipLast(diff));
					}
					
					_previousFloorCount = FloorsCount;
				});
	}
	
	public Guid Id { get; set; }
	[Reactive] 
	public string Name { get; set; } 
	[Reactive] 
	public ObservableCollection<FloorLocal> Floors { get; set; }
	[Reactive] 
	public FloorLocal SelectedFloor { get; set; }
	[Required]
	[Reactive] 
	[Range(1, 100)] 
	public double? FloorsCount { get; set; }

	/// <summary>
	/// Looks only at the first floor in Floors; returns null when no apartment there has that name.
	/// </summary>
	private ApartmentLocal? GetAppartmentValuesByName(string name)
	{
		return Floors.FirstOrDefault()
			.Apartments.FirstOrDefault(s => s.Name == name);
	}
	
	public void PopulateApartmentsPriceByM2(decimal priceByM2)
	{
		_referencePriceByM2 = priceByM2; // S'assurer que _referencePriceByM2 est bien défini

		// Each floor overwrites every apartment's Price, so individually edited prices are
		// replaced.
		foreach (var floor in Floors)
		{
			floor.SetApartmentsPriceByM2(_referencePriceByM2);
		}
	}
}
