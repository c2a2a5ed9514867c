/*
 * Opens a deal's detail panel for entity references of type "deal". It loads the deal and returns
 * null if the deal is not found. Otherwise it builds a DealOverviewViewModel from a context
 * holding the deal id, shows it in the sliding panel and returns that call's result.
 */
using CytaVex.Apps.Module.Crm.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Crm;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Crm;

/// <summary>
/// Fournisseur d'UI du CRM : ouvre la fiche "vue 360" d'un deal (entrée des
/// résultats de recherche).
/// </summary>
public class DealUiProvider : IEntityUiProvider
{
    /// <summary>
    /// This type key is shared with DealSearchProvider, which builds the EntityRef values that
    /// route here.
    /// </summary>
    public const string Deal = "deal";

    private readonly IDealAppService _deals;

    public IReadOnlyCollection<string> EntityTypes { get; } = [Deal];

    public DealUiProvider(IDealAppService deals)
    {
        _deals = deals;
    }

    /// <summary>
    /// Returns "Deal" for any entity type, whatever argument is passed.
    /// </summary>
    public string? JournalEntityNameOf(string entityType) => "Deal";

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        // The fetch serves only as an existence check: the view model receives the deal id, not
        // the loaded deal.
        var deal = await _deals.GetAsync(entity.Id);
        if (deal == null)
        {
            return null;
        }

        var vm = (DealOverviewViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(DealOverviewViewModel),
            new DealOverviewContext(deal.Id));

        return await SlidingContentService.Instance.OpenSlidingContentAsync<DealOverviewViewModel>(vm, false, false, true, true);
    }
}
