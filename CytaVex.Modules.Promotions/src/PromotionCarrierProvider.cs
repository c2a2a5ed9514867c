/*
 * Exposes projects as work carriers of kind "promotion". Names, search and existence checks each
 * fetch the whole short project list and filter it in memory, with no cached state between calls.
 */
using CytaVex.Carriers;
using CytaVex.Clients.Dtos;
using CytaVex.Projects;

namespace CytaVex.Modules.Promotions;

/// <summary>
/// Fournit les chantiers comme porteurs de travaux : noms, recherche et existence.
/// </summary>
public sealed class PromotionCarrierProvider(IProjectAppService projects) : ICarrierProvider
{
    /// <summary>
    /// Must equal the literal used by Ref, so references built there resolve to this provider.
    /// </summary>
    public string Kind => "promotion";

    /// <summary>Porteur d'un chantier, pour le brancher au service des travaux.</summary>
    public static CarrierRef Ref(Guid promotionId) => new("promotion", promotionId);

    public string KindLabelKey => "WorksOriginProject";

    public string EntityType => "project";

    public string RequiredPermission => "Permissions.Projects.Projects.View";

    public async Task<IReadOnlyDictionary<Guid, string>> NamesAsync(IReadOnlyList<Guid> ids)
    {
        var items = await projects.GetShortProjectListAsync();
        // Requested ids absent from the list are simply missing from the result; a null name maps
        // to an empty string.
        return items.Where(i => ids.Contains(i.Id)).ToDictionary(i => i.Id, i => i.Name ?? string.Empty);
    }

    public async Task<IReadOnlyList<CarrierOption>> SearchAsync(string term, int take)
    {
        var items = await projects.GetShortProjectListAsync();
        // A blank or whitespace term matches every project; a take of zero or less yields an empty
        // list.
        return items
            .Where(item => string.IsNullOrWhiteSpace(term)
                           || (item.Name ?? string.Empty).Contains(term, StringComparison.OrdinalIgnoreCase))
            .Take(take)
            .Select(item => new CarrierOption(new CarrierRef(Kind, item.Id), item.Name ?? string.Empty, KindLabelKey))
            .ToList();
    }

    public async Task<bool> ExistsAsync(Guid id)
    {
        var items = await projects.GetShortProjectListAsync();
        return items.Any(item => item.Id == id);
    }
}
