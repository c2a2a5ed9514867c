/*
 * Maps invoice references to their single parent record for lineage lookups. Invoice ids are
 * picked out without regard to case and deduplicated. They are then read in one untracked query
 * that projects only the id and the three parent keys, and Parent chooses the parent by a fixed
 * precedence.
 */
using CytaVex.Accounting;
using CytaVex.Domain;
using CytaVex.Modularity;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Collaboration;

/// <summary>
/// Resolves the parties an invoice belongs to — its purchase order when it has one, otherwise its
/// supplier or client — looked up by the <c>Invoice</c> id.
/// </summary>
public class InvoiceLineageProvider : IEntityLineageProvider
{
    private readonly IRepository<Invoice, Guid> _invoices;

    public InvoiceLineageProvider(IRepository<Invoice, Guid> invoices)
    {
        _invoices = invoices;
    }

    public IReadOnlyCollection<string> EntityTypes => ["invoice"];

    public async Task<IReadOnlyDictionary<EntityRef, IReadOnlyList<EntityRef>>> LineageOfAsync(
        IReadOnlyCollection<EntityRef> records)
    {
        var result = new Dictionary<EntityRef, IReadOnlyList<EntityRef>>();

        var ids = records
            .Where(record => string.Equals(record.EntityType, "invoice", StringComparison.OrdinalIgnoreCase))
            .Select(record => record.Id)
            .Distinct()
            .ToList();
        // When there are no invoice references, no query is run and an empty map is returned.
        if (ids.Count == 0)
        {
            return result;
        }

        var invoices = await _invoices.GetAll()
            .AsNoTracking()
            .Where(invoice => ids.Contains(invoice.Id))
            .Select(invoice => new { invoice.Id, invoice.PurchaseOrderId, invoice.SupplierId, invoice.ClientId })
            .ToListAsync();

        // Invoices not found in the repository are left out of the map rather than mapped to an
        // empty list.
        foreach (var invoice in invoices)
        {
            result[new EntityRef("invoice", invoice.Id)] = Parent(
                invoice.PurchaseOrderId,
                invoice.SupplierId,
                invoice.ClientId);
        }

        return result;
    }

    /// <summary>
    /// Precedence is purchase order, then supplier, then client. For example, an invoice with an
    /// empty purchase order id and a set supplier id resolves to that supplier, whatever its client
    /// id holds.
    /// </summary>
    private static IReadOnlyList<EntityRef> Parent(
        Guid? purchaseOrderId,
        Guid? supplierId,
        Guid? clientId)
    {
        if (Present(purchaseOrderId) is { } purchaseOrder)
        {
            return [new EntityRef("purchase-order", purchaseOrder)];
        }

        if (Present(supplierId) is { } supplier)
        {
            return [new EntityRef("supplier", supplier)];
        }

        return Present(clientId) is { } client
            ? [new EntityRef("client", client)]
            : [];
    }

    /// <summary>
    /// Treats both null and Guid.Empty as no reference, so an all-empty key never becomes a parent.
    /// </summary>
    private static Guid? Present(Guid? id) => id is { } value && value != Guid.Empty ? value : null;
}
