/*
 * Builds filtered client segments and keeps tag link rows in step with the JSON tag list stored on
 * clients and suppliers. QueryAsync and CountAsync both go through BuildQueryAsync, which adds one
 * Where for each filter field that is set, so all given criteria combine as AND. Only the tag
 * filter runs its own query first and embeds the resulting client ids. The two sync methods read
 * the entity's TagIds JSON through ParseTagIds, delete link rows no longer wanted, insert missing
 * ones, then save once.
 */
using System.Text.Json;
using CytaVex.Clients;
using CytaVex.Collaboration;
using CytaVex.Domain;
using CytaVex.Suppliers;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Crm;

/// <summary>Résolution des segmentations dynamiques.</summary>
public class CrmSegmentationAppService : AppServiceBase, ICrmSegmentationAppService
{
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<Supplier, Guid> _suppliers;
    private readonly IRepository<ClientTag, Guid> _clientTags;
    private readonly IRepository<SupplierTag, Guid> _supplierTags;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IRepository<EntityAssignment, Guid> _assignments;

    /// <summary>Sujet sur lequel porte l'assignment.</summary>
    private const string ClientSubject = "client";

    public CrmSegmentationAppService(IRepository<Client, Guid> clients,
        IRepository<Supplier, Guid> suppliers, IRepository<ClientTag, Guid> clientTags,
        IRepository<SupplierTag, Guid> supplierTags, IUnitOfWork unitOfWork,
        IRepository<EntityAssignment, Guid> assignments, ICurrentUser currentUser, ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _clients = clients;
        _suppliers = suppliers;
        _clientTags = clientTags;
        _supplierTags = supplierTags;
        _unitOfWork = unitOfWork;
        _assignments = assignments;
    }

    /// <summary>
    /// Sorting by last name then first name happens before Take, so the maxResults cap (500 by
    /// default) keeps the alphabetically first members.
    /// </summary>
    public async Task<List<SegmentMemberDto>> QueryAsync(SegmentFilterDto filter, int maxResults = 500)
    {
        var query = await BuildQueryAsync(filter);
        return await query
            .OrderBy(c => c.LastName).ThenBy(c => c.FirstName)
            .Take(maxResults)
            .Select(c => new SegmentMemberDto
            {
                ClientId = c.Id,
                FullName = c.FirstName + " " + c.LastName,
                Phone = c.Phone, Email = c.Email, Status = c.Status,
                LastInteractionAt = c.LastInteractionAt
            })
            .ToListAsync();
    }

    /// <summary>
    /// Counts the same filtered query without any limit, so the count can exceed what QueryAsync
    /// returns.
    /// </summary>
    public async Task<int> CountAsync(SegmentFilterDto filter)
        => await (await BuildQueryAsync(filter)).CountAsync();

