/*
 * Checks that the listings page describes an actively leased listing in words rather than as a raw
 * value. The test creates a tenant, a monthly rental listing and a twelve-month lease that started
 * three days ago, and activates the lease. It then filters the page by the listing's unique name
 * and waits for its row. Finally it reads the row's availability and the label shown for it.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Listings;
using CytaVex.Listings.Dtos;
using CytaVex.Modules.Listings.ViewModels;
using CytaVex.Rentals;

namespace CytaVex.Modules.Purchases.Tests;

/// <summary>The listings page names a listing's availability in words.</summary>
public class ListingAvailabilityTextTests
{
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    // A listing whose lease is active lists as rented in the language of the program, not as its key
    [AvaloniaFact]
    public async Task A_listing_under_an_active_lease_lists_as_rented_in_words()
    {
        await Session.MasterAsync();
        var tag = Guid.NewGuid().ToString("N")[..6];
        var tenant = await Service<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = "Samir", LastName = "Khelifi " + tag, Phone = "0662" + tag[..4], Email = "", Address = "", BirthPlace = ""
        });
        var listing = await Service<IListingAppService>().CreateAsync(new ListingDto
        {
            Name = "F2 Kouba " + tag, Kind = ListingKindType.Rent, RentByMonthPrice = 45_000m
        });
        var leases = Service<ILeaseAppService>();
        // Starting three days back puts today inside the twelve-month term. The lease is then
        // activated before the page is read.
        var lease = await leases.SaveAsync(new SaveLeaseDto
        {
            TenantId = tenant.Id, PropertyKind = "listing", ListingId = listing.Id, PropertyId = listing.Id, PropertyLabel = listing.Name,
            StartDate = DateTime.Today.AddDays(-3), DurationMonths = 12, MonthlyRent = 45_000m, DueDayOfMonth = 5
        });
        await leases.ActivateAsync(lease.Id);

        var page = ApplicationServiceProvider.CreateInstance<ListingsPageViewModel>();
        page.SearchText = listing.Name;
        // Polls up to 200 rounds of 25 ms, pumping the dispatcher so the search text's filtering
        // and loading can run. The single-row assertion below fails if the row never appeared.
        for (var i = 0; i < 200 && page.Listings.All(row => row.Name != listing.Name); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        var rented = Assert.Single(page.Listings, row => row.Name == listing.Name);
        Assert.Equal(ListingAvailabilityType.Rented, rented.Dto.Availability);
        // A label that begins with the language code and a colon would be the untranslated key
        // rather than the word shown to users.
        Assert.DoesNotContain(LanguageLocalizer.Instance.Language + ":", rented.AvailabilityLabel);
    }
}
