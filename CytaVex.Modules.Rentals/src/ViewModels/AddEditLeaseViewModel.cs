/*
 * Backs the form for creating a lease or editing an existing one: the constructor prefills fields
 * from an optional saved lease, OnLoadAsync fetches tenants and rentable listings, and SaveAsync
 * sends the form to the lease service. Picking a listing copies its name and any positive rent
 * into the form, except while the saved listing is restored by id under the _restoring flag.
 * Tenant search is throttled and keeps the current tenant in the results. The derived getters
 * (save eligibility, deposit text, empty-listing copy) are plain properties, so WhenAnyValue
 * subscriptions raise their change notifications by hand.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Clients.Dtos;
using CytaVex.Clients;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Rentals;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Rentals.ViewModels;

public class AddEditLeaseViewModel : LazyLoadedViewModelBase
{
    private readonly ILeaseAppService _leases;
    private readonly IClientAppService _clients;
    private readonly IListingAppService _listings;
    /// <summary>
    /// The lease being edited, or null for a new one; it supplies Id and RowVersion on save, picks
    /// the title key and drives the restore step in OnLoadAsync.
    /// </summary>
    private readonly LeaseDto? _edit;

    /// <summary>
    /// True while rebuilding the editor from an existing lease – selections come from
    /// saved ids rather than the picker gestures, so prefill must not overwrite.
    /// </summary>
    private bool _restoring;

    /// <summary>The <c>PropertyKind</c> stamped on a lease tied to a listing.</summary>
    private const string ListingPropertyKind = "listing";

    /// <summary>Every Rent-for-month listing regardless of availability – the wall between "no rent listing yet" and "all taken".</summary>
    private int _rentListingsInCatalogue;

    public AddEditLeaseViewModel(ILeaseAppService leases, IClientAppService clients, IListingAppService listings, LeaseEditorContext? context = null)
    {
        _leases = leases;
        _clients = clients;
        _listings = listings;
        _edit = context?.Edit;

        // The prefill runs before any subscription is attached, so the handlers below first see
        // these values as their initial emission rather than as user edits.
        if (_edit is not null)
        {
            PropertyLabel = _edit.PropertyLabel;
            StartDate = _edit.StartDate;
            DurationMonths = _edit.DurationMonths;
            MonthlyRent = _edit.MonthlyRent;
            MonthlyCharges = _edit.MonthlyCharges;
            DueDayOfMonth = _edit.DueDayOfMonth;
            AnnualIndexationPercent = _edit.AnnualIndexationPercent;
            ExitMonthInFull = _edit.ExitMonthInFull;
        }
        // A new lease defaults to Monthly; a saved periodicity must match one of the three
        // options, or First throws.
        SelectedPeriodicity = Periodicities.First(option => option.Value == (_edit?.Periodicity ?? RentPeriodicity.Monthly));

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditLeaseViewModel>());

        // Picking a property carries its name and rent across.
        // Skipped while rebuilding an existing lease, whose selections are restored by id.
        this.WhenAnyValue(x => x.SelectedListing).Subscribe(listing =>
        {
            // Clearing the selection leaves the label and rent as they are.
            if (listing is null || _restoring)
            {
                return;
            }

            PropertyLabel = listing.Name;
            // A listing with no rent-by-month price, or a price of 0, keeps whatever rent is
            // already typed.
            if (listing.RentByMonthPrice is { } rent && rent > 0)
            {
                MonthlyRent = rent;
            }
        });

        // DepositAmountText and CanSave are computed getters, so they are announced whenever one
        // of their inputs changes.
        this.WhenAnyValue(x => x.MonthlyRent, x => x.DepositMonths).Subscribe(_ => this.RaisePropertyChanged(nameof(DepositAmountText)));
        this.WhenAnyValue(x => x.SelectedTenant, x => x.PropertyLabel, x => x.MonthlyRent, x => x.DurationMonths)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));

        // The empty state ("no / all taken") and its copy are decided once the catalogue is in.
        this.WhenAnyValue(x => x.IsLoaded, x => x.Listings).Subscribe(_ =>
        {
            this.RaisePropertyChanged(nameof(HasNoListing));
            this.RaisePropertyChanged(nameof(AllRentListingsAreTaken));
            this.RaisePropertyChanged(nameof(NoListingTitle));
            this.RaisePropertyChanged(nameof(NoListingHint));
        });

        // Skip(1) drops the empty value emitted on subscription, so the first search comes from
        // OnLoadAsync; Throttle waits for 250 ms without typing, and results come back on the main
        // thread because they replace the bound Tenants collection.
        this.WhenAnyValue(x => x.TenantQuery)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(query => SearchTenantsAsync(query));

        BeginLoading();
    }

    // -- Tenant ------------------------------------------------------------------------

    [Reactive] public string TenantQuery { get; set; } = string.Empty;

    /// <summary>
    /// Exceptions are caught here because the throttled subscription discards the returned task.
    /// </summary>
    private async Task SearchTenantsAsync(string? query)
    {
        try
        {
            var found = await _clients.GetClientsBySearchAsync(query?.Trim() ?? string.Empty, 20);
            // Keep the chosen tenant selectable even if it no longer matches the query.
            var chosen = SelectedTenant;
            // Re-adding the selection at the top stops the picker from losing its chosen item when
            // a new query does not match it.
            if (chosen is not null && found.TrueForAll(client => client.Id != chosen.Id))
            {
                found.Insert(0, chosen);
            }

            Tenants = new ObservableCollection<GetClientDto>(found);
        }
        catch (Exception ex)
        {
            // On failure the previous Tenants list stays in place.
            AppLog.Warning("Tenant search unavailable: {Message}", ex.Message);
        }
    }

    [Reactive] public ObservableCollection<GetClientDto> Tenants { get; set; } = new();
    [Reactive] public GetClientDto? SelectedTenant { get; set; }

    // -- Identity ----------------------------------------------------------------------

    public string EditorTitle => LanguageLocalizer.Instance[_edit is null ? "LeaseNew" : "LeaseEdit"];

    [Reactive] public string PropertyLabel { get; set; } = string.Empty;

    public List<PeriodicityOption> Periodicities { get; } =
    [
        new(RentPeriodicity.Monthly, LanguageLocalizer.Instance["RentPeriodicityMonthly"]),
        new(RentPeriodicity.Quarterly, LanguageLocalizer.Instance["RentPeriodicityQuarterly"]),
        new(RentPeriodicity.Annual, LanguageLocalizer.Instance["RentPeriodicityAnnual"])
    ];

    [Reactive] public PeriodicityOption SelectedPeriodicity { get; set; } = null!;

    [Reactive] public List<ListingDto> Listings { get; set; } = new();
    [Reactive] public ListingDto? SelectedListing { get; set; }

    /// <summary>
    /// False until loading finishes, so the empty state cannot flash while listings are still being
    /// fetched.
    /// </summary>
    public bool HasNoListing => IsLoaded && Listings.Count == 0;

    /// <summary>
    /// No offer is left while the catalogue still holds Rent-for-month listings:
    /// every one of them is taken.
    /// </summary>
    public bool AllRentListingsAreTaken => HasNoListing && _rentListingsInCatalogue > 0;

    /// <summary>
    /// With no offer left and, say, 3 rent listings in the catalogue, the "all rented" copy is
    /// shown; with 0 the "no rent listing" copy is shown.
    /// </summary>
    public string NoListingTitle => LanguageLocalizer.Instance[AllRentListingsAreTaken ? "LeaseAllListingsRented" : "LeaseNoRentListing"];

    public string NoListingHint => LanguageLocalizer.Instance[AllRentListingsAreTaken ? "LeaseAllListingsRentedHint" : "LeaseNoRentListingHint"];

    // -- Dates and amounts -------------------------------------------------------------

    [Reactive] public DateTime? StartDate { get; set; } = DateTime.Today;
    [Reactive] public int DurationMonths { get; set; } = 12;
    [Reactive] public decimal MonthlyRent { get; set; }
    [Reactive] public decimal MonthlyCharges { get; set; }
    [Reactive] public int DueDayOfMonth { get; set; } = 1;
    [Reactive] public decimal DepositMonths { get; set; } = 2;
    [Reactive] public decimal? AnnualIndexationPercent { get; set; }
    [Reactive] public bool ExitMonthInFull { get; set; }

    /// <summary>
    /// For example, a rent of 800 and 2 deposit months gives "= " followed by 1600 formatted by
    /// Money.
    /// </summary>
    public string DepositAmountText => "= " + Money.Format(MonthlyRent * DepositMonths);

    // -- Commands ----------------------------------------------------------------------

    [Reactive] public string EditorError { get; set; } = string.Empty;
    /// <summary>
    /// Notified from the catch in SaveAsync.
    /// </summary>
    public bool HasError => !string.IsNullOrWhiteSpace(EditorError);

    /// <summary>
    /// The dates, charges and deposit are not checked; only a tenant, a non-blank label, a positive
    /// rent and at least one month are required.
    /// </summary>
    public bool CanSave =>
        SelectedTenant is not null
        && !string.IsNullOrWhiteSpace(PropertyLabel)
        && MonthlyRent > 0
        && DurationMonths >= 1;

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    /// <summary>
    /// SaveCommand is built without a can-execute observable, so this guard is what blocks an
    /// incomplete form.
    /// </summary>
    private async Task SaveAsync()
    {
        if (!CanSave)
        {
            return;
        }

        EditorError = string.Empty;
        try
        {
            // A new lease sends null Id and RowVersion; when a listing is chosen, its id fills
            // both ListingId and PropertyId and PropertyKind becomes "listing", otherwise all
            // three stay null.
            await _leases.SaveAsync(new SaveLeaseDto
            {
                Id = _edit?.Id,
                RowVersion = _edit?.RowVersion,
                TenantId = SelectedTenant!.Id,
                PropertyLabel = PropertyLabel,
                ListingId = SelectedListing?.Id,
                PropertyKind = SelectedListing is null ? null : ListingPropertyKind,
                PropertyId = SelectedListing?.Id,
                StartDate = StartDate ?? DateTime.Today,
                DurationMonths = DurationMonths,
                Periodicity = SelectedPeriodicity?.Value ?? RentPeriodicity.Monthly,
                MonthlyRent = MonthlyRent,
                MonthlyCharges = MonthlyCharges,
                DueDayOfMonth = DueDayOfMonth,
                DepositMonths = DepositMonths,
                AnnualIndexationPercent = AnnualIndexationPercent,
                ExitMonthInFull = ExitMonthInFull
            });
            // The editor closes only after the service call returns without throwing.
            SlidingContentService.Instance.CloseSlidingContent<AddEditLeaseViewModel>(this);
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key for the text shown to the user.
            EditorError = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    // -- Load --------------------------------------------------------------------------

    protected override async Task OnLoadAsync()
    {
        // Tenants and listings must be loaded before the restore below, which selects items out of
        // both lists.
        await SearchTenantsAsync(null);
        await LoadListingsAsync();

        // Rebuilding an existing lease selects its tenant and its listing by id.
        if (_edit is not null)
        {
            // The saved tenant is fetched by id because the unfiltered search may not include it;
            // it is placed first and removed from the rest of the list to avoid a duplicate.
            var tenant = await _clients.GetClientByIdAsync(_edit.TenantId);
            if (tenant is not null)
            {
                var tenants = new List<GetClientDto> { tenant };
                tenants.AddRange(Tenants.Where(client => client.Id != tenant.Id));
                Tenants = new ObservableCollection<GetClientDto>(tenants);
                SelectedTenant = tenant;
            }

            // The flag stops the listing subscription from overwriting the saved label and rent
            // with the listing's current values; if the saved listing id is not in Listings, the
            // selection stays null.
            _restoring = true;
            SelectedListing = Listings.FirstOrDefault(listing => listing.Id == _edit.ListingId);
            _restoring = false;
        }
    }

    /// <summary>
    /// Every Rent-for-month listing that's available, plus the lease's own listing.
    /// </summary>
    private async Task LoadListingsAsync()
    {
        // Only available rent listings are requested, at most 500 of them.
        var offered = (await _listings.GetAllListingsWithNoIncludeAsync(new PagedListingsDto
        {
            MaxResultCount = 500,
            Kind = ListingKindType.Rent,
            Availability = ListingAvailabilityType.Available
        })).Items.ToList();

        // Keep the lease's listing even while its availability flag reads rented.
        if (_edit?.ListingId is { } carried)
        {
            // The lease's own listing is usually marked rented, so it is fetched separately when
            // the filtered query left it out.
            if (offered.All(listing => listing.Id != carried))
            {
                try
                {
                    offered.Add(await _listings.GetAsync(carried));
                }
                catch (Exception ex)
                {
                    // If that fetch fails, the listing is simply absent and the restore leaves no
                    // selection.
                    AppLog.Error(ex, "Bien du bail {Lease}", _edit.Number);
                }
            }
        }

        // Sorted by name for the picker.
        Listings = offered.OrderBy(listing => listing.Name).ToList();

        // With nothing on offer, a second query counts all rent listings regardless of
        // availability; only TotalCount is read, so a single result is enough. This count
        // separates "none exist" from "all taken".
        if (Listings.Count == 0)
        {
            var catalogue = await _listings.GetAllListingsWithNoIncludeAsync(new PagedListingsDto
            {
                MaxResultCount = 1,
                Kind = ListingKindType.Rent
            });
            _rentListingsInCatalogue = catalogue.TotalCount;
        }
        else
        {
            // Any value above zero here is enough, since AllRentListingsAreTaken also requires an
            // empty list.
            _rentListingsInCatalogue = Listings.Count;
        }
    }
}
