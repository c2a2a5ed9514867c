/*
 * Exercises listings and rentals views and view models in a headless session. The tests cover a
 * sale listing saved from its editor and then read back in the list, the owner picker on a listing
 * record, the property link on a lease record, and how a year's rental charges are shared among
 * leases. Helpers build unique names from a six-character tag and create clients. Until pumps the
 * dispatcher while polling but returns silently on timeout, so each test asserts afterwards.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Modules.Listings.ViewModels;
using CytaVex.Modules.Listings.Views;
using CytaVex.Modules.Rentals.ViewModels;
using CytaVex.Modules.Rentals.Views;
using CytaVex.Rentals;
using System.Reactive.Linq;

namespace CytaVex.Modules.Purchases.Tests;

/// <summary>The listings list's price, the record's owner picker, the lease's property link and a year's charge split.</summary>
public class ListingPriceOwnerLeaseChargeTests
{
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// Six hex characters of a new Guid keep names and phone numbers distinct between runs.
    /// </summary>
    private static string Tag() => Guid.NewGuid().ToString("N")[..6];

    private static async Task<Guid> ClientAsync()
    {
        var tag = Tag();
        // The phone ends with the tag's first four characters, so each client created gets a
        // different number.
        return (await Service<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = "Karim", LastName = "Belaid " + tag, Phone = "0550" + tag[..4], Email = "", Address = "", BirthPlace = ""
        })).Id;
    }

    /// <summary>
    /// Gives up after 200 rounds of 25 ms without failing. The assertion that follows each call
    /// decides the test.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
    }

    // The price typed in the editor of a listing for sale is the one its row in the list shows
    [AvaloniaFact]
    public async Task A_sale_listing_lists_the_price_entered_in_its_editor()
    {
        await Session.MasterAsync();
        var name = "Villa Dely Brahim " + Tag();
        // Passing ListingKindType.Sale makes this a sale editor, whose SellingPrice is the price
        // the list row must show.
        var editor = ApplicationServiceProvider.CreateInstance<AddEditListingViewModel>(ListingKindType.Sale);
        editor.Name = name;
        editor.SellingPrice = 32_000_000m;
        await editor.SaveCommand.Execute();
        // A successful save is expected to leave Error as an empty string.
        Assert.Equal(string.Empty, editor.Error);

        var page = ApplicationServiceProvider.CreateInstance<ListingsPageViewModel>();
        page.SearchText = name;
        await Until(() => page.Listings.Any(row => row.Name == name));
        // The row's text must equal Money.Format of the same amount, so the check follows whatever
        // format the program uses for money.
        Assert.Equal(Money.Format(32_000_000m), Assert.Single(page.Listings, row => row.Name == name).PriceText);
    }

    // The record of a listing without owner offers the clients to pick one from, and the pick is saved
    [AvaloniaFact]
    public async Task The_listing_record_shows_an_owner_picker_that_sets_the_owner()
    {
        await Session.MasterAsync();
        var listing = await Service<IListingAppService>().CreateAsync(new ListingDto { Name = "F4 Ben Aknoun " + Tag(), Kind = ListingKindType.Rent });
        var owner = await ClientAsync();
        // The listing was created without a ClientId, so the record opens on a listing with no
        // owner.
        var record = ApplicationServiceProvider.CreateInstance<ListingOverviewViewModel>(listing);
        var window = new Window { Content = new ListingOverview { DataContext = record, ViewModel = record }, Width = 1200, Height = 800 };
        window.Show();
        await Session.LoadedAsync(record);

        // Only a picker that is effectively visible counts, so a hidden one elsewhere in the
        // record is not taken.
        var picker = window.GetVisualDescendants().OfType<EntityPicker>().FirstOrDefault(p => p.IsEffectivelyVisible);
        Assert.NotNull(picker);
        // The candidate list fills asynchronously, and the owner created above must be among its
        // items before it can be picked.
        await Until(() => picker.ItemsSource?.Cast<SelectItemDto>().Any(c => c.Id == owner) == true);
        picker.SelectedItem = picker.ItemsSource.Cast<SelectItemDto>().Single(c => c.Id == owner);
        // Setting SelectedItem alone is expected to save the owner. The stored listing is polled
        // up to 100 times at 25 ms until its ClientId is set.
        for (var i = 0; i < 100 && (await Service<IListingAppService>().GetListingWithPiecesIncludedAsync(listing.Id)).ClientId is null; i++)
            await Task.Delay(25);
        Assert.Equal(owner, (await Service<IListingAppService>().GetListingWithPiecesIncludedAsync(listing.Id)).ClientId);
        window.Close();
    }

    // A lease of a listing shows its property as a link, and not also as grey text beneath it
    [AvaloniaFact]
    public async Task The_lease_record_draws_its_listing_as_one_link()
    {
        await Session.MasterAsync();
        var listing = await Service<IListingAppService>().CreateAsync(new ListingDto { Name = "F2 Bab Ezzouar " + Tag(), Kind = ListingKindType.Rent });
        var lease = await Service<ILeaseAppService>().SaveAsync(new SaveLeaseDto
        {
            TenantId = await ClientAsync(), PropertyKind = "listing", ListingId = listing.Id, PropertyId = listing.Id,
            PropertyLabel = listing.Name, StartDate = DateTime.Today, DurationMonths = 12, MonthlyRent = 50_000m,
        });
        var detail = ApplicationServiceProvider.CreateInstance<LeaseDetailViewModel>(new LeaseDetailContext(lease.Id));
        var window = new Window { Content = new LeaseDetailView { DataContext = detail, ViewModel = detail }, Width = 1000, Height = 800 };
        window.Show();
        await Session.LoadedAsync(detail);
        Dispatcher.UIThread.RunJobs();

        // The link is the Button bound to the detail's OpenListingCommand. The only TextBlock in
        // the same parent panel is the grey label, which must stay hidden while the link shows.
        var link = window.GetVisualDescendants().OfType<Button>().Single(b => b.Command == detail.OpenListingCommand);
        var grey = ((Panel)link.GetVisualParent()).Children.OfType<TextBlock>().Single();
        Assert.True(link.IsVisible);
        Assert.False(grey.IsVisible);
        window.Close();
    }

    // The year's charges of a listing are split among the leases that ran that year: a renewal
    // starting years later is neither listed nor charged
    [AvaloniaFact]
    public async Task A_years_charges_go_to_the_leases_that_ran_that_year()
    {
        await Session.MasterAsync();
        // A water charge of 36 000 covering all of 2025 is the year's cost to be split.
        var listing = await Service<IListingAppService>().CreateAsync(new ListingDto { Name = "F3 Cheraga " + Tag(), Kind = ListingKindType.Rent, Size = 90 });
        await Service<IRentalChargeAppService>().SaveChargeAsync(new RentalChargeDto
        {
            ListingId = listing.Id, Nature = RentalChargeNature.Water, Amount = 36_000m,
            PeriodStart = new DateTime(2025, 1, 1), PeriodEnd = new DateTime(2025, 12, 31),
        });
        var leases = Service<ILeaseAppService>();
        // Builds a twelve-month lease on the listing with 3 000 in monthly charges. TenantId
        // starts as Guid.Empty, and each caller sets the real tenant.
        SaveLeaseDto Lease(DateTime start) => new()
        {
            TenantId = Guid.Empty, PropertyKind = "listing", ListingId = listing.Id, PropertyId = listing.Id,
            PropertyLabel = listing.Name, StartDate = start, DurationMonths = 12, MonthlyRent = 50_000m, MonthlyCharges = 3_000m,
        };
        var tenant = await ClientAsync();
        // This lease runs from January to December 2025, which covers the whole charge period.
        var ran = Lease(new DateTime(2025, 1, 1)); ran.TenantId = tenant;
        // This lease starts in November 2028, so none of its twelve months falls in 2025.
        var renewal = Lease(new DateTime(2028, 11, 1)); renewal.TenantId = tenant;
        var ranLease = await leases.SaveAsync(ran);
        var draft = await leases.SaveAsync(renewal);

        var tab = ApplicationServiceProvider.CreateInstance<ListingChargesTabViewModel>(listing);
        await Session.LoadedAsync(tab);
        tab.Year = 2025;
        // The condition requires every row to start in 2025, so rows from the tab's earlier
        // loading are not mistaken for the result.
        await Until(() => tab.Settlements.Count > 0 && tab.Settlements.All(row => row.Dto.PeriodStart.Year == 2025));
        // Only the lease that ran in 2025 gets a settlement.
        Assert.Equal(ranLease.Id, Assert.Single(tab.Settlements).Dto.LeaseId);
        // Previewing the later lease over the 2025 period must give it no real share of the
        // charges.
        Assert.Equal(0m, (await Service<IRentalChargeAppService>().PreviewAsync(draft.Id, new DateTime(2025, 1, 1), new DateTime(2025, 12, 31))).RealShare);
    }
}
