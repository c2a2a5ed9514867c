/*
 * Feeds client matches into the application search. It has no fixed entries; for each term it asks
 * the client service for up to ten matches and turns each one into an entry labelled with the
 * client's name. Choosing an entry loads the client again by id and opens its overview in a
 * sliding panel.
 */
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Clients;

public class ClientSearchProvider : ISearchProvider
{
    private readonly IClientAppService _clientAppService;

    public ClientSearchProvider(IClientAppService clientAppService)
    {
        _clientAppService = clientAppService;
    }

    public IEnumerable<SearchEntry> GetStaticEntries()
        => Array.Empty<SearchEntry>();

    public async Task<IReadOnlyList<SearchEntry>> SearchAsync(string term)
    {
        // At most 10 clients are returned per search term.
        var clients = await _clientAppService.GetClientsBySearchAsync(term, 10);

        // Entries keep the service's order. A search with no matches gives an empty list.
        return clients
            .Select(client => new SearchEntry
            {
                Text = $"{client.FirstName} {client.LastName}",
                Prefix = "Client",
                Category = "Clients",
                NavigateAsync = async navigation =>
                {
                    // The full record is fetched again when the entry is chosen. If the client was
                    // deleted after the search, nothing opens.
                    var clientDetails = await _clientAppService.GetClientByIdAsync(client.Id);
                    // The panel is opened without awaiting it, so the navigation callback can
                    // finish before the overview is fully open.
                    if (clientDetails is not null)
                        _ = SlidingContentService.Instance.OpenSlidingContentAsync(
                            (ClientOverviewViewModel)ApplicationServiceProvider.CreateInstance(
                                typeof(ClientOverviewViewModel), clientDetails));
                }
            })
            .ToList();
    }
}
