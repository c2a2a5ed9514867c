/*
 * Tests that drive the listings and rentals view models, and for some of them their Avalonia views
 * in a headless window, against services from ApplicationServiceProvider. Each test first awaits
 * Session.MasterAsync, then builds its view model through the provider or by hand and asserts on
 * its state after commands, loads or UI jobs. Data comes from the real app services, except in the
 * search test, where a DispatchProxy stands in for IListingAppService so that its answers can fail
 * or be delayed on purpose. Several tests poll by pumping Dispatcher.UIThread jobs and waiting
 * between checks, because reloads land asynchronously.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Tests;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Modules.Listings.ViewModels;
using CytaVex.Modules.Listings.Views;
using CytaVex.Modules.Rentals.ViewModels;
using CytaVex.Modules.Rentals.Views;

namespace CytaVex.Modules.Purchases.Tests;

/// <summary>Jobs of the listings and the rentals, through their view models and services.</summary>
public class ListingsRentalsJobTests
{
    /// <summary>
    /// Each call asks the provider for a new per-call instance, so two calls in one test do not
    /// share a service object.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// AvaloniaFact runs the test inside the Avalonia headless session, on its UI thread, so
    /// windows and the dispatcher work without a screen.
    /// </summary>
    [AvaloniaFact]
    public async Task The_menu_offers_the_listings_and_rentals_pages()
    {
        var master = await Session.MasterAsync();
        // Each menu item carries the view model type it opens, so the menu is checked by type
        // rather than by caption.
        var pages = master.MenuItems.Select(item => item.Type).ToList();
        Assert.Contains(typeof(ListingsPageViewModel), pages);
        Assert.Contains(typeof(NightlyDashboardViewModel), pages);
        Assert.Contains(typeof(BookingsViewModel), pages);
        Assert.Contains(typeof(LeasesViewModel), pages);
        Assert.Contains(typeof(RentsViewModel), pages);
        Assert.Contains(typeof(RentArrearsViewModel), pages);
        Assert.Contains(typeof(OwnerPayoutsViewModel), pages);
    }

    // The editor saves a listing with its rooms, refuses one without a name
    [AvaloniaFact]
    public async Task The_listing_editor_saves_a_listing_with_its_rooms_and_refuses_one_without_name()
    {
        await Session.MasterAsync();
        var editor = ApplicationServiceProvider.CreateInstance<AddEditListingViewModel>(ListingKindType.Rent);
        // Saving before any field is filled must set Error; an empty Error later in the test means
        // a save went through.
        await editor.SaveCommand.Execute();
        Assert.False(string.IsNullOrEmpty(editor.Error));

        // A six-character suffix taken from a new Guid keeps this name distinct from other
        // listings in the same data.
        var name = "F3 Hydra " + Guid.NewGuid().ToString("N")[..6];
        editor.Name = name;
        editor.City = "Alger";
        editor.RentByMonthPrice = 80000m;
        // The added piece is never named here, so the "Piece 1" checked on the reloaded listing is
        // the name the editor gives it.
        await editor.Pieces.AddPieceCommand.Execute();
        editor.Pieces.Pieces[0].Size = 14m;
        await editor.SaveCommand.Execute();
        Assert.Equal(string.Empty, editor.Error);

        var saved = await Service<IListingAppService>().GetListingWithPiecesIncludedAsync(editor.ListingDto.Id);
        Assert.Equal(name, saved.Name);
        Assert.Equal(ListingKindType.Rent, saved.Kind);
        Assert.Equal("Piece 1", Assert.Single(saved.Pieces).Name);
    }

    // The Nature filter of the listings page names each kind a listing takes in words (no raw
    // key, not the cash word of "Rent"), and the kind picked there is the one the list is filtered on
    [AvaloniaFact]
    public async Task The_listings_filter_names_its_kinds_in_words()
    {
        await Session.MasterAsync();
        var page = ApplicationServiceProvider.CreateInstance<ListingsPageViewModel>();
        var window = new Window { Content = new ListingsPage { DataContext = page, ViewModel = page }, Width = 1200, Height = 800 };
        window.Show();
        await Session.LoadedAsync(page);
        // Single() fails the test unless the page holds exactly one FilterButton.
        window.GetVisualDescendants().OfType<FilterButton>().Single().IsOpen = true;
        // Finds the filter row whose first child is a TextBlock reading the localized "Kind"
        // label, then takes the one ComboBox in that row.
        var kinds = window.GetLogicalDescendants().OfType<StackPanel>()
            .Single(p => p.Children.FirstOrDefault() is TextBlock { Text: var label } && label == LanguageLocalizer.Instance["Kind"])
            .Children.OfType<ComboBox>().Single();
        // Opening the drop-down and then running the UI jobs realizes the item containers, so
        // GetRealizedContainers can return the shown entries.
        kinds.IsDropDownOpen = true;
        Dispatcher.UIThread.RunJobs();

        var shown = kinds.GetRealizedContainers().Select(item => item.GetVisualDescendants().OfType<TextBlock>().First().Text).ToList();
        // The order is sale, rent, short term, so selecting index 1 must set Rent as the page's
        // filter kind.
        Assert.Equal(new[] { "ListingForSale", "ListingForRent", "ListingShortTerm" }.Select(key => LanguageLocalizer.Instance[key]), shown);
        kinds.SelectedIndex = 1;
        Assert.Equal(ListingKindType.Rent, page.SelectedKindType);
        window.Close();
    }

    // A search the service fails on shows the load error rather than loading for ever, and an
    // earlier search answered last leaves the rows of the latest one
    [AvaloniaFact]
    public async Task A_failed_search_shows_its_error_and_a_late_earlier_search_keeps_off_the_latest_rows()
    {
        await Session.MasterAsync();
        var slow = new TaskCompletionSource<PagedResultDto<ListingDto>>();
        var asked = new List<string>();
        // Every call made on this proxy goes to Served.Invoke, so the page sees only what the Page
        // delegate returns.
        var listings = System.Reflection.DispatchProxy.Create<IListingAppService, Served>();
        ((Served)(object)listings).Page = input =>
        {
            asked.Add(input.Search);
            // "broken" fails at once, "slow" stays pending until the test completes it, and any
            // other search answers a single row named after the search.
            return input.Search switch
            {
                "broken" => Task.FromException<PagedResultDto<ListingDto>>(new InvalidOperationException("database unreachable")),
                "slow" => slow.Task,
                var search => Task.FromResult(new PagedResultDto<ListingDto>(1, [new ListingDto { Name = search, Kind = ListingKindType.Rent }]))
            };
        };
        // The page is built by hand so that it takes the proxy as its listings service, next to a
        // real availability service.
        var page = new ListingsPageViewModel(listings, Service<IListingAvailabilityService>());
        await Session.LoadedAsync(page);
        async Task Until(Func<bool> done)
        {
            // Polls up to 80 times, 25 ms apart, which is about two seconds, pumping UI jobs each
            // time; it returns quietly on timeout, so the assertions that follow do the checking.
            for (var i = 0; i < 80 && !done(); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }
        }

        page.SearchText = "broken";
        await Until(() => page.HasLoadError);
        // A failed load still counts as loaded, and the localized LoadFailed text is what tells
        // the user about it.
        Assert.True(page.IsLoaded);
        Assert.Equal(LanguageLocalizer.Instance["LoadFailed"], page.LoadErrorText);

        page.SearchText = "slow";
        // Waiting until "slow" has reached the service puts that request in flight before "fast"
        // starts.
        await Until(() => asked.Contains("slow"));
        page.SearchText = "fast";
        await Until(() => page.Listings.Any(row => row.Name == "fast"));
        slow.SetResult(new PagedResultDto<ListingDto>(1, [new ListingDto { Name = "slow", Kind = ListingKindType.Rent }]));
        // A condition that is never true makes Until wait its whole two seconds, which gives the
        // late "slow" answer time to reach the page.
        await Until(() => false);
        Assert.Equal("fast", Assert.Single(page.Listings).Name);
        Assert.False(page.HasLoadError);
    }

    public class Served : System.Reflection.DispatchProxy
    {
        internal Func<PagedListingsDto, Task<PagedResultDto<ListingDto>>> Page;

        /// <summary>
        /// The first argument of whichever method is called is cast to PagedListingsDto and passed
        /// to Page; the test depends on the page querying the service only with that argument.
        /// </summary>
        protected override object Invoke(System.Reflection.MethodInfo method, object[] args) => Page((PagedListingsDto)args[0]);
    }

    // A season saves once, and an overlapping one is refused
    [AvaloniaFact]
    public async Task A_season_saves_and_an_overlapping_one_is_refused()
    {
        await Session.MasterAsync();
        var listing = await Service<IListingAppService>().CreateAsync(new ListingDto { Name = "Studio plage", Kind = ListingKindType.Booking, RentByDayPrice = 6000m });
        var refreshed = 0;
        // Each editor gets a new context for the same listing; its callback only counts refreshes
        // in the local variable.
        SeasonEditorContext Context() => new(listing.Id, null, () => { refreshed++; return Task.CompletedTask; });

        var first = ApplicationServiceProvider.CreateInstance<AddEditSeasonViewModel>(Context());
        first.Name = "Été";
        first.From = new DateTime(2026, 7, 1);
        first.LastNight = new DateTime(2026, 8, 31);
        first.NightlyRate = 9000m;
        await first.SaveCommand.Execute();
        Assert.Equal(string.Empty, first.EditorError);

        var second = ApplicationServiceProvider.CreateInstance<AddEditSeasonViewModel>(Context());
        second.Name = "Août";
        // August 1 to 15 lies inside the first season (July 1 to August 31), so this save must set
        // EditorError.
        second.From = new DateTime(2026, 8, 1);
        second.LastNight = new DateTime(2026, 8, 15);
        second.NightlyRate = 9500m;
        await second.SaveCommand.Execute();
        Assert.False(string.IsNullOrEmpty(second.EditorError));
    }

    // On the calendar tab a booked night takes the colour of its stay's status, as the stay's chip shows it
    [AvaloniaFact]
    public async Task A_booked_night_on_the_calendar_takes_the_colour_of_its_pending_confirmed_or_checked_in_stay()
    {
        await Session.MasterAsync();
        var tag = Guid.NewGuid().ToString("N")[..6];
        var listing = await Service<IListingAppService>().CreateAsync(new ListingDto { Name = "Studio Zéralda " + tag, Kind = ListingKindType.ShortTerm, RentByDayPrice = 7000m });
        var client = await Service<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = "Nadia", LastName = "Belkacem " + tag, Phone = "0660" + tag[..4], Email = "", Address = "", BirthPlace = ""
        });
        var stays = Service<IListingBookingAppService>();
        // The stays fill days 0–2, 3–5 and 6–8 of the current month (check-out is day + 2), so
        // each of the nights checked on days 0, 3 and 6 belongs to exactly one stay.
        var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        Task<ListingBookingDto> StayAsync(int day) => stays.SaveAsync(new SaveListingBookingDto
        {
            ListingId = listing.Id, ClientId = client.Id, CheckIn = first.AddDays(day), CheckOut = first.AddDays(day + 2)
        });
        // The first stay is left as saved, the second is confirmed and the third is checked in,
        // which gives one stay in each status.
        await StayAsync(0);
        await stays.ConfirmAsync((await StayAsync(3)).Id);
        await stays.CheckInAsync((await StayAsync(6)).Id);

        var calendar = ApplicationServiceProvider.CreateInstance<ListingCalendarTabViewModel>(listing);
        await Session.LoadedAsync(calendar);
        string Colour(int day) => calendar.Nights.Single(n => n.Date == first.AddDays(day)).BgKey;
        // Pending maps to gold, confirmed to blue and checked-in to green, in the same order as
        // the days 0, 3 and 6.
        Assert.Equal(("GoldSoftBrush", "BlueSoftBrush", "GreenSoftBrush"), (Colour(0), Colour(3), Colour(6)));
    }

    // The bookings page (built from its pieces) and the nightly dashboard open in a window
    [AvaloniaFact]
    public async Task The_bookings_page_and_the_nightly_dashboard_open_in_a_window()
    {
        await Session.MasterAsync();
        var bookings = ApplicationServiceProvider.CreateInstance<BookingsViewModel>();
        var window = new Window { Content = new BookingsPage { DataContext = bookings, ViewModel = bookings }, Width = 1200, Height = 800 };
        window.Show();
        await Session.LoadedAsync(bookings);

        var nightly = ApplicationServiceProvider.CreateInstance<NightlyDashboardViewModel>();
        // The same window is reused, and its content is swapped for the dashboard page.
        window.Content = new NightlyDashboardPage { DataContext = nightly, ViewModel = nightly };
        await Session.LoadedAsync(nightly);
        // Running the pending UI jobs first lets any load failure set LoadErrorText before it is
        // checked.
        Dispatcher.UIThread.RunJobs();
        Assert.Null(nightly.LoadErrorText);
        window.Close();
    }

    // The leases page (built from its pieces) opens in a window on its view model
    [AvaloniaFact]
    public async Task The_leases_page_opens_in_a_window()
    {
        await Session.MasterAsync();
        var leases = ApplicationServiceProvider.CreateInstance<LeasesViewModel>();
        var window = new Window { Content = new LeasesPage { DataContext = leases, ViewModel = leases }, Width = 1200, Height = 800 };
        window.Show();
        await Session.LoadedAsync(leases);
        Dispatcher.UIThread.RunJobs();
        Assert.Null(leases.LoadErrorText);
        window.Close();
    }

    // A property charge is entered from the Charges tab; a mandate without owner is refused
    [AvaloniaFact]
    public async Task A_charge_is_entered_on_the_charges_tab_and_a_mandate_needs_an_owner()
    {
        await Session.MasterAsync();
        var listing = await Service<IListingAppService>().CreateAsync(new ListingDto { Name = "F2 Kouba", Kind = ListingKindType.Rent, RentByMonthPrice = 45000m });

        var charge = ApplicationServiceProvider.CreateInstance<AddEditRentalChargeViewModel>(new RentalChargeEditorContext(listing, 2026));
        await charge.SaveCommand.Execute();
        // The first save carries no amount, so the editor answers with the localized
        // RentalChargeAmountRequired text.
        Assert.Equal(LanguageLocalizer.Instance["RentalChargeAmountRequired"], charge.Error);
        charge.Nature = CytaVex.Rentals.RentalChargeNature.Water;
        charge.Label = "Eau 1er trimestre";
        charge.Amount = 3200m;
        await charge.SaveCommand.Execute();
        Assert.Equal(string.Empty, charge.Error);

        var tab = ApplicationServiceProvider.CreateInstance<ListingChargesTabViewModel>(listing);
        await Session.LoadedAsync(tab);
        // The charges reload after Year changes, and that reload lands later, so the loop polls up
        // to 100 times, 25 ms apart, until a charge appears.
        tab.Year = 2026;
        for (var i = 0; i < 100 && tab.Charges.Count == 0; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.Equal(3200m, Assert.Single(tab.Charges).Dto.Amount);

        // Only the fee is filled in, so the save must stop on the missing owner.
        var mandate = ApplicationServiceProvider.CreateInstance<AddEditMandateViewModel>(new MandateEditorContext(listing.Id, null));
        await Session.LoadedAsync(mandate);
        mandate.FeePercent = 7m;
        await mandate.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["MandateOwnerRequired"], mandate.Error);
    }
}
