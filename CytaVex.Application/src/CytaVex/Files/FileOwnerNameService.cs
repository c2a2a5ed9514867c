/*
 * Builds display labels for the owners of files, where each owner is identified by a module and an
 * id and lives in that module's table. The batch overload appends one projection per requested
 * module to an empty seed query, runs the combined query once, and formats each row in memory with
 * Compose. Every projection fills the same three optional text slots, A, B and C. The
 * single-module overload queries only the matching repository and formats the label inside the
 * query. Both overloads return an empty dictionary for empty input.
 */
using CytaVex.Accounting;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Hr;
using CytaVex.Projects;
using CytaVex.Rentals;
using CytaVex.Sav;
using CytaVex.Suppliers;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Files;

/// <summary>
/// Compose un libellé (nom, raison sociale, référence) pour chaque propriétaire de fichier.
/// Les modules demandés sont réunis en une seule requête.
/// </summary>
public class FileOwnerNameService : IFileOwnerNameResolver
{
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<Supplier, Guid> _suppliers;
    private readonly IRepository<Project, Guid> _projects;
    private readonly IRepository<Employee, Guid> _employees;
    private readonly IRepository<Invoice, Guid> _invoices;
    private readonly IRepository<Lease, Guid> _leases;
    /// <summary>
    /// Apartments, premises and parkings together back the Unit module; the other repositories each
    /// serve one module.
    /// </summary>
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Premise, Guid> _premises;
    private readonly IRepository<Parking, Guid> _parkings;
    private readonly IRepository<Reserve, Guid> _reserves;

    public FileOwnerNameService(
        IRepository<Client, Guid> clients,
        IRepository<Supplier, Guid> suppliers,
        IRepository<Project, Guid> projects,
        IRepository<Employee, Guid> employees,
        IRepository<Invoice, Guid> invoices,
        IRepository<Lease, Guid> leases,
        IRepository<Apartment, Guid> apartments,
        IRepository<Premise, Guid> premises,
        IRepository<Parking, Guid> parkings,
        IRepository<Reserve, Guid> reserves)
    {
        _reserves = reserves;
        _clients = clients;
        _suppliers = suppliers;
        _projects = projects;
        _employees = employees;
        _invoices = invoices;
        _leases = leases;
        _apartments = apartments;
        _premises = premises;
        _parkings = parkings;
    }

    /// <summary>
    /// Keys pair module and id, so the same Guid requested under two modules yields two separate
    /// entries. Modules with no branch below are ignored and get no entries.
    /// </summary>
    public async Task<IReadOnlyDictionary<(Module, Guid), string>> GetOwnerNamesAsync(
        IReadOnlyDictionary<Module, IReadOnlyCollection<Guid>> ownersByModule)
    {
        var result = new Dictionary<(Module, Guid), string>();
        if (ownersByModule.Count == 0) return result;

        // Returns null both when the module is absent and when its list is empty, so the null
        // checks below skip that table instead of adding a query with an empty id list.
        IReadOnlyCollection<Guid>? Ids(Module m)
            => ownersByModule.TryGetValue(m, out var ids) && ids.Count > 0 ? ids : null;

        // Requête vide servant de point de départ aux concaténations
        var combined = _clients.GetAll().Where(x => false)
            .Select(x => new { Module = Module.Contact, x.Id, A = (string?)null, B = (string?)null, C = (string?)null });

        // Every branch must project the same anonymous shape: the same member names, order and
        // types. Otherwise Concat cannot combine them, which is why unused slots are cast to
        // (string?)null.
        var contacts = Ids(Module.Contact);
        if (contacts is not null)
            combined = combined.Concat(_clients.GetAll().Where(x => contacts.Contains(x.Id))
                .Select(x => new { Module = Module.Contact, x.Id, A = x.FirstName, B = x.LastName, C = (string?)null }));

        var suppliers = Ids(Module.Supplier);
        if (suppliers is not null)
            combined = combined.Concat(_suppliers.GetAll().Where(x => suppliers.Contains(x.Id))
                .Select(x => new { Module = Module.Supplier, x.Id, A = x.CompanyName, B = (string?)null, C = (string?)null }));

        var projects = Ids(Module.Project);
        if (projects is not null)
            combined = combined.Concat(_projects.GetAll().Where(x => projects.Contains(x.Id))
                .Select(x => new { Module = Module.Project, x.Id, A = x.Name, B = (string?)null, C = (string?)null }));

        var employees = Ids(Module.Hr);
        if (employees is not null)
            combined = combined.Concat(_employees.GetAll().Where(x => employees.Contains(x.Id))
                .Select(x => new { Module = Module.Hr, x.Id, A = x.FirstName, B = x.LastName, C = (string?)null }));

        // Invoices use all three slots (number, supplier reference and client name), which Compose
        // turns into one label.
        var invoices = Ids(Module.Accounting);
        if (invoices is not null)
            combined = combined.Concat(_invoices.GetAll().Where(x => invoices.Contains(x.Id))
                .Select(x => new { Module = Module.Accounting, x.Id, A = x.Number, B = x.SupplierReference, C = x.ClientName }));

        var leases = Ids(Module.Rental);
        if (leases is not null)
            combined = combined.Concat(_leases.GetAll().Where(x => leases.Contains(x.Id))
                .Select(x => new { Module = Module.Rental, x.Id, A = x.Number, B = (string?)null, C = (string?)null }));

        var reserves = Ids(Module.Reserve);
        if (reserves is not null)
            combined = combined.Concat(_reserves.GetAll().Where(x => reserves.Contains(x.Id))
                .Select(x => new { Module = Module.Reserve, x.Id, A = x.Number, B = x.PropertyLabel, C = (string?)null }));

        // The same id list is matched against all three unit tables. An id found in more than one
        // of them produces several rows, and the last one materialized wins in the result.
        var units = Ids(Module.Unit);
        if (units is not null)
        {
            combined = combined.Concat(_apartments.GetAll().Where(x => units.Contains(x.Id))
                .Select(x => new { Module = Module.Unit, x.Id, A = x.Name, B = (string?)null, C = (string?)null }));
            combined = combined.Concat(_premises.GetAll().Where(x => units.Contains(x.Id))
                .Select(x => new { Module = Module.Unit, x.Id, A = x.Name, B = (string?)null, C = (string?)null }));
            combined = combined.Concat(_parkings.GetAll().Where(x => units.Contains(x.Id))
                .Select(x => new { Module = Module.Unit, x.Id, A = x.Name, B = (string?)null, C = (string?)null }));
        }

        // This is the only database round trip for the whole request. Label formatting happens
        // afterwards in Compose.
        var rows = await combined.ToListAsync();
        // The indexer overwrites an entry on a repeated key instead of throwing.
        foreach (var r in rows)
            result[(r.Module, r.Id)] = Compose(r.Module, r.A, r.B, r.C);

        return result;
    }

