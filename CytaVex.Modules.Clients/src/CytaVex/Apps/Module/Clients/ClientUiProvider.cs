using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Clients;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Clients;

/// <summary>
/// Fournit l'écran de fiche client au shell pour les entités de type client.
/// </summary>
public class ClientUiProvider : IEntityUiProvider
{
    /// <summary>
    /// This key is shared by search, the AI domain and the quick actions. Changing it breaks their
    /// matching.
    /// </summary>
    public const string Client = "client";

    private readonly IClientAppService _clientAppService;

    public IReadOnlyCollection<string> EntityTypes { get; } = new[] { Client };

    public ClientUiProvider(IClientAppService clientAppService)
    {
        _clientAppService = clientAppService;
    }

    /// <summary>
    /// Nom de l'entité client dans un journal.
    /// </summary>
    public string JournalEntityNameOf(string entityType) => "Client";

    public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
    {
        var dto = await _clientAppService.GetClientByIdAsync(entity.Id);
        // A missing client yields null and nothing is opened.
        if (dto is null)
            return null;

        var viewModel =
            (ClientOverviewViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(ClientOverviewViewModel), dto);

        // Unlike search navigation, this awaits the panel and returns its result.
        return await SlidingContentService.Instance.OpenSlidingContentAsync(viewModel);
    }
}