    /// <summary>
    /// Construit la requête des clients correspondant au filtre.
    /// </summary>
    private async Task<IQueryable<Client>> BuildQueryAsync(SegmentFilterDto filter)
    {
        var q = _clients.GetAll().AsNoTracking();

        if (filter.Status is { } status) q = q.Where(c => c.Status == status);
        if (filter.Source is { } source) q = q.Where(c => c.Source == source);

        // A client matches when any assignment with subject type "client" links it to the
        // requested user.
        if (filter.AssignedToUserId is { } owner)
            q = q.Where(c => _assignments.GetAll()
                .Any(a => a.SubjectType == ClientSubject && a.SubjectId == c.Id && a.UserId == owner));

        // Both budget bounds test BudgetMax, and a client with no BudgetMax is excluded as soon as
        // either bound is given.
        if (filter.BudgetAtLeast is { } budget) q = q.Where(c => c.BudgetMax != null && c.BudgetMax >= budget);
        if (filter.BudgetAtMost is { } ceiling) q = q.Where(c => c.BudgetMax != null && c.BudgetMax <= ceiling);

        // A client with no LastInteractionAt counts as not contacted under both date filters.
        if (filter.NotContactedSince is { } since)
            q = q.Where(c => c.LastInteractionAt == null || c.LastInteractionAt < since);
        if (filter.NotContactedForDays is { } days)
        {
            // The cutoff is local midnight, days back from today. With days = 7 evaluated at 14:00
            // on the 10th, the cutoff is 00:00 on the 3rd, so a contact at 09:00 on the 3rd still
            // counts as recent.
            var cutoff = DateTime.Now.Date.AddDays(-days);
            q = q.Where(c => c.LastInteractionAt == null || c.LastInteractionAt < cutoff);
        }

        if (!string.IsNullOrWhiteSpace(filter.City))
        {
            // The filter value is trimmed and lowercased, while the stored city is only
            // lowercased.
            var city = filter.City.Trim().ToLower();
            q = q.Where(c => c.City != null && c.City.ToLower() == city);
        }

        if (filter.GroupId is { } group) q = q.Where(c => c.GroupId == group);
        if (filter.ProfessionId is { } profession) q = q.Where(c => c.ProfessionId == profession);
        if (filter.PreferredPropertyKind is { } kind) q = q.Where(c => (int?)c.PreferredPropertyKind == (int?)kind);
        if (filter.PreferredProjectId is { } project) q = q.Where(c => c.PreferredProjectId == project);

        // A client matches when its number of rows among the requested tags equals TagIds.Count.
        // For example, with tags {A, B}, a client with rows A and B gives 2 and is kept, while a
        // client with only A gives 1 and is dropped.
        if (filter.TagIds.Count > 0)
        {
            // ET : les clients portant l'ensemble des tags demandés.
            var tagged = await _clientTags.GetAll().AsNoTracking()
                .Where(t => filter.TagIds.Contains(t.TagId))
                .GroupBy(t => t.ClientId)
                .Where(g => g.Count() == filter.TagIds.Count)
                .Select(g => g.Key)
                .ToListAsync();
            // The id list is loaded before this point and embedded in the client query as a
            // Contains test.
            q = q.Where(c => tagged.Contains(c.Id));
        }

        return q;
    }

    public async Task SyncClientTagsAsync(Guid clientId)
    {
        // An unknown id returns without saving anything.
        var client = await _clients.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == clientId);
        if (client == null) return;

        var wanted = ParseTagIds(client.TagIds);

        // These rows are loaded with tracking because some of them may be deleted below.
        var existing = await _clientTags.GetAll().Where(t => t.ClientId == clientId).ToListAsync();
        foreach (var tag in existing.Where(t => !wanted.Contains(t.TagId)))
            await _clientTags.DeleteAsync(tag);

        // For example, with wanted {A, B, C} and existing {B, D}, D is deleted, A and C are
        // inserted, and B is left untouched.
        foreach (var id in wanted.Where(id => existing.All(t => t.TagId != id)))
            await _clientTags.InsertAsync(new ClientTag { ClientId = clientId, TagId = id });

        // A single save commits all deletes and inserts together.
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task SyncSupplierTagsAsync(Guid supplierId)
    {
        // Applies the same diff as SyncClientTagsAsync, to supplier tag rows.
        var supplier = await _suppliers.GetAll().AsNoTracking().FirstOrDefaultAsync(s => s.Id == supplierId);
        if (supplier == null) return;

        var wanted = ParseTagIds(supplier.TagIds);

        var existing = await _supplierTags.GetAll().Where(t => t.SupplierId == supplierId).ToListAsync();
        foreach (var tag in existing.Where(t => !wanted.Contains(t.TagId)))
            await _supplierTags.DeleteAsync(tag);

        foreach (var id in wanted.Where(id => existing.All(t => t.TagId != id)))
            await _supplierTags.InsertAsync(new SupplierTag { SupplierId = supplierId, TagId = id });

        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>Interprète le tableau JSON des tags préférés (tolère null / JSON invalide).</summary>
    private static HashSet<Guid> ParseTagIds(string? json)
    {
        // Null, blank, a JSON null or unparseable JSON each yield an empty set, and the sync
        // methods then delete every tag row of the entity.
        if (string.IsNullOrWhiteSpace(json)) return new HashSet<Guid>();
        try
        {
            return JsonSerializer.Deserialize<List<Guid>>(json)?.ToHashSet() ?? new HashSet<Guid>();
        }
        catch (Exception)
        {
            return new HashSet<Guid>();
        }
    }
}
