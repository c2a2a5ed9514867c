/*
 * Exposes construction sites as carriers of kind "site". SearchAsync starts from Open, so it lists
 * only sites whose LinkedAt is null. It filters them by a lowercased name fragment, sorts them by
 * Name, takes the first take rows and labels each with KindLabelKey. NamesAsync and ExistsAsync
 * query every site, linked or not. Each query completes before Task.FromResult wraps it.
 */
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Domain;

namespace CytaVex.Modules.Chantier;

/// <summary>Kind <c>site</c> — a ConstructionSite used as its own carrier. Search and names cover only standalone sites (<c>LinkedAt == null</c>);
/// the reference id is the ConstructionSite Id. RequiredPermission is null.</summary>
public sealed class ConstructionSiteCarrierProvider(IRepository<ConstructionSite, Guid> sites) : ICarrierProvider
{
    public string Kind => "site";
    public string KindLabelKey => "ConstructionSiteStandalone";
    public string EntityType => "constructionsite";
    public string? RequiredPermission => null;

    /// <summary>
    /// Used only by SearchAsync.
    /// </summary>
    private IQueryable<ConstructionSite> Open() => sites.GetAll().Where(site => site.LinkedAt == null);

    public async Task<IReadOnlyDictionary<Guid, string>> NamesAsync(IReadOnlyList<Guid> ids)
    {
        // Open is not applied here, so a linked site's id still resolves to its name.
        var rows = await Task.FromResult(sites.GetAll().Where(site => ids.Contains(site.Id)).Select(site => new { site.Id, site.Name }).ToList());
        return rows.ToDictionary(row => row.Id, row => row.Name ?? string.Empty);
    }

    public async Task<IReadOnlyList<CarrierOption>> SearchAsync(string? term, int take)
    {
        var query = Open();
        if (!string.IsNullOrWhiteSpace(term))
        {
            var text = term.Trim().ToLower();
            // The null check comes first so that ToLower is never called on a missing name.
            query = query.Where(site => site.Name != null && site.Name.ToLower().Contains(text));
        }
        var rows = await Task.FromResult(query.OrderBy(site => site.Name).Take(take).Select(site => new { site.Id, site.Name }).ToList());
        return rows.Select(row => new CarrierOption(new CarrierRef(Kind, row.Id), row.Name ?? string.Empty, KindLabelKey)).ToList();
    }

    /// <summary>
    /// A site that has a LinkedAt value still counts as existing.
    /// </summary>
    public Task<bool> ExistsAsync(Guid id) => Task.FromResult(sites.GetAll().Any(site => site.Id == id));
}
