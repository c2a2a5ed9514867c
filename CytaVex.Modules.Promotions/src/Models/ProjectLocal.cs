/*
 * Holds a project being edited in the promotions module and keeps its child collections in step
 * with the counts the user types. SubscribeToProperties wires reactive handlers. Changing
 * PremisesCount, BlocsCount or NumberOfParking appends new items, or moves trailing ones into the
 * matching ToRemove list. A Size edit on one premise is copied to the others, and selecting a bloc
 * other than "A" fills its apartments from same-named apartments of the first bloc. The handlers
 * share the _previous counts and the IsAutoFillEnabled flag.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Media;
using DynamicData;
using DynamicData.Binding;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.Services;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentModes.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using CytaVex.Projects.Dtos;
using Mapster;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Promotions.Models;

public class ProjectLocal : ReactiveObject
{
    /// <summary>
    /// Sets defaults only: the collections stay null and no handler is attached until
    /// InitializeProperties and SubscribeToProperties run, and IsAutoFillEnabled reads true because
    /// no observable is attached.
    /// </summary>
    public ProjectLocal()
    {
        Name = string.Empty;
        Address = string.Empty;
        Latitude = "Latitude";
        Longitute = "Longitute";
        // Null counts are dropped by each handler's WhereNotNull, so nothing reacts until a value
        // is entered.
        PremisesCount = null;
        BlocsCount = null;
        NumberOfParking = null;
        BlocsToRemove = new List<BlocLocal>();
        PremisesToRemove = new List<PremiseLocal>();
        ParkingsToRemove = new List<ParkingLocal>();
    }

    /// <summary>
    /// Order matters: the collections must exist before SubscribeToProperties, whose handlers read
    /// and add to them.
    /// </summary>
    public ProjectLocal(IObservable<bool> autoFillEnabledObservable)
    {
        Name = string.Empty;
        Address = string.Empty;
        Latitude = "Latitude";
        Longitute = "Longitute";
        PremisesCount = null;
        BlocsCount = null;
        NumberOfParking = null;
        BlocsToRemove = new List<BlocLocal>();
        PremisesToRemove = new List<PremiseLocal>();
        ParkingsToRemove = new List<ParkingLocal>();
        AttachObservables(autoFillEnabledObservable);
        InitializeProperties();
        SubscribeToProperties();
    }

    /// <summary>
    /// Last count each handler applied; the next value is compared with it to decide how many items
    /// to add or trim.
    /// </summary>
    private double? _previousBlocsCount;
    private double? _previousNumberOfParking;
    private double? _previousPremisesCount;

    /// <summary>
    /// Null until AttachObservables runs, so IsAutoFillEnabled falls back to true.
    /// </summary>
    private ObservableAsPropertyHelper<bool>? _isAutoFillEnabled;

    public bool IsAutoFillEnabled => _isAutoFillEnabled?.Value ?? true;

    /// <summary>
    /// Feeds the latest value of the given stream into IsAutoFillEnabled, raising change
    /// notifications for it.
    /// </summary>
    public void AttachObservables(IObservable<bool> autoFillEnabledObservable)
    {
        autoFillEnabledObservable.ToProperty(this, x => x.IsAutoFillEnabled, out _isAutoFillEnabled);
    }

    /// <summary>
    /// Items trimmed off by lowering a count are collected here; the code in this class only
    /// appends to these lists.
    /// </summary>
    public readonly List<BlocLocal> BlocsToRemove;
    public List<PremiseLocal> PremisesToRemove;
    public readonly List<ParkingLocal> ParkingsToRemove;

    /// <summary>
    /// Replaces all four collections with empty ones, so any items held before are dropped.
    /// </summary>
    public void InitializeProperties()
    {
        Blocs = new ObservableCollection<BlocLocal>();
        Premises = new ObservableCollection<PremiseLocal>();
        Parkings = new ObservableCollection<ParkingLocal>();
        AppartmentTypes = new ObservableCollection<GetApartmentTypeDto>();
    }

    /// <summary>
    /// WhenAnyValue emits the current value synchronously on subscribe, so passing true makes every
    /// handler ignore that first emission; the flag is cleared at the end of this method and later
    /// changes run normally.
    /// </summary>
    public void SubscribeToProperties(bool isSkipInitiallyConst = false)
    {
        var isSkipInitially = isSkipInitiallyConst;
        // Seeding with the current counts makes the first emission compare equal and add nothing,
        // e.g. a loaded project with PremisesCount 4 and four premises stays unchanged; a null
        // count seeds 0.
        _previousPremisesCount = PremisesCount ?? 0;
        _previousBlocsCount = BlocsCount ?? 0;
        _previousNumberOfParking = NumberOfParking ?? 0;


        // Copying one size onto the other premises raises more Size changes, which without this
        // guard would re-enter the handler and copy again.
        var isCurrentlyUpdatingSize = false;

        // Switch follows whichever collection Premises currently holds, so rebuilding it when
        // trimming moves the Size watch onto the new one; AutoRefresh turns each premise's Size
        // change into a refresh change.
        this.WhenAnyValue(x => x.Premises)
            .WhereNotNull()
            .Select(premises => premises.ToObservableChangeSet())
            .Switch()
            .AutoRefresh(x => x.Size)
            .Subscribe(changes =>
            {
                if (isSkipInitially) return;
                if (!IsAutoFillEnabled || isCurrentlyUpdatingSize) return;

                // Only the first change of a batch is used; add batches, including the initial one
                // for a newly observed collection, also reach here, so that item's Size is copied
                // to all others.
                var changed = changes.FirstOrDefault();
                var current = changed?.Item.Current;
                var newSize = current?.Size;

                if (newSize is null) return;

                isCurrentlyUpdatingSize = true;

                foreach (var premise in Premises)
                    if (!ReferenceEquals(premise, current))
                        premise.Size = newSize;

                isCurrentlyUpdatingSize = false;
            });

        this.WhenAnyValue(x => x.PremisesCount)
            .WhereNotNull()
            .Subscribe(_ =>
            {
                if (isSkipInitially) return;
                // Accepts only a value whose text is all digits: 3 passes, while 2.5 or a negative
                // value is ignored and the previous count stays as it was.
                if (PremisesCount.ToString()!.Any(c => !char.IsDigit(c))) return;
                var previousCount = (int)_previousPremisesCount!;
                var newCount = (int)PremisesCount!;

                if (PremisesCount > previousCount)
                {
                    // New premises get Size 100, or with auto-fill the first premise's Size.
                    var lastSize = 100;
                    if (IsAutoFillEnabled) lastSize = (int)(Premises.FirstOrDefault()?.Size ?? 100);

                    // Names continue from the old count: going from 2 to 5 adds premises "3", "4"
                    // and "5".
                    for (var i = previousCount + 1; i < PremisesCount + 1; i++)
                        Premises.Add(new PremiseLocal
                            { Name = i.ToString(), Id = Guid.NewGuid(), Size = lastSize });
                }
                else if (PremisesCount < previousCount)
                {
                    var toRemoveCount = previousCount - newCount;

                    // With five premises and a drop from 5 to 3, the fourth and fifth are recorded
                    // for removal before the collection is rebuilt without them.
                    PremisesToRemove.AddRange(Premises.Skip(newCount));

                    // Assigning a new collection rather than removing items raises a change on
                    // Premises and resubscribes the Size watch.
                    Premises = new ObservableCollection<PremiseLocal>(Premises.SkipLast(toRemoveCount));
                }

                _previousPremisesCount = PremisesCount;
            });

        this.WhenAnyValue(x => x.BlocsCount)
            .WhereNotNull()
            .Subscribe(_ =>
            {
                if (isSkipInitially) return;
                // The double counts are truncated to int here; unlike premises, no digit check is
                // made.
                var previousCount = (int)_previousBlocsCount!;
                var newCount = (int)BlocsCount!;

                if (BlocsCount > previousCount)
                {
                    // New blocs get one floor, or with auto-fill the first bloc's FloorsCount.
                    var floorsCount = 1;
                    if (IsAutoFillEnabled) floorsCount = (int)(Blocs.FirstOrDefault()?.FloorsCount ?? 1);

                    for (var i = previousCount; i < BlocsCount; i++)
                    {
                        // Names are letters from the zero-based index: going from 1 to 3 blocs
                        // adds "B" (66) and "C" (67).
                        var toEnd = (char)(65 + i);

                        // Each new bloc gets this project's auto-fill stream and the reference
                        // price per m², 0 when unset.
                        Blocs.Add(new BlocLocal(this.WhenAnyValue(x => x.IsAutoFillEnabled),
                            ReferencePriceM2 ?? 0)
                        {
                            Name = toEnd.ToString(), Id = Guid.NewGuid(), FloorsCount = floorsCount
                        });
                    }
                }
                else if (BlocsCount < previousCount)
                {
                    var toRemoveCount = previousCount - newCount;

                    BlocsToRemove.AddRange(Blocs.Skip(newCount));
                    Blocs = new ObservableCollection<BlocLocal>(Blocs.SkipLast(toRemoveCount));
                }

                _previousBlocsCount = BlocsCount;
                // Adding items keeps the same collection instance, so the Blocs watch below does
                // not fire; BlocksQty is refreshed here instead.
                BlocksQty = Blocs.Count;
            });

        this.WhenAnyValue(x => x.NumberOfParking)
            .WhereNotNull()
            .Subscribe(_ =>
            {
                if (isSkipInitially) return;
                var previousCount = (int)_previousNumberOfParking!;
                var newCount = (int)NumberOfParking!;

                if (NumberOfParking > previousCount)
                {
                    for (var i = previousCount; i < NumberOfParking; i++)
                    {
                        // Parkings are lettered the same way as blocs, from the zero-based index.
                        var toEnd = (char)(65 + i);

                        Parkings.Add(new ParkingLocal
                        {
                            Name = toEnd.ToString(),
                            Id = Guid.NewGuid()
                        });
                    }
                }
                else if (NumberOfParking < previousCount)
                {
                    var toRemoveCount = previousCount - newCount;

                    ParkingsToRemove.AddRange(Parkings.Skip(newCount));
                    Parkings = new ObservableCollection<ParkingLocal>(
                        Parkings.SkipLast(toRemoveCount));
                }

                _previousNumberOfParking = NumberOfParking;
            });

        // Fires on subscription and whenever Blocs is replaced, as when trimming.
        this.WhenAnyValue(x => x.Blocs)
            .WhereNotNull()
            .Subscribe(x => { BlocksQty = Blocs.Count; });

        this.WhenAnyValue(x => x.SelectedBloc)
            .WhereNotNull()
            .Subscribe(x =>
            {
                // Price that marks a target apartment's price as not yet set.
                const int nonExistingPrice = 100_000;

                if (isSkipInitially) return;

                // Bloc "A" is left alone; any other bloc is filled from the first bloc in Blocs,
                // matched by floor name and apartment name.
                if (SelectedBloc.Name != "A")
                {
                    // The first entries of the reference data serve as the default facade and
                    // type.
                    var facadesDataBase = ProjectReferenceData.ApartmentFacades.FirstOrDefault();
                    var typesDataBase = ProjectReferenceData.ApartmentTypes.FirstOrDefault();
                    foreach (var selectedBlocFloor in SelectedBloc.Floors)
                    foreach (var selectedBlocAppartment in selectedBlocFloor.Apartments)
                    {
                        // Missing facade, type and modes are created empty so the comparisons
                        // below can read them.
                        selectedBlocAppartment.ApartmentType ??= new ApartmentType();
                        selectedBlocAppartment.ApartmentFacade ??= new ApartmentFacade();
                        selectedBlocAppartment.ApartmentModes ??= new ObservableCollection<ApartmentMode>();

                        var correspondingApartment =
                            GetApartmentValuesByName(selectedBlocFloor.Name, selectedBlocAppartment.Name);

                        if (correspondingApartment is not null)
                        {
                            // A source apartment without a facade id is given the default facade
                            // and type objects; its id fields are not changed.
                            if (correspondingApartment.ApartmentFacadeId == Guid.Empty)
                            {
                                correspondingApartment.ApartmentFacade = new ApartmentFacade
                                {
                                    Name = facadesDataBase!.Name, Id = facadesDataBase.Id
                                };
                                correspondingApartment.ApartmentType = new ApartmentType
                                {
                                    Name = typesDataBase!.Name, Id = typesDataBase.Id
                                };
                            }

                            // Size 100, Description "Description" and nonExistingPrice count as
                            // untouched and take the source's value; anything else is kept. E.g.
                            // target Size 100 with source Size 75 gives 75, target 80 stays 80.
                            selectedBlocAppartment.Size = selectedBlocAppartment.Size == 100
                                ? correspondingApartment.Size
                                : selectedBlocAppartment.Size;

                            selectedBlocAppartment.Description =
                                selectedBlocAppartment.Description == "Description"
                                    ? correspondingApartment.Description
                                    : selectedBlocAppartment.Description;

                            selectedBlocAppartment.Price = selectedBlocAppartment.Price == nonExistingPrice
                                ? correspondingApartment.Price
                                : selectedBlocAppartment.Price;

                            // The facade is taken from the source when the target has none or
                            // still holds the default; the type below follows the same rule.
                            if (selectedBlocAppartment.ApartmentFacadeId == Guid.Empty ||
                                selectedBlocAppartment.ApartmentFacadeId == facadesDataBase!.Id)
                            {
                                selectedBlocAppartment.ApartmentFacadeId =
                                    correspondingApartment.ApartmentFacadeId;
                                selectedBlocAppartment.ApartmentFacade =
                                    correspondingApartment.ApartmentFacade;
                            }

                            if (selectedBlocAppartment.ApartmentTypeId == Guid.Empty ||
                                selectedBlocAppartment.ApartmentTypeId == typesDataBase!.Id)
                            {
                                selectedBlocAppartment.ApartmentTypeId =
                                    correspondingApartment.ApartmentTypeId;
                                selectedBlocAppartment.ApartmentType =
                                    correspondingApartment.ApartmentType;
                            }

                            // Modes are copied only into an empty target, and the source's
                            // collection instance itself is assigned.
                            selectedBlocAppartment.ApartmentModes =
                                selectedBlocAppartment.ApartmentModes.Count == 0 && correspondingApartment.ApartmentModes is not null
                                    ? correspondingApartment.ApartmentModes
                                    : selectedBlocAppartment.ApartmentModes;
                        }
                    }
                }
            });

        isSkipInitially = false;
    }

    [Reactive] public SolidColorBrush NameErrorBorderColor { get; set; }

    public Guid Id { get; set; }

    [Required] [Reactive] public string Name { get; set; }

    [Reactive] public string Address { get; set; }

    [Reactive] public string Latitude { get; set; }

    [Reactive] public string Longitute { get; set; }

    [Reactive] public string Description { get; set; }

    [Reactive] public decimal? ReferencePriceM2 { get; set; }

    [Reactive] public bool IsDraft { get; set; }

    /// <summary>
    /// The Range limits take effect only through validation; the count handlers do not check them.
    /// </summary>
    [Required] [Reactive] [Range(0, 100)] public double? PremisesCount { get; set; }

    /// <summary>
    /// Validation requires at least one bloc.
    /// </summary>
    [Required] [Reactive] [Range(1, 100)] public double? BlocsCount { get; set; }

    [Required] [Reactive] [Range(0, 100)] public double? NumberOfParking { get; set; }

    [Reactive] public int Size { get; set; }

    /// <summary>
    /// Mirrors Blocs.Count, kept current by the BlocsCount and Blocs handlers.
    /// </summary>
    [Reactive] public int BlocksQty { get; set; }

    [Reactive] public double TotalCost { get; set; }

    [Reactive] public double Progress { get; set; }

    [Reactive] public ObservableCollection<BlocLocal> Blocs { get; set; }

    [Reactive] public ObservableCollection<ParkingLocal> Parkings { get; set; }

    [Reactive] public ObservableCollection<PremiseLocal> Premises { get; set; }

    [Reactive] public ObservableCollection<GetApartmentTypeDto> AppartmentTypes { get; set; }

    /// <summary>
    /// Setting a non-null bloc triggers the apartment fill-in set up in SubscribeToProperties.
    /// </summary>
    [Reactive] public BlocLocal SelectedBloc { get; set; }

    [Reactive] public ProjectStatsModel ProjectStats { get; set; }

    [Reactive] public ProjectStatus CurrentProjectStatus { get; set; }

    [Reactive] public DateTime? ProjectDate { get; set; }

    [Reactive] public string ProjectDatePlaceholder { get; set; }

    /// <summary>
    /// Looks up the floor by name in the first bloc, then the apartment by name. Returns null when
    /// the bloc, floor or apartment is missing; a NullReferenceException along the chain also
    /// yields null.
    /// </summary>
    private ApartmentLocal? GetApartmentValuesByName(string floorName, string name)
    {
        try
        {
            return Blocs.FirstOrDefault()?
                .Floors.FirstOrDefault(s => s.Name == floorName)?
                .Apartments.FirstOrDefault(s => s.Name == name);
        }
        catch (NullReferenceException)
        {
            return null;
        }
    }

    /// <summary>
    /// Hands the reference price, 0 when unset, to every bloc so it can price its apartments.
    /// </summary>
    public void PopulateApartmentsPriceByM2()
    {
        foreach (var bloc in Blocs) bloc.PopulateApartmentsPriceByM2(ReferencePriceM2 ?? 0);
    }
}
