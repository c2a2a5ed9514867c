/*
 * Keeps a bloc's floor list in step with its FloorsCount, and fills placeholder apartment values
 * on a selected floor from the matching apartments of the first floor. Two ReactiveUI
 * subscriptions, set up in SubscribeToProperties, do the work: one reacts to SelectedFloor, and
 * the other grows or trims Floors when FloorsCount changes, recording trimmed floors in
 * FloorsToRemove. The parameterized constructor must attach the auto-fill observable and create
 * Floors before subscribing; the parameterless one subscribes at once with the initial emissions
 * skipped. The reference price per square metre is given to each floor created here and can later
 * be pushed to all floors.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CytaVex.Modules.Promotions.Services;
using CytaVex.Projects;

namespace CytaVex.Modules.Promotions.Models;

public class BlocLocal : ReactiveObject
{
    /// <summary>
    /// Floor count that Floors was last synced to; the difference between it and the new
    /// FloorsCount decides how many floors to add or drop.
    /// </summary>
    private double? _previousFloorCount;
    private decimal _referencePriceByM2;

    private ObservableAsPropertyHelper<bool> _isAutoFillEnabled;
    /// <summary>
    /// Reads true until an observable is attached, so a bloc built with the parameterless
    /// constructor behaves as if auto-fill is on.
    /// </summary>
    public bool IsAutoFillEnabled => _isAutoFillEnabled?.Value ?? true;

    public BlocLocal()
    {
        // Skips the values WhenAnyValue emits on subscription, so construction alone changes
        // neither Floors nor apartments.
        SubscribeToProperties(true);
    }

    public BlocLocal(IObservable<bool> autoFillEnabledObservable, decimal referencePriceByM2)
    {
        _referencePriceByM2 = referencePriceByM2;
        // Order matters: the observable and Floors must exist before SubscribeToProperties,
        // because the subscriptions fire immediately with the current values.
        AttachObservables(autoFillEnabledObservable);
        InitializeProperties();
        SubscribeToProperties();
    }

    public void AttachObservables(IObservable<bool> autoFillEnabledObservable)
    {
        // Subscribing to changes in the IsAutoFillEnabled observable using
        _isAutoFillEnabled = autoFillEnabledObservable
            .ToProperty(this, x => x.IsAutoFillEnabled);
    }

    public void InitializeProperties()
    {
        Floors = new ObservableCollection<FloorLocal>();
    }

    public void SubscribeToProperties(bool isSkipInitiallyConst = false)
    {
        // Held in a local so both closures see it switch to false once subscribing ends; only the
        // synchronous first emissions are skipped.
        var isSkipInitially = isSkipInitiallyConst;

        // Baseline for the FloorsCount delta; with a null count it starts null.
        _previousFloorCount = FloorsCount;
        
        // Subscribe to changes in SelectedFloor
        this.WhenAnyValue(x => x.SelectedFloor)
            .WhereNotNull()
            .Subscribe(_ =>
            {
                // An apartment whose Price equals this value is treated as unset and takes the
                // price of the matching first-floor apartment.
                var dtoOverridenAppartmentPriceByAreaReferencePriceByM2 = 100 * 1000;
                if (isSkipInitially)
                    return;
                
                // Floor "1" is skipped because GetAppartmentValuesByName reads its values from the
                // first floor in Floors.
                if (SelectedFloor.Name == "1") return;
                foreach (var apartment in SelectedFloor.Apartments)
                {
                    // for case if we are editing the floor and 
                    // the apartment is not initialized yet in the apartment local
                    apartment.ApartmentType ??= new ApartmentType();
                    apartment.ApartmentFacade ??= new ApartmentFacade();
                    apartment.ApartmentModes ??= new ObservableCollection<ApartmentMode>();
                    // Apartments are matched by name; an apartment with no same-named counterpart
                    // on the first floor keeps all its values.
                    var apartmentValuesToCopyInOtherApartments = GetAppartmentValuesByName(apartment.Name);
                    if (apartmentValuesToCopyInOtherApartments != null)
                    {
                        // A source apartment without a facade id gets the first facade and the
                        // first type in ProjectReferenceData as objects; its id properties are not
                        // set here.
                        if (apartmentValuesToCopyInOtherApartments.ApartmentFacadeId == Guid.Empty)
                        {
                            var firstFacadeDto =
                                ProjectReferenceData.ApartmentFacades.FirstOrDefault();
                            var firstTypeDto =
                                ProjectReferenceData.ApartmentTypes.FirstOrDefault();
                            apartmentValuesToCopyInOtherApartments.ApartmentFacade = new ApartmentFacade
                            {
                                Name = firstFacadeDto.Name, Id = firstFacadeDto.Id
                            };
                            apartmentValuesToCopyInOtherApartments.ApartmentType = new ApartmentType
                                { Name = firstTypeDto.Name, Id = firstTypeDto.Id };
                        }


                        // Each field is copied only while it still holds a placeholder: Size 100,
                        // Description "Description", the price value above, or an empty Guid. For
                        // example, an apartment with Size 100 takes the source Size, while one
                        // with Size 75 keeps it.
                        apartment.Size = (apartment.Size == 100)
                            ? apartmentValuesToCopyInOtherApartments.Size
                            : apartment.Size;
                        apartment.Description = apartment.Description == "Description"
                            ? apartmentValuesToCopyInOtherApartments.Description
                            : apartment.Description;
                        apartment.Price = apartment.Price == dtoOverridenAppartmentPriceByAreaReferencePriceByM2
                            ? apartmentValuesToCopyInOtherApartments.Price
                            : apartment.Price;
                        apartment.ApartmentFacadeId = apartment.ApartmentFacadeId == Guid.Empty
                            ? apartmentValuesToCopyInOtherApartments.ApartmentFacadeId
                            : apartment.ApartmentFacadeId;
                        apartment.ApartmentTypeId = apartment.ApartmentTypeId == Guid.Empty
                            ? apartmentValuesToCopyInOtherApartments.ApartmentTypeId
                            : apartment.ApartmentTypeId;
                        apartment.ApartmentType = apartment.ApartmentType.Id == Guid.Empty
                            ? apartmentValuesToCopyInOtherApartments.ApartmentType
                            : apartment.ApartmentType;
                        apartment.ApartmentFacade = apartment.ApartmentFacade.Id == Guid.Empty
                            ? apartmentValuesToCopyInOtherApartments.ApartmentFacade
                            : apartment.ApartmentFacade;
                        // Modes are copied only into an empty list and by reference, so both
                        // apartments then share one collection instance.
                        apartment.ApartmentModes =
                            apartment.ApartmentModes.Count == 0 && apartmentValuesToCopyInOtherApartments.ApartmentModes is not null
                                ? apartmentValuesToCopyInOtherApartments.ApartmentModes
                                : apartment.ApartmentModes;
                    }
                }
            });


        // Subscribe to changes in FloorsCount
        this.WhenAnyValue(x => x.FloorsCount)
            .WhereNotNull()
            .Subscribe(_ =>
            {
                if (isSkipInitially)
                    return;

                // Zero leaves Floors untouched, so the number of floors still present is
                // remembered as the previous count.
                if (FloorsCount == 0)
                {
                    _previousFloorCount = Floors?.Count ?? 0;
                    return;
                }

                // With no baseline yet, a Floors collection that already has FloorsCount entries,
                // such as a loaded bloc with 4 floors and FloorsCount 4, becomes the baseline, so
                // nothing is added.
                if (_previousFloorCount == null && FloorsCount > 0 && (Floors ?? new ObservableCollection<FloorLocal>()).Count == (int)FloorsCount)
                {
                    _previousFloorCount = FloorsCount;
                }

                int startingFloor = (int)(_previousFloorCount ?? 0);
                int desiredFloorsCount = (int)FloorsCount;

                if (FloorsCount > startingFloor)
                {
                    Floors ??= new ObservableCollection<FloorLocal>();
                    
                    var count = 1;
                    // With auto-fill on, new floors take the first floor's apartment count;
                    // otherwise, or when there are no floors, each new floor gets 1.
                    if (IsAutoFillEnabled)
                    {
                        var first10 = Floors.FirstOrDefault();
                        if (first10 != null)
                        {
                            count = (int)(first10.NumberOfApartment ?? 1);
                        }
                    }
                    // Appends floors named by their 1-based position: going from 3 to 5 adds
                    // floors "4" and "5".
                    for (int i = startingFloor + 1; i < (FloorsCount + 1); i++)
                    {
                        Floors.Add(new FloorLocal(_referencePriceByM2)
                            { Name = i.ToString() ,Id = Guid.NewGuid(), NumberOfApartment = count});
                    }
                }
                else if (FloorsCount < startingFloor)
                {
                    Floors ??= new ObservableCollection<FloorLocal>();
                    // Going from 5 to 2 gives 3: floors after index 2 go to FloorsToRemove, and
                    // Floors is replaced by a new collection holding the first 2, which raises a
                    // Floors property change rather than collection removals.
                    var decrementCountUntilNCountWillReachEqualsZero = startingFloor - desiredFloorsCount;
                    FloorsToRemove.AddRange(Floors.Skip(desiredFloorsCount));
                    Floors =
                        new ObservableCollection<FloorLocal>(Floors.SkipLast(decrementCountUntilNCountWillReachEqualsZero));
                }

                // Updated after every nonzero change so the next difference starts from the new
                // count.
                _previousFloorCount = FloorsCount;
            });
        isSkipInitially = false;
    }

    public Guid Id { get; set; }

    [Reactive] public string Name { get; set; }
    [Reactive] public ObservableCollection<FloorLocal> Floors { get; set; }
    [Reactive] public FloorLocal SelectedFloor { get; set; }

    [Required]
    [Reactive]
    [Range(1, 100)]
    public double? FloorsCount { get; set; }

    /// <summary>
    /// Collects every floor trimmed by a FloorsCount decrease; nothing in this class clears it.
    /// </summary>
    public List<FloorLocal> FloorsToRemove = [];

    private ApartmentLocal GetAppartmentValuesByName(string name)
    {
        // Returns the first apartment on the first floor whose Name equals the given name, or null
        // when none does.
        return Floors.FirstOrDefault().Apartments.FirstOrDefault(s => s.Name == name);
    }

    public void PopulateApartmentsPriceByM2(decimal priceByM2)
    {
        // Stored so floors created by later FloorsCount increases also use the new price, then
        // pushed to each existing floor.
        _referencePriceByM2 = priceByM2;
		foreach (var floor in Floors)
		{
			floor.SetApartmentsPriceByM2(_referencePriceByM2);
		}
    }
}
