using CytaVex.Carriers;

namespace CytaVex.GenericProjects;

/// <summary>The generic-project carrier provider: names, search and existence rely on the generic
/// project application service.</summary>
public sealed class GenericProjectCarrierProvider(IGenericProjectAppService projects) : ICarrierProvider
{
    public string Kind => "project";
    public string KindLabelKey => "GenericProject";
    /// <summary>Dynamic-field attachment kind, distinct from the carrier kind (<c>project</c>).</summary>
    public string EntityType => "genericproject";
    public string? RequiredPermission => null;

    /// <summary>
    /// Closed projects are included so that records already linked to a closed project still show
    /// its name.
    /// </summary>
    public async Task<IReadOnlyDictionary<Guid, string>> NamesAsync(IReadOnlyList<Guid> ids)
        => (await projects.GetAllAsync(includeClosed: true))
            .Where(project => ids.Contains(project.Id))
            .ToDictionary(project => project.Id, project => project.Name);

    /// <summary>
    /// Only open projects are offered. The service sorts the rows, and take is applied only after
    /// all matching rows are loaded.
    /// </summary>
    public async Task<IReadOnlyList<CarrierOption>> SearchAsync(string? term, int take)
        => (await projects.GetAllAsync(includeClosed: false, term))
            .Take(take)
            .Select(project => new CarrierOption(new CarrierRef(Kind, project.Id), project.Name, KindLabelKey))
            .ToList();

    /// <summary>
    /// Existence is checked without the status filter, so a closed project still counts as
    /// existing.
    /// </summary>
    public async Task<bool> ExistsAsync(Guid id) => (await projects.GetAsync(id)) is not null;
}
