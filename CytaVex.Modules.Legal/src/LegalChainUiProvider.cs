/*
 * Opens a legal chain's record for the legalchain entity type. The detail view model is created
 * with a context holding the entity id, shown in the sliding panel, and the panel's result is
 * returned. The journal entity name is fixed whatever type is asked.
 */
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modularity;
using CytaVex.Modules.Legal.ViewModels;

namespace CytaVex.Modules.Legal;

/// <summary>Fiche d'une chaîne juridique (type d'entité <c>legalchain</c>), ouverte depuis un lot.</summary>
public class LegalChainUiProvider : IEntityUiProvider
{
    public const string LegalChain = "legalchain";

    public IReadOnlyCollection<string> EntityTypes { get; } = [LegalChain];

    public string JournalEntityNameOf(string entityType) => "LegalChain";

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var viewModel = (LegalChainDetailViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(LegalChainDetailViewModel), new LegalChainDetailContext(entity.Id))!;
        return await SlidingContentService.Instance.OpenSlidingContentAsync<LegalChainDetailViewModel>(viewModel, false, false, true);
    }
}
