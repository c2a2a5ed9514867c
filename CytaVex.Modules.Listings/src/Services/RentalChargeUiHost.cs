using System;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Listings;
using CytaVex.Modules.Listings.ViewModels;
using CytaVex.Rentals;

namespace CytaVex.Modules.Listings.Services;

/// <summary>
/// Opens a listing's property charges (the Charges tab of its record) on a given year, for the
/// leases that ask for the yearly regularisation.
/// </summary>
public class RentalChargeUiHost(IListingAppService listings) : IRentalChargeUiHost
{
    public async Task OpenRegularisationAsync(Guid listingId, int year)
    {
        var listing = await listings.GetAsync(listingId);
        var charges = (ListingChargesTabViewModel)ApplicationServiceProvider.CreateInstance(typeof(ListingChargesTabViewModel), listing);
        charges.Year = year;
        await SlidingContentService.Instance.OpenSlidingContentAsync<ListingChargesTabViewModel>(charges, false, false, true);
    }
}
