/*
 * Keeps an editable real-estate project model whose premise, bloc and parking collections grow or
 * shrink to match the numeric counts typed into it. The constructor that takes an autofill
 * observable calls SubscribeToProperties, which wires reactive handlers on the count, Premises,
 * Blocs and SelectedBloc properties. Each count handler compares the new count with a private
 * previous value, appends generated items or trims the tail, and moves trimmed items into the
 * matching ToRemove list. When autofill is on, new premises and blocs copy size or floor count
 * from the first existing item. Selecting a bloc other than "A" copies apartment values that still
 * hold defaults from the first bloc's matching apartments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Media;
using DynamicData;
using DynamicData.Binding;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.Enums;
using cytaVex.Projects;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;
using cytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace cytaVex.Modules.Projects.Models
{
    /// <summary>
    /// Reactive view model for one project; the [Reactive] properties raise change notifications
    /// that the handlers in SubscribeToProperties observe, so setting a count property changes the
    /// collections at once.
    /// </summary>
    public class ProjectLocal: ReactiveObject
    {
        [Reactive]
        public SolidColorBrush NameErrorBorderColor { get; set; }

        public Guid Id { get; set; }

        [Required]
        [Reactive] public string Name { get; set; }

        [Reactive] public string Address { get; set; }

        [Reactive] public string Latitude { get; set; }

        [Reactive] public string Longitute { get; set; }

        [Reactive] public string Description { get; set; }

        [Reactive] public decimal? ReferencePriceM2 { get; set; }
        [Reactive] public bool IsDraft { get; set; }

        [Required]
        [Reactive]
        [Range(0, 100)]
        public double? PremisesCount { get; set; }

        [Required]
        [Reactive]
        [Range(1, 100)]
        public double? BlocsCount { get; set; }

        [Required]
        [Reactive]
        [Range(0, 100)]
        public double? NumberOfParking { get; set; }

        [Reactive] public int Size { get; set; }

        [Reactive] public int BlocksQty { get; set; }

        [Reactive] public double TotalCost { get; set; }

        [Reactive] public double Progress { get; set; }

        [Reactive] public ObservableCollection<PremiseLocal> Premises { get; set; }
        [Reactive] public ObservableCollection<BlocLocal> Blocs { get; set; }

        [Reactive] public ObservableCollection<ParkingLocal> Parkings { get; set; }
        [Reactive] public ObservableCollection<GetApartmentTypeDto> AppartmentTypes { get; set; }

        /// <summary>
        /// Last count each handler applied; null reads as 0, so the first non-null count is treated
        /// as growth from zero.
        /// </summary>
        private double? _previousBlocsCount;
        private double? _previousNumberOfParking;
        private double? _previousPremisesCount;

        /// <summary>
        /// Backs IsAutoFillEnabled with the latest value of the observable given to the second
        /// constructor; the parameterless constructor never assigns it.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isAutoFillEnabled;
        public bool IsAutoFillEnabled => _isAutoFillEnabled.Value;


        /// <summary>
        /// Collect items cut off when a count is lowered, in their original order, so they remain
        /// reachable after the collection is rebuilt without them.
        /// </summary>
        public List<BlocLocal> BlocsToRemove;
        public List<PremiseLocal> PremisesToRemove;
        public List<ParkingLocal> ParkingsToRemove;

        [Reactive] public BlocLocal SelectedBloc  { get; set; }

        [Reactive] public ProjectStatsModel ProjectStats { get; set; }

        [Reactive] public ProjectStatus CurrentProjectStatus { get; set; }
        [Reactive] public DateTime ProjectDate { get; set; }

        [Reactive] public string ProjectDatePlaceholder { get; set; }


        /// <summary>
        /// Looks up the apartment with the given floor and apartment name in the first bloc;
        /// missing blocs or floors yield null through the null-conditional chain, and a null Floors
        /// or Apartments collection raises NullReferenceException, which the catch also turns into
        /// null.
        /// </summary>
        private ApartmentLocal GetAppartmentValuesByName(string floorName, string name)
            {
            try
            {
                return Blocs
                    .FirstOrDefault()
                    ?.Floors.FirstOrDefault
                         (s => s.Name == floorName)
                    ?.Apartments.FirstOrDefault
                         (s => s.Name == name);
            }
            catch (NullReferenceException)
            {
                return null;
            }
        }


        public ProjectLocal()
        {
            Latitude = "Latitude";
            Longitute = "Longitute";
            BlocsToRemove = new List<BlocLocal>();
            PremisesToRemove = new List<PremiseLocal>();
            ParkingsToRemove = new List<ParkingLocal>();
        }

        /// <summary>
        /// If IsAutoFillEnabled come true, it's corresponding to a new project added
        /// </summary>
        /// <param name="autoFillEnabledObservable"></param>
        public ProjectLocal(IObservable<bool> autoFillEnabledObservable)
        {
            Latitude = "Latitude";
            Longitute = "Longitute";
            BlocsToRemove = new List<BlocLocal>();
            PremisesToRemove = new List<PremiseLocal>();
            ParkingsToRemove = new List<ParkingLocal>();
            // Subscribing first makes IsAutoFillEnabled readable before the handlers below consult
            // it.
            autoFillEnabledObservable.ToProperty(this, x => x.IsAutoFillEnabled, out _isAutoFillEnabled);
            SubscribeToProperties();
        }

        /// <summary>
        /// Creates fresh collections and registers every reactive handler; WhenAnyValue emits the
        /// current value on subscription, so each handler also runs once immediately for non-null
        /// values.
        /// </summary>
        private void SubscribeToProperties()
        {
            ParkingsToRemove = new List<ParkingLocal>();
            BlocsToRemove = new List<BlocLocal>();
            Blocs = new ObservableCollection<BlocLocal>();
            Premises = new ObservableCollection<PremiseLocal>();
            Parkings = new ObservableCollection<ParkingLocal>();
            AppartmentTypes = new ObservableCollection<GetApartmentTypeDto>();

            // Guard shared with the size handler below, because assigning Size to other premises
            // triggers more refresh notifications that would otherwise re-enter the loop.
            var isCurrentlyUpdatingSize = false;
            // Switch drops the change stream of a replaced Premises collection and follows the new
            // one, and AutoRefresh emits a change whenever any premise's Size property changes.
            this.WhenAnyValue(x => x.Premises)
            .WhereNotNull()
            .Select(premises => premises.ToObservableChangeSet())
            .Switch()
            .AutoRefresh(premise => premise.Size)
            .Subscribe(changes =>
            {
                if (!IsAutoFillEnabled || isCurrentlyUpdatingSize)
                {
                    return;
                }
                // Only the first change in a batch is used; its premise's new Size is pushed to
                // every other premise.
                var changedPremise = changes.FirstOrDefault()?.Item.Current;
                var newSize = changedPremise?.Size;
                if (newSize is null) return;
                isCurrentlyUpdatingSize = true;
                foreach (var premise in Premises)
                {
                    if (premise != changedPremise)
                    {
                        premise.Size = newSize;
                    }
                }

                isCurrentlyUpdatingSize = false;
            });
            
            this.WhenAnyValue(x=>x.PremisesCount).WhereNotNull().Subscribe(_ =>
            {
                // A value such as 2.5 prints with a non-digit character, so it is ignored and the
                // previous count is kept.
                if (PremisesCount.ToString() is { } s && s.Any(c => !char.IsDigit(c)))
                {
                    return;
                }
                // previous number of premises
                var beforeChange = (int) _previousPremisesCount.GetValueOrDefault();

                // New number of premises
                var newPremisesQty = (int) PremisesCount.Value;
                // Growth from 2 to 5 adds premises named "3", "4" and "5" with size 100, or with
                // the first premise's size when autofill is on.
                if (PremisesCount > beforeChange)
                {
                    // If there is new premises we want to add them
                    var size = 100;
                    // If Autofill is true, new premises have same size as others
                    if (IsAutoFillEnabled
                        && Premises.FirstOrDefault() is { } premise
                        && premise.Size is { } premiseSize)
                    {
                        size = premiseSize;
                    }

                    for (int i = beforeChange + 1;
                         i < PremisesCount + 1;
                         i++)
                    {
                        Premises.Add(new PremiseLocal()
                        {
                            Name = i.ToString(),
                            Id = Guid.NewGuid(),
                            Size = size
                        });
                    }
                }
                else if (PremisesCount < beforeChange)
                {
                    // Shrinking from 5 to 3 gives skipNumber 2; premises 4 and 5 go to
                    // PremisesToRemove and Premises is replaced by a new collection of the first
                    // three, which the Switch above picks up.
                    var skipNumber = beforeChange - newPremisesQty;
                    PremisesToRemove.AddRange(Premises.Skip(newPremisesQty));
                    Premises = new ObservableCollection<PremiseLocal>(Premises.SkipLast(skipNumber));
                }

                _previousPremisesCount = PremisesCount;
            });

            this.WhenAnyValue(x => x.BlocsCount).WhereNotNull().Subscribe(_ =>
            {
                // The count is truncated to int by the cast; the Range attribute is not checked
                // here.
                var beforeChange = (int) _previousBlocsCount.GetValueOrDefault();
                var newBlocQty = (int) BlocsCount.Value;
                if (BlocsCount > beforeChange)
                {
                    var floorsCount = 1;
                    if (IsAutoFillEnabled && Blocs.FirstOrDefault() is { } bloc && bloc.FloorsCount is { } blocFloor)
                    {
                        floorsCount = (int) (blocFloor);
                    }

                    // Blocs are named by letter from their zero-based position, so growth from 0
                    // to 3 adds A, B and C, each given the autofill observable and the reference
                    // price (0 when unset).
                    for (int i = beforeChange;
                         i < BlocsCount;
                         i++)
                    {
                        char next = (char) ('A' + i);
                        Blocs.Add(new BlocLocal(this.WhenAnyValue(x=>x.IsAutoFillEnabled), ReferencePriceM2.GetValueOrDefault())
                        {
                            Name = next.ToString(),
                            Id = Guid.NewGuid(),
                            FloorsCount = floorsCount
                        });
                    }
                }
                else if (BlocsCount < beforeChange)
                {
                    // As with premises, the tail beyond the new count is recorded for removal and
                    // Blocs is replaced, which also fires the Blocs handler below.
                    var skipNumber = beforeChange - newBlocQty;
                    BlocsToRemove.AddRange(Blocs.Skip(newBlocQty));
                    Blocs = new ObservableCollection<BlocLocal>(Blocs.SkipLast(skipNumber));

                }

                _previousBlocsCount = BlocsCount;
                // Set here as well because adding blocs changes the existing collection without
                // replacing it, so the Blocs handler does not run.
                BlocksQty = Blocs.Count;
            });

            this.WhenAnyValue(x => x.NumberOfParking).WhereNotNull().Subscribe(_ =>
            {
                // Parkings follow the same letter naming and trim rules as blocs but carry no size
                // or floor data.
                var beforeChange = (int) _previousNumberOfParking.GetValueOrDefault();
                var newParkingQty = (int) NumberOfParking.Value;
                if (NumberOfParking > beforeChange)
                {
                    for (int i = beforeChange;
                         i < NumberOfParking;
                         i++)
                    {
                        char next = (char) ('A' + i);

                        Parkings.Add(new ParkingLocal()
                        {
                            Name = next.ToString(),
                            Id = Guid.NewGuid()
                        });
                    }
                }
                else if (NumberOfParking < beforeChange)
                {
                    var skipNumber = beforeChange - newParkingQty;

                    ParkingsToRemove.AddRange(Parkings.Skip(newParkingQty));
                    Parkings = new ObservableCollection<ParkingLocal>(Parkings.SkipLast(skipNumber));

                }

                _previousNumberOfParking = NumberOfParking;
            });
            // Keeps BlocksQty in step whenever the Blocs collection instance is replaced.
            this.WhenAnyValue(x => x.Blocs)
                .WhereNotNull()
                .Subscribe(_ =>
                {
                    BlocksQty = Blocs.Count;
                });
            
            // Copies default-valued apartment data from the first bloc into the selected bloc;
            // selecting bloc "A" leaves everything unchanged.
            this.WhenAnyValue(x => x.SelectedBloc).WhereNotNull().Subscribe(_ =>
            {
                var maxPrice = 100000;
                // Simple view
                // If the selected Bloc is not the first
                if (SelectedBloc.Name != "A")
                {
                    // The first application-wide facade and type serve as both the fill-in for
                    // reference apartments with no facade and as the marker of a not-yet-chosen
                    // value.
                    var defaultFacade = ApplicationLocalDataProvider.ApartmentFacades.FirstOrDefault();
                    var defaultType = ApplicationLocalDataProvider.ApartmentTypes.FirstOrDefault();
                    foreach (var floor in SelectedBloc.Floors)
                    {
                        foreach (var appartment in floor.Apartments)
                        {
                            // Missing type, facade and modes are created first so the comparisons
                            // below can read them.
                            appartment.ApartmentType ??= new ApartmentType();
                            appartment.ApartmentFacade ??= new ApartmentFacade();
                            appartment.ApartmentModes ??= new ObservableCollection<ApartmentMode>();

                            // Apartments are matched by floor name and apartment name, so floor
                            // "2", apartment "3" of bloc B takes its values from floor "2",
                            // apartment "3" of the first bloc.
                            var BlocAppartment = GetAppartmentValuesByName(floor.Name, appartment.Name);
                            if (BlocAppartment is not null)
                            {
                                // A reference apartment without a facade id gets the default
                                // facade and type objects, which are then copied below.
                                if (BlocAppartment.ApartmentFacadeId == Guid.Empty)
                                {
                                    BlocAppartment.ApartmentFacade = new ApartmentFacade()
                                    {
                                        Name = defaultFacade.Name,
                                        Id = defaultFacade.Id
                                    };
                                    BlocAppartment.ApartmentType = new ApartmentType()
                                    {
                                        Name = defaultType.Name,
                                        Id = defaultType.Id
                                    };
                                }

                                // Size 100, Description "Description" and Price 100000 are treated
                                // as untouched defaults and replaced by the reference values; any
                                // other value is kept.
                                appartment.Size = appartment.Size == 100 ? BlocAppartment.Size : appartment.Size;
                                appartment.Description = appartment.Description == "Description" ? BlocAppartment.Description : appartment.Description;
                                appartment.Price = appartment.Price == maxPrice ? BlocAppartment.Price : appartment.Price;
                                // An empty facade id or the default facade id counts as unset, so
                                // the reference apartment's facade id and facade are taken.
                                if (appartment.ApartmentFacadeId == Guid.Empty || appartment.ApartmentFacadeId == defaultFacade.Id)
                                {
                                    appartment.ApartmentFacadeId = BlocAppartment.ApartmentFacadeId;
                                    appartment.ApartmentFacade = BlocAppartment.ApartmentFacade;
                                }
                                if (appartment.ApartmentTypeId == Guid.Empty || appartment.ApartmentTypeId == defaultType.Id)
                                {
                                    appartment.ApartmentTypeId = BlocAppartment.ApartmentTypeId;
                                    appartment.ApartmentType = BlocAppartment.ApartmentType;
                                }
                                // Modes are taken only when this apartment has none and the
                                // reference has a collection; the reference collection instance
                                // itself is assigned.
                                appartment.ApartmentModes = appartment.ApartmentModes.Count == 0 && BlocAppartment.ApartmentModes is not null ? BlocAppartment.ApartmentModes : appartment.ApartmentModes;
                            }
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Recomputes apartment prices by delegating to each bloc with the reference price per
        /// square metre, using 0 when it is unset.
        /// </summary>
        public void PopulateApartmentsPriceByM2()
        {
            // Calculating appartments prices
            foreach (var bloc in Blocs)
            {
                bloc.PopulateApartmentsPriceByM2(ReferencePriceM2.GetValueOrDefault());
            }
        }
    }
}
