/*
 * Turns polymorphic cashier party references into display names with at most one query per party
 * kind, and writes party and property names onto cashier DTO rows. NameManyAsync does the work.
 * NameAsync wraps a single pair around it, and FillNamesAsync sends every row's references through
 * it and through the unit lookup service, then writes the names back in one pass.
 */
using CytaVex.Clients;
using CytaVex.Cashiers.Dtos;
using CytaVex.Domain;
using CytaVex.Hr;
using CytaVex.Projects.Units;
using CytaVex.Suppliers;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Cashiers;

/// <summary>
/// Resolves cashier transaction parties in bulk. The generic party reference is polymorphic
/// (EntityType + EntityId), so names are looked up per party kind in one query each.
/// </summary>
public class CashierPartyLookupService(
    IRepository<Client, Guid> clients,
    IRepository<Supplier, Guid> suppliers,
    IRepository<Employee, Guid> employees,
    IUnitLookupService units,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : AppServiceBase(currentUser, currentCompany), ICashierPartyLookupService
{
    public async Task<string?> NameAsync(CashierEntityType kind, Guid id)
    {
        // Returns null when the party isn't found or its name is blank, since such keys are never
        // stored.
        var names = await NameManyAsync([(kind, id)]);
        return names.GetValueOrDefault((kind, id));
    }

    public async Task<Dictionary<(CashierEntityType Kind, Guid Id), string?>> NameManyAsync(
        IEnumerable<(CashierEntityType Kind, Guid Id)> parties)
    {
        // Duplicate (kind, id) pairs are removed first. Empty input returns an empty dictionary
        // without touching the database.
        var wanted = parties.Distinct().ToList();
        var names = new Dictionary<(CashierEntityType Kind, Guid Id), string?>();
        if (wanted.Count == 0) return names;

        // A kind other than these three gets no query and so no entry.
        var clientIds = Ids(wanted, CashierEntityType.Client);
        var supplierIds = Ids(wanted, CashierEntityType.Supplier);
        var employeeIds = Ids(wanted, CashierEntityType.Employee);

        if (clientIds.Count > 0)
        {
            foreach (var client in await clients.GetAll().AsNoTracking().Where(client => clientIds.Contains(client.Id)).ToListAsync())
                Keep(names, CashierEntityType.Client, client.Id, client.FullName);
        }
        if (supplierIds.Count > 0)
        {
            // Only Id and CompanyName are projected here, while clients and employees load whole
            // entities to read FullName.
            foreach (var supplier in await suppliers.GetAll().AsNoTracking().Where(supplier => supplierIds.Contains(supplier.Id))
                         .Select(supplier => new { supplier.Id, supplier.CompanyName }).ToListAsync())
                Keep(names, CashierEntityType.Supplier, supplier.Id, supplier.CompanyName);
        }
        if (employeeIds.Count > 0)
        {
            foreach (var employee in await employees.GetAll().AsNoTracking().Where(employee => employeeIds.Contains(employee.Id)).ToListAsync())
                Keep(names, CashierEntityType.Employee, employee.Id, employee.FullName);
        }
        return names;
    }

    public async Task FillNamesAsync(IReadOnlyCollection<GetCashierDto> rows)
    {
        // Rows are skipped unless both halves of the reference are present.
        var names = await NameManyAsync(rows
            .Where(row => row.EntityType.HasValue && row.EntityId.HasValue)
            .Select(row => (row.EntityType!.Value, row.EntityId!.Value)));
        var lots = await units.NameManyAsync(rows
            .Where(row => row.PropertyType.HasValue && row.PropertyId.HasValue)
            .Select(row => (row.PropertyType!.Value, row.PropertyId!.Value)));

        foreach (var row in rows)
        {
            if (row.PropertyType is CashierPropertyType unitKind && row.PropertyId is Guid unitId
                && lots.TryGetValue((unitKind, unitId), out var unit)) row.PropertyName = unit.Name;
            // Skipping here comes after the property name is written, so rows without a party
            // still get their property name.
            if (row.EntityType is not CashierEntityType kind || row.EntityId is not Guid id) continue;
            // When no name is found, EntityName keeps whatever value it already had.
            if (names.TryGetValue((kind, id), out var name)) row.EntityName = name;
        }
    }

    private static void Keep(Dictionary<(CashierEntityType Kind, Guid Id), string?> names,
        CashierEntityType kind, Guid id, string? name)
    {
        // Blank or whitespace names are left out, so callers see those parties as missing.
        if (!string.IsNullOrWhiteSpace(name)) names[(kind, id)] = name;
    }

    private static List<Guid> Ids(IEnumerable<(CashierEntityType Kind, Guid Id)> wanted, CashierEntityType kind)
        => wanted.Where(party => party.Kind == kind).Select(party => party.Id).ToList();
}
