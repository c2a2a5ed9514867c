/*
 * Keeps a floor's editable apartment list in step with a number entered by the user. Raising
 * NumberOfApartment appends apartments named by their 1-based position and priced at the reference
 * price. Lowering it moves the trailing apartments into ApartmentsToRemove and swaps Apartments
 * for a shorter collection. Each change is compared with the last count applied, kept in a private
 * field. SetApartmentsPriceByM2 changes both the price that later additions get and the price of
 * every current apartment.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using CytaVex.Domain;
using CytaVex.Projects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Promotions.Models;

public class FloorLocal : ReactiveObject
{
    /// <summary>
    /// Last count applied by the NumberOfApartment handler; null until the first non-zero count,
    /// and then read as 0.
    /// </summary>
    private double? _previousNumberOfApartment;
    private decimal _referencePriceByM2;

    public FloorLocal(decimal referencePriceByM2)
    {
        _referencePriceByM2 = referencePriceByM2;
        // A new floor defaults to a count of one.
        FloorCount = 1;
        SubscribeToProperties();
    }

    public Guid Id { get; set; }

    [Reactive]
    public string Name { get; set; }

    [Reactive]
    public int SelectedFloor { get; set; }
    
    [Reactive, Required] 
    public int FloorCount { get; set; }

    [Reactive]
    public ApartmentLocal SelectedApartment { get; set; }

    [Reactive]
    public ObservableCollection<ApartmentLocal> ApartmentsToRemove { get; set; }

    [Reactive]
    public ObservableCollection<ApartmentLocal> Apartments { get; set; }

    [Reactive]
    public ObservableCollection<ApartmentLocal> ApartmentTypeList { get; set; }

    [Reactive, Required]
    [Range(1, 100)]
    public double? NumberOfApartment { get; set; }

    private void SubscribeToProperties()
    {
        // The collections must exist before subscribing because the handler reads and fills them;
        // the initial null count is dropped by WhereNotNull, so nothing is added until a count is
        // set.
        ApartmentsToRemove = new ObservableCollection<ApartmentLocal>();
        Apartments = new ObservableCollection<ApartmentLocal>();

        this.WhenAnyValue(x => x.NumberOfApartment)
            .WhereNotNull()
            .Subscribe(_ =>
            {
                // Zero leaves Apartments untouched, so the number of apartments still present is
                // remembered as the previous count.
                if (NumberOfApartment == 0)
                {
                    _previousNumberOfApartment = Apartments.Count;
                    return;
                }

                // Example: going from 3 to 5 adds apartments named "4" and "5"; going from 5 to 2
                // moves the last three into ApartmentsToRemove.
                var previousCount = (int)(_previousNumberOfApartment ?? 0);
                var newCount = (int)NumberOfApartment!;

                if (NumberOfApartment > previousCount)
                    for (int i = previousCount + 1; i < NumberOfApartment + 1; i++)
                        Apartments.Add(new ApartmentLocal { Id = Guid.NewGuid(), Name = i.ToString(), Price = _referencePriceByM2 });
                else if (NumberOfApartment < previousCount)
                {
                    var numberOfApartmentsToRemove = previousCount - newCount;
                    ApartmentsToRemove.AddRange(Apartments.Skip(newCount));
                    // The property gets a new collection rather than having items removed, so code
                    // holding the earlier instance keeps seeing the old items; [Reactive] raises
                    // the change for the new one.
                    Apartments = new ObservableCollection<ApartmentLocal>(Apartments.SkipLast(numberOfApartmentsToRemove));
                }

                _previousNumberOfApartment = NumberOfApartment;
            });

    }

    public void SetApartmentsPriceByM2(decimal priceByM2)
    {
        // Stored so apartments added later by the count handler also start at this price.
        _referencePriceByM2 = priceByM2;
        foreach (var apartment in Apartments)
        {
            apartment.Price = priceByM2;
        }
    }
}
