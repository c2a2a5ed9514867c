/*
 * Lists listings one server page at a time, with filters, a debounced search, sorting and CSV
 * export of the page on screen. LoadData sends page size, skip count, the four filters, the search
 * text and the sort key to the listing service, then asks the availability service for the states
 * of the short-term listings on that page in one batched call, and builds each row from its DTO
 * and its state. A version counter lets a slower, older load drop its result instead of
 * overwriting a newer one. Opening, adding, editing and deleting share one lock, so only one panel
 * or dialog is open at a time and a second request made meanwhile is dropped. The selection and
 * search subscriptions are created in OnLoadAsync, before the first load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Listings.Dtos;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Listings;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Linq;

namespace CytaVex.Modules.Listings.ViewModels;

/// <summary>
///     Page principale du module Annonces — liste paginée avec filtres, recherche et export.
///     Pagination + tri portés côté serveur.
/// </summary>
public class ListingsPageViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IListingAppService _listingAppService;
    private readonly IListingAvailabilityService _availability;
    /// <summary>
    /// Used with WaitAsync(0) as a try-lock: a request made while a panel or dialog is already open
    /// returns at once instead of queueing behind it.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);
    /// <summary>
    /// Bumped at the start of each LoadData; a load applies its result only if no other load has
    /// started since. Example: typing "a" starts load 1, typing on to "ab" starts load 2; if load 1
    /// returns afterwards, 1 != 2 and it returns without touching the rows.
    /// </summary>
    private int _loadVersion;

    protected override IReadOnlyCollection<string> WatchedEntities => new[] { "Listing" };

    public string UrlPathSegment { get; }
    public IScreen HostScreen { get; }

    public ListingsPageViewModel(IListingAppService listingAppService, IListingAvailabilityService availability,
        IScreen? screen = null)
    {
        _listingAppService = listingAppService;
        _availability = availability;
        HostScreen = screen!;
        UrlPathSegment = "listings";

        Listings = new ObservableCollection<ListingRow>();
        // Starts on page 1 of 1 until the first load reports the real total.
        CurrentPage = 1;
        TotalPages = 1;
        Columns = DeclareColumns();

        this.BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        // Selecting a row opens it. OpenListing clears the selection afterwards, and WhereNotNull
        // keeps that null from triggering again.
        this.WhenAnyValue(x => x.SelectedListing)
            .WhereNotNull()
            .Subscribe(async _ => await OpenListing());

        this.WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                // A new search can match fewer pages, so it starts again from the first one.
                CurrentPage = 1;
                // Not awaited because Subscribe takes a synchronous handler; the load runs in the
                // background, and WhileLoadingAsync shows its failure as the load error.
                WhileLoadingAsync(LoadData);
            });

        await LoadData();
    }

    [Reactive] public ObservableCollection<ListingRow> Listings { get; set; }
    [Reactive] public ListingRow? SelectedListing { get; set; }
    [Reactive] public string? SearchText { get; set; } = string.Empty;

    private static ListColumnSet DeclareColumns() => new("Listings", null, true,
        new ColumnOption("Name", "Name", true, true, true),
        new ColumnOption("City", "City", true, false, true),
        new ColumnOption("Type", "Type", true, false, true),
        new ColumnOption("Transaction", "Transaction", true, false, true),
        new ColumnOption("Surface", "Surface", true, false, true),
        new ColumnOption("Price", "Price", true, false, false),
        new ColumnOption("Availability", "Availability", true, false, false));

    protected override Task LoadPageAsync() => LoadData();

    private async Task LoadData()
    {
        Loaded(false);
        // Captures this load's number for the check after the awaits.
        var version = ++_loadVersion;

        var result = await _listingAppService.GetAllListingsWithNoIncludeAsync(new PagedListingsDto
        {
            MaxResultCount = PageSize,
            SkipCount = PageSkipCount,
            Type = SelectedType,
            Kind = SelectedKindType,
            Availability = SelectedAvailabilityType,
            Condition = SelectedConditionType,
            Search = SearchText,
            SortKey = CurrentSort?.Key,
            SortDescending = CurrentSort?.IsDescending ?? false
        });

        // A null result leaves the current rows and totals as they are but still ends the loading
        // state.
        if (result is not null)
        {
            // Disponibilité « au jour » pour les locations courte durée — une requête serveur, pas de N+1.
            var rentalIds = result.Items
                .Where(item => item.Kind.GetValueOrDefault() == ListingKindType.ShortTerm)
                .Select(item => item.Id)
                .ToList();

            // With no short-term rows the service is not called and the empty dictionary gives
            // every row a null state.
            var states = rentalIds.Count > 0
                ? await _availability.AtAsync(rentalIds, null)
                : new Dictionary<Guid, NightlyAvailability>();

            // A load overtaken by a newer one (the search typed on) leaves the newer rows in place.
            if (version != _loadVersion) return;
            // Rows whose id has no entry, including every listing that is not short-term, get a
            // null availability.
            Listings = new ObservableCollection<ListingRow>(
                result.Items.Select(item => new ListingRow(item,
                    states.TryGetValue(item.Id, out var state) ? state : default(NightlyAvailability?))));
            // Passes the server's total match count and the number of rows on this page to the
            // base class's paging.
            UpdatePagingTotals(result.TotalCount, Listings.Count);
        }

        Loaded(true);
    }

    private async Task OpenListing()
    {
        if (!PermissionConverter.CheckPermission("Permissions.Listings.Listings.View")) return;
        if (SelectedListing is null) return;

        // If another panel or dialog holds the lock, the open is dropped and the row stays
        // selected.
        if (!await _navigationLock.WaitAsync(0)) return;
        try
        {
            var viewModel = (ListingOverviewViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(ListingOverviewViewModel), SelectedListing.Dto);
            await SlidingContentService.Instance.OpenSlidingContentAsync<ListingOverviewViewModel>(viewModel, false, true, true, true);
            // Clearing the selection lets the same row be picked again, since WhenAnyValue only
            // fires on a change.
            SelectedListing = null;
            await LoadData();
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    public ReactiveCommand<Unit, Unit> AddListingCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        if (!await _navigationLock.WaitAsync(0)) return;
        try
        {
            var viewModel = (AddEditListingViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditListingViewModel));
            var dataChanged =
                await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditListingViewModel>(viewModel, false, false, true, true);
            // A null result from the panel means there is nothing to refresh, so the reload is
            // skipped.
            if (dataChanged == null) return;

            await LoadData();
        }
        finally
        {
            _navigationLock.Release();
        }
    });

    public ReactiveCommand<ListingDto, Unit> EditListingCommand =>
        ReactiveCommand.CreateFromTask<ListingDto>(async (selectedListing) =>
        {
            if (!await _navigationLock.WaitAsync(0)) return;
            try
            {
                var viewModel = (AddEditListingViewModel)ApplicationServiceProvider.CreateInstance(
                    typeof(AddEditListingViewModel), selectedListing);
                var dataChanged =
                    await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditListingViewModel>(viewModel, false, false, true, true);
                if (dataChanged == null) return;

                await LoadData();
            }
            finally
            {
                _navigationLock.Release();
            }
        });

    public ReactiveCommand<ListingDto, Unit> DeleteListingCommand =>
        ReactiveCommand.CreateFromTask<ListingDto>(async (selectedListing) =>
        {
            if (!await _navigationLock.WaitAsync(0)) return;
            try
            {
                // The confirmation runs DeleteListing as its action; that method reloads, and the
                // dialog's non-null result leads to one more reload below.
                var model = new ConfirmationViewModel(() => DeleteListing(selectedListing),
                    LanguageLocalizer.Instance["AreYouSureYouWantToDelete"], ConfirmationNature.Delete);
                var window = new ConfirmationWindow
                {
                    DataContext = model
                };
                // Without a classic desktop lifetime there is no main window to own the dialog, so
                // nothing is shown and nothing deleted.
                if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
                    return;

                // A null dialog result means the user closed or cancelled it.
                if (await window.ShowDialog<ConfirmationViewModel>(lifetime.MainWindow!) == null)
                    return;

                await LoadData();
            }
            finally
            {
                _navigationLock.Release();
            }
        });

    private async Task DeleteListing(ListingDto? selectedListing)
    {
        // A null DTO is ignored so the confirmation action can still complete.
        if (selectedListing == null) return;
        await _listingAppService.DeleteAsync(selectedListing.Id);
        await LoadData();
    }

    #region Filters
    public IEnumerable<ListingType> Types => Enum.GetValues<ListingType>();

    [Reactive]
    public ListingType? SelectedType { get; set; }

    public IReadOnlyList<ListingKindOption> KindTypes { get; } = ListingKindOption.All();

    [Reactive]
    public ListingKindType? SelectedKindType { get; set; }

    /// <summary>
    /// Distinct drops repeated values that enum members sharing one number would otherwise list
    /// more than once.
    /// </summary>
    public IEnumerable<ListingAvailabilityType> AvailabilityTypes => Enum.GetValues<ListingAvailabilityType>().Distinct();

    [Reactive]
    public ListingAvailabilityType? SelectedAvailabilityType { get; set; }

    public IEnumerable<ListingConditionType> ConditionTypes => Enum.GetValues<ListingConditionType>();

    [Reactive]
    public ListingConditionType? SelectedConditionType { get; set; }

    public ReactiveCommand<Unit, Unit> FilterCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        // Filters can shrink the result, so paging restarts at the first page.
        CurrentPage = 1;
        await LoadData();
    });

    public ReactiveCommand<Unit, Unit> ResetCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        // Clears only the four filters; the search text and the sort stay as they are.
        SelectedType = null;
        SelectedKindType = null;
        SelectedAvailabilityType = null;
        SelectedConditionType = null;
        CurrentPage = 1;
        await LoadData();
    });
    #endregion

    #region Export
    public ReactiveCommand<Unit, Unit> ExportCommand =>
        ReactiveCommand.CreateFromTask(ExportAsync);

    /// <summary>
    /// Exports only the rows of the loaded page, not every matching listing; each row gives its
    /// eleven values in the same order as the eleven headers.
    /// </summary>
    private async Task ExportAsync()
    {
        await CsvExporter.ExportAsync(
            "annonces",
            ["Nom", "Type", "Categorie", "Disponibilite", "Etat", "Surface", "Adresse", "Ville",
             "Prix de vente", "Prix de reference", "Loyer mensuel"],
            Listings.Select<ListingRow, object[]>(l => [
                l.Name, l.TypeLabel, l.KindLabel, l.AvailabilityLabel, l.Dto.Condition,
                l.Dto.Size, l.Dto.Address, l.City,
                l.Dto.ActualSellingPrice, l.Dto.ReferenceSellingPrice, l.Dto.RentByMonthPrice
            ]).ToList());
    }
    #endregion
}
