/*
 * Maps purchase-order references to the project each order belongs to, for a lineage lookup keyed
 * by EntityRef. LineageOfAsync keeps only references whose type is "purchase-order", ignoring
 * case, and drops duplicate ids. It then loads only Id and ProjectId for those ids in one
 * read-only query. The result is a dictionary in which each order found points to its project or
 * to nothing.
 */
using CytaVex.Domain;
using CytaVex.Modularity;
using CytaVex.Purchases;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Collaboration;

/// <summary>Chaine lien-du-contact des commandes d'achat : remonte vers le projet de la
/// commande (en un lot, requete filtree par identifiants).</summary>
public class PurchaseOrderLineageProvider : IEntityLineageProvider
{
    private readonly IRepository<PurchaseOrder, Guid> _orders;

    public PurchaseOrderLineageProvider(IRepository<PurchaseOrder, Guid> orders)
    {
        _orders = orders;
    }

    public IReadOnlyCollection<string> EntityTypes => new[] { "purchase-order" };

    public async Task<IReadOnlyDictionary<EntityRef, IReadOnlyList<EntityRef>>> LineageOfAsync(
        IReadOnlyCollection<EntityRef> records)
    {
        var map = new Dictionary<EntityRef, IReadOnlyList<EntityRef>>();
        var ids = records
            .Where(record => string.Equals(record.EntityType, "purchase-order", StringComparison.OrdinalIgnoreCase))
            .Select(record => record.Id)
            .Distinct()
            .ToList();
        // With no matching ids, an empty map is returned and the repository is never queried.
        if (ids.Count == 0) return map;

        var rows = await _orders.GetAll().AsNoTracking()
            .Where(order => ids.Contains(order.Id))
            .Select(order => new { order.Id, order.ProjectId })
            .ToListAsync();
        // Orders not found in the store get no entry, and an order whose ProjectId is null or
        // Guid.Empty maps to an empty list rather than being left out.
        foreach (var row in rows)
        {
            map[new EntityRef("purchase-order", row.Id)] = row.ProjectId is { } projectId && projectId != Guid.Empty
                ? new[] { new EntityRef("project", projectId) }
                : Array.Empty<EntityRef>();
        }
        return map;
    }
}