    /// <summary>
    /// Libellés des propriétaires d'un seul module ; les unités sont cherchées dans leurs trois tables.
    /// </summary>
    public async Task<IReadOnlyDictionary<Guid, string>> GetOwnerNamesAsync(Module module, IReadOnlyCollection<Guid> ownerIds)
    {
        if (ownerIds.Count == 0) return new Dictionary<Guid, string>();

        // The formats here repeat those in Compose but are evaluated in the query. A change to one
        // label format must be made in both places. A module with no case yields an empty
        // dictionary.
        return module switch
        {
            Module.Contact => await _clients.GetAll().Where(c => ownerIds.Contains(c.Id))
                .ToDictionaryAsync(c => c.Id, c => (c.FirstName + " " + c.LastName).Trim()),
            Module.Supplier => await _suppliers.GetAll().Where(s => ownerIds.Contains(s.Id))
                .ToDictionaryAsync(s => s.Id, s => s.CompanyName),
            Module.Project => await _projects.GetAll().Where(p => ownerIds.Contains(p.Id))
                .ToDictionaryAsync(p => p.Id, p => p.Name),
            Module.Hr => await _employees.GetAll().Where(e => ownerIds.Contains(e.Id))
                .ToDictionaryAsync(e => e.Id, e => (e.FirstName + " " + e.LastName).Trim()),
            Module.Accounting => await _invoices.GetAll().Where(i => ownerIds.Contains(i.Id))
                .ToDictionaryAsync(i => i.Id, i => ((i.Number ?? i.SupplierReference ?? "Facture") + " — " + i.ClientName).Trim()),
            Module.Rental => await _leases.GetAll().Where(l => ownerIds.Contains(l.Id))
                .ToDictionaryAsync(l => l.Id, l => l.Number),
            Module.Unit => await UnitNamesAsync(ownerIds),
            Module.Reserve => await _reserves.GetAll().Where(r => ownerIds.Contains(r.Id))
                .ToDictionaryAsync(r => r.Id, r => (r.Number + " — " + r.PropertyLabel).Trim()),
            _ => new Dictionary<Guid, string>()
        };
    }

    /// <summary>
    /// Concatenates the three unit tables into one query. It fills the map through the indexer, so
    /// an id present in several tables keeps the last row instead of failing as ToDictionaryAsync
    /// would on a duplicate key.
    /// </summary>
    private async Task<IReadOnlyDictionary<Guid, string>> UnitNamesAsync(IReadOnlyCollection<Guid> ids)
    {
        var units = await _apartments.GetAll().Where(a => ids.Contains(a.Id)).Select(a => new { a.Id, a.Name })
            .Concat(_premises.GetAll().Where(p => ids.Contains(p.Id)).Select(p => new { p.Id, p.Name }))
            .Concat(_parkings.GetAll().Where(p => ids.Contains(p.Id)).Select(p => new { p.Id, p.Name }))
            .ToListAsync();
        var map = new Dictionary<Guid, string>();
        foreach (var u in units) map[u.Id] = u.Name;
        return map;
    }

    /// <summary>
    /// C# concatenation treats null as empty, and Trim drops the leftover separator spaces. For
    /// example, a Contact with a = "Anne" and b = null gives "Anne". An invoice with a = null, b =
    /// "F-12" and c = null gives "F-12 —". Unit rows fall to the default case and use the name in
    /// A.
    /// </summary>
    private static string Compose(Module module, string? a, string? b, string? c) => module switch
    {
        Module.Contact => (a + " " + b).Trim(),
        Module.Supplier => a ?? "",
        Module.Project => a ?? "",
        Module.Hr => (a + " " + b).Trim(),
        Module.Accounting => ((a ?? b ?? "Facture") + " — " + c).Trim(),
        Module.Rental => a ?? "",
        Module.Reserve => (a + " — " + b).Trim(),
        _ => a ?? ""
    };
}
