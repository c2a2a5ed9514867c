/*
 * Opens a follow-up interaction's detail panel for references of type "followup". It loads the
 * follow-up through the interaction service and returns null when none is found. Otherwise it
 * builds a FollowUpOverviewViewModel, shows it in the sliding panel and returns that call's
 * result.
 */
using CytaVex.Apps.Module.Crm.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Crm;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Crm;

/// <summary>
/// Fournisseur d'UI du CRM : ouvre la fiche "vue 360" d'une interaction-relance.
/// </summary>
public class FollowUpUiProvider : IEntityUiProvider
{
    /// <summary>
    /// This is the only key in EntityTypes, so this provider handles only "followup" references.
    /// </summary>
    public const string FollowUp = "followup";

    private readonly IPartyInteractionAppService _interactions;

    public IReadOnlyCollection<string> EntityTypes { get; } = [FollowUp];

    public FollowUpUiProvider(IPartyInteractionAppService interactions)
    {
        _interactions = interactions;
    }

    /// <summary>
    /// Returns "PartyInteraction" for any entity type, whatever argument is passed.
    /// </summary>
    public string? JournalEntityNameOf(string entityType) => "PartyInteraction";

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var followUp = await _interactions.GetFollowUpAsync(entity.Id);
        if (followUp == null)
        {
            return null;
        }

        // Unlike the deal provider, the context carries the loaded follow-up itself rather than
        // just its id, so the view model receives the data fetched above.
        var vm = (FollowUpOverviewViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(FollowUpOverviewViewModel),
            new FollowUpOverviewContext(followUp));

        // The panel flags are the same as in the deal provider, so both detail panels open the
        // same way.
        return await SlidingContentService.Instance.OpenSlidingContentAsync<FollowUpOverviewViewModel>(vm, false, false, true, true);
    }
}
