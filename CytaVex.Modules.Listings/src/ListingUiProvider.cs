/*
 * Opens the detail view for entities of type "listing". It fetches the listing by id, creates its
 * overview view model with the listing as constructor argument, and shows it in a horizontally
 * stretched sliding panel.
 */
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Listings;
using CytaVex.Modularity;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings;

/// <summary>
/// Adaptateur Listings : "listing" vers la vue d'ensemble (ListingOverview).
/// </summary>
public class ListingUiProvider : IEntityUiProvider
{
    public const string Listing = "listing";

    public IReadOnlyCollection<string> EntityTypes { get; } = [Listing];

    private readonly IListingAppService _listings;

    public ListingUiProvider(IListingAppService listings)
    {
        _listings = listings;
    }

    /// <summary>
    /// Returns "Listing" whatever entity type is passed.
    /// </summary>
    public string? JournalEntityNameOf(string entityType) => "Listing";

    /// <summary>
    /// The context argument is not used.
    /// </summary>
    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var listing = await _listings.GetAsync(entity.Id);
        // An unknown id returns null, and no panel is opened.
        if (listing == null)
        {
            return null;
        }

        var vm = (ListingOverviewViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(ListingOverviewViewModel), listing);
        return await SlidingContentService.Instance.OpenSlidingContentAsync<ListingOverviewViewModel>(vm, isHorizontallyStretched: true);
    }
}
