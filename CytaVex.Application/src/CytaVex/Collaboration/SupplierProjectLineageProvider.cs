/*
 * Maps supplier-project records to the project each is assigned to, answering a whole batch of
 * lineage lookups with one untracked query that reads only the id and project id.
 */
using CytaVex.Domain;
using CytaVex.Modularity;
using CytaVex.Suppliers;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Collaboration;

/// <summary>Records managed by the supplier-project collaborator belong to the project they are assigned to.</summary>
public class SupplierProjectLineageProvider : IEntityLineageProvider
{
    private readonly IRepository<SupplierProject, Guid> _contracts;

    public SupplierProjectLineageProvider(IRepository<SupplierProject, Guid> contracts)
    {
        _contracts = contracts;
    }

    public IReadOnlyCollection<string> EntityTypes => new[] { "supplier-project" };

    public async Task<IReadOnlyDictionary<EntityRef, IReadOnlyList<EntityRef>>> LineageOfAsync(IReadOnlyCollection<EntityRef> records)
    {
        var result = new Dictionary<EntityRef, IReadOnlyList<EntityRef>>();
        // Record types are matched case-insensitively, and repeated ids collapse to one. If no
        // supplier-project records remain, an empty result is returned without querying.
        var ids = records.Where(record => string.Equals(record.EntityType, "supplier-project", StringComparison.OrdinalIgnoreCase)).Select(record => record.Id).Distinct().ToList();
        if (ids.Count == 0)
        {
            return result;
        }

        // Ids with no matching row get no entry in the result.
        var projectOf = await _contracts.GetAll().AsNoTracking().Where(contract => ids.Contains(contract.Id)).Select(contract => new { contract.Id, contract.ProjectId }).ToListAsync();
        foreach (var contract in projectOf)
        {
            // A null or empty-Guid ProjectId still produces an entry, but with no parents.
            result[new EntityRef("supplier-project", contract.Id)] = contract.ProjectId is { } projectId && projectId != Guid.Empty
                ? new[] { new EntityRef("project", projectId) }
                : Array.Empty<EntityRef>();
        }

        return result;
    }
}
