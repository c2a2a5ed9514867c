/*
 * Serves supplier data: paged and keyword-searched lists, lookups by id or project, category
 * upkeep, syncing a supplier's categories, bank accounts and clients, and guarded deletion. List
 * data flows from Filtered through the Order sort map, then skip and take, then mapping to
 * GetSupplierDto, and finally PopulateTagsAsync, which turns each DTO's JSON tag ids into TagDto
 * entries with one tag query. The three sync methods load the supplier with one collection, split
 * the wanted ids into additions and removals by set difference, change the tracked collection,
 * then call UpdateAsync and CommitAsync. DeleteAsync calls CheckIfSupplierCanBeDeleted first and
 * throws an AppException carrying the returned message key when the supplier is still linked to
 * other records.
 */
#nullable enable

using Mapster;
using Microsoft.EntityFrameworkCore;
using CytaVex.Accounting;
using CytaVex.Cashiers;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Finance;
using CytaVex.Lists;
using CytaVex.Purchases;
using CytaVex.Suppliers.Dtos;
using CytaVex.Collaboration;
using System.Text.Json;

namespace CytaVex.Suppliers;

public class SupplierAppService : CrudAppServiceBase<Supplier, GetSupplierDto, Guid, Supplier, EditSupplierDto>, ISupplierAppService
{
    /// <summary>
    /// Sort keys the paged list can order by; GetAllAsync applies it before paging. FollowUp goes
    /// through AddNullsLast because NextFollowUpDate is nullable.
    /// </summary>
    private static readonly SortKeyMap<Supplier> Order = SortKeyMap<Supplier>.KeyedBy("Added", supplier => supplier.Id)
        .DescendingByDefault()
        .Add("Added", supplier => supplier.CreationTime)
        .Add("CompanyName", supplier => supplier.CompanyName)
        .Add("City", supplier => supplier.CompanyCity)
        .Add("Phone", supplier => supplier.Phone)
        .Add("Status", supplier => supplier.Status)
        .AddNullsLast("FollowUp", supplier => supplier.NextFollowUpDate);

    private readonly ICashierAppService _cashierAppService;
    private readonly IRepository<Category, Guid> _categoryRepository;
    private readonly IRepository<Client, Guid> _clientRepository;
    private readonly IRepository<Tag, Guid> _tagRepository;
    private readonly IRepository<EntityAssignment, Guid> _assignments;
    private readonly IRepository<PurchaseOrder, Guid> _orders;
    private readonly IRepository<SupplierPaymentDue, Guid> _dues;
    private readonly IRepository<Invoice, Guid> _invoices;
    private readonly IRepository<Cashier, Guid> _cashiers;
    /// <summary>
    /// SubjectType value matched on EntityAssignment rows, together with SubjectId, when filtering
    /// suppliers assigned to a user; it must equal the value stored on those rows or the filter
    /// finds nothing.
    /// </summary>
    private const string SupplierSubject = "supplier";

    public SupplierAppService(IRepository<Supplier, Guid> repository, IRepository<Category, Guid> categoryRepository,
        IRepository<Client, Guid> clientRepository,
        IRepository<Tag, Guid> tagRepository,
        ICashierAppService cashierAppService,
        IRepository<EntityAssignment, Guid> assignments,
        IRepository<PurchaseOrder, Guid> orders,
        IRepository<SupplierPaymentDue, Guid> dues,
        IRepository<Invoice, Guid> invoices,
        IRepository<Cashier, Guid> cashiers,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(repository, unitOfWork, currentUser, currentCompany)
    {
        _assignments = assignments;
        _categoryRepository = categoryRepository;
        _clientRepository = clientRepository;
        _tagRepository = tagRepository;
        _cashierAppService = cashierAppService;
        _orders = orders;
        _dues = dues;
        _invoices = invoices;
        _cashiers = cashiers;
    }

    public async Task<PagedResultDto<GetSupplierDto>> GetAllAsync(PagedSupplierResultRequestDto input)
    {
        var query = Filtered(input);
        // Counts the filtered query before ordering and paging, so the total is every matching
        // supplier, not the size of the returned page.
        var count = await query.CountAsync();
        // Paging comes after ordering so pages do not overlap; for example SkipCount 20 and
        // MaxResultCount 10 return sorted rows 21 to 30.
        var suppliers = await Order.Apply(query, input)
            .Skip(input.SkipCount)
            .Take(input.MaxResultCount)
            .ToListAsync();

        var supplierDtos = ObjectMapper.Map<List<GetSupplierDto>>(suppliers);
        // Tags are resolved after mapping because TagIds is a JSON string that the database query
        // cannot expand.
        await PopulateTagsAsync(supplierDtos);
        return new PagedResultDto<GetSupplierDto>(count, supplierDtos);
    }

    /// <summary>
    /// Builds the suppliers list query: an optional assignee filter
    /// (pipeline/mine) combined with a single keyword search across
    /// company name, e-mail, phone and city, and the category filter. Pagination and
    /// sorting are applied by the caller.
    /// </summary>
    private IQueryable<Supplier> Filtered(PagedSupplierResultRequestDto input)
    {
        // Categories are included so the mapped DTOs carry them; each filter below is composed
        // onto this query and sent as one SQL statement.
        IQueryable<Supplier> query = Repository.GetAll().Include(proj => proj.Categories).AsQueryable();
        if (input.AssignedToUserId is { } mine)
        {
            // Correlated subquery: a supplier stays only if at least one assignment row links this
            // user to it, and Any keeps a supplier with several such rows from appearing twice.
            query = query.Where(s => _assignments.GetAll().Any(a => a.SubjectType == SupplierSubject
                && a.SubjectId == s.Id && a.UserId == mine));
        }

        if (!string.IsNullOrWhiteSpace(input.Keyword))
        {
            // The keyword is trimmed and lowercased once and the compared columns are lowercased
            // in the query, so " ACME " matches "Acme Ltd"; Phone is compared without lowercasing.
            var keyword = input.Keyword!.Trim().ToLower();
            query = query.Where(s =>
                s.CompanyName.ToLower().Contains(keyword) ||
                (s.Email != null && s.Email.ToLower().Contains(keyword)) ||
                (s.Phone != null && s.Phone.Contains(keyword)) ||
                (s.CompanyCity != null && s.CompanyCity.ToLower().Contains(keyword)));
        }
        // A Guid.Empty category id is treated like no category filter at all.
        if (input.CategoryId is { } categoryId && categoryId != Guid.Empty)
        {
            query = query.Where(s => s.Categories.Any(category => category.Id == categoryId));
        }

        return query;
    }

    private async Task PopulateTagsAsync(List<GetSupplierDto> suppliers)
    {
        // Maps each supplier id to its parsed tag ids; only suppliers with a non-empty list get an
        // entry, and later steps rely on that.
        var idsPerSupplier = new Dictionary<Guid, List<Guid>>();
        foreach (var s in suppliers)
        {
            if (string.IsNullOrEmpty(s.TagIds))
            {
                continue;
            }

            try
            {
                // TagIds must hold a JSON array of GUIDs; a JSON null or an empty array leaves the
                // supplier without an entry.
                var ids = System.Text.Json.JsonSerializer.Deserialize<List<Guid>>(s.TagIds);
                if (ids != null && ids.Count > 0)
                {
                    idsPerSupplier[s.Id] = ids;
                }
            }
            catch (System.Text.Json.JsonException)
            {
                // Malformed tag payload: ignore the supplier's tags rather than failing the whole page.
            }
        }

        // With no tag ids on the page, the method returns before the tag query runs.
        if (idsPerSupplier.Count == 0)
        {
            return;
        }

        // Distinct ensures a tag shared by several suppliers is requested only once.
        var allIds = idsPerSupplier.Values.SelectMany(ids => ids).Distinct().ToList();
        // One query for all tags of the page's suppliers (avoids N+1).
        var tags = await _tagRepository.GetAll()
            .Where(t => allIds.Contains(t.Id))
            .ToDictionaryAsync(t => t.Id);
        foreach (var dto in suppliers)
        {
            if (!idsPerSupplier.TryGetValue(dto.Id, out var ids))
            {
                continue;
            }

            // Ids whose tag row no longer exists are dropped without error, and the remaining tags
            // keep the order stored in the JSON.
            dto.Tags = ids.Where(tags.ContainsKey)
                .Select(id => new TagDto { Id = id, Name = tags[id].Name, Color = tags[id].Color })
                .ToList();
        }
    }

    /// <summary>
    /// Gets suppliers by project ID
    /// </summary>
    public async Task<List<GetSupplierDto>> GetProjectSuppliersAsync(Guid projectId)
    {
        // Projects holds link rows, so the filter matches their ProjectId; unlike the paged list,
        // tags are not populated here.
        var suppliers = await Repository.GetAll()
            .Include(sup => sup.Projects)
            .Where(sp => sp.Projects.Any(proj => proj.ProjectId == projectId))
            .ToListAsync();

        return ObjectMapper.Map<List<GetSupplierDto>>(suppliers);
    }

    /// <summary>
    /// Get all suppliers (for select dropdowns)
    /// </summary>
    public async Task<List<GetSupplierDto>> GetSuppliersAsync()
    {
        // Loads every supplier without paging, includes or tags.
        var suppliers = await Repository.GetAll().ToListAsync();
        return ObjectMapper.Map<List<GetSupplierDto>>(suppliers);
    }

    public async Task<Supplier?> GetByIdAsync(Guid? id)
    {
        // The entity is read without tracking, so changes made to it are not saved by a later
        // CommitAsync unless it is attached again; a null id matches no row and yields null.
        return await Repository
            .GetAll()
            .AsNoTracking()
            .Where(x => x.Id == id)
            .Include(x => x.Categories)
            .Include(x => x.BankAccounts)
            .Include(x => x.Clients)
            .FirstOrDefaultAsync();
    }

    public async Task<GetSupplierDto?> GetSupplierByIdAsync(Guid id)
    {
        // Loads the same three collections as GetByIdAsync but returns a DTO, or null when the id
        // is unknown.
        var supplier = Repository.GetAll()
            .Include(s => s.Categories)
            .Include(s => s.BankAccounts)
            .Include(s => s.Clients)
            .AsNoTracking()
            .FirstOrDefault(s => s.Id == id);

        return supplier == null ? null : ObjectMapper.Map<GetSupplierDto>(supplier);
    }

    public async Task<List<SelectItemDto>> GetShortSuppliersListAsync()
    {
        // The projection reads only Id and CompanyName; sorting by name happens in memory after
        // the rows are loaded.
        var suppliers = await Repository.GetAll()
            .AsNoTracking()
            .Select(s => new SelectItemDto
            {
                Id = s.Id,
                Name = $"{s.CompanyName}"
            })
            .ToListAsync();

        return suppliers.OrderBy(s => s.Name).ToList();
    }

    public async Task<Category> AddCategoryAsync(Category category)
    {
        // The insert is persisted only by the CommitAsync that follows.
        var addedCategory = await _categoryRepository.InsertAsync(category);

        await CommitAsync();
        return addedCategory;
    }

    public async Task<List<Category>> GetAllCategoriesAsync()
    {
        return await _categoryRepository.GetAllListAsync();
    }

    public async Task DeleteCategoryAsync(Category category)
    {
        await _categoryRepository.DeleteAsync(category);

        await CommitAsync();
    }

    public async Task<List<Category>> GetCategoriesBySupplierIdAsync(Guid supplierId)
    {
        // Uses the category's Suppliers navigation, so only categories linked to this supplier are
        // returned.
        return await _categoryRepository.GetAll().Where(c => c.Suppliers.Any(s => s.Id == supplierId)).ToListAsync();
    }

    public async Task<Category> UpdateCategoryAsync(Category category)
    {
        var updated = await _categoryRepository.UpdateAsync(category);

        await CommitAsync();

        return updated;
    }

    public async Task<List<GetSupplierDto>> GetSuppliersBySearchAsync(string? searchText, int maxCount = 10)
    {
        // An empty search returns the first maxCount suppliers by name, without categories or
        // tags, while a non-empty search fills both.
        if (string.IsNullOrWhiteSpace(searchText))
        {
            var suppliers = await Repository.GetAll()
                .OrderBy(supplier => supplier.CompanyName)
                .Take(maxCount)
                .ToListAsync();

            return ObjectMapper.Map<List<GetSupplierDto>>(suppliers);
        }

        // Trimmed and lowercased for a case-insensitive substring match, so "  Ac" finds "Acme".
        searchText = searchText.Trim().ToLower();
        // AsNoTracking: ObjectMapper to DTO only (no entity updates). Include Categories so they are mapped too.
        var list = await Repository.GetAll()
            .AsNoTracking()
            .Include(supplier => supplier.Categories)
            .Where(supplier => supplier.CompanyName.ToLower().Contains(searchText))
            .OrderBy(supplier => supplier.CompanyName)
            .Take(maxCount)
            .ToListAsync();

        var dtos = ObjectMapper.Map<List<GetSupplierDto>>(list);
        await PopulateTagsAsync(dtos);
        return dtos;
    }

    public async Task<GetSupplierDto> CreateOrUpdateWithRelations(Supplier supplier)
    {
        var storedSupplier = await Repository.GetAll().AsNoTracking().Include(s => s.Categories).FirstOrDefaultAsync(s => s.Id == supplier.Id);
        // Update categories
        var categoryIds = supplier.Categories.Select(c => c.Id).ToList();
        // The incoming categories are replaced by rows loaded by id, so the supplier links to
        // existing categories; with ids A and B where B no longer exists, only A is attached.
        var categories = await _categoryRepository.GetAll().Where(c => categoryIds.Contains(c.Id)).ToListAsync();
        supplier.Categories = categories;

        await Repository.InsertOrUpdateAsync(supplier);
        await CommitAsync();

        // Maps the instance passed in, which now holds the loaded categories.
        return ObjectMapper.Map<GetSupplierDto>(supplier);
    }

    public async Task UpdateSupplierCategoriesAsync(Guid supplierId, List<Guid> selectedCategoryIds)
    {
        // The diff below is computed against this loaded Categories collection.
        var supplier = await Repository.GetAll().Include(s => s.Categories).FirstOrDefaultAsync(s => s.Id == supplierId);
        // An unknown supplier id returns quietly without saving anything.
        if (supplier is null)
        {
            return;
        }

        var currentCategoryIds = supplier.Categories.Select(c => c.Id).ToList();
        // Example: current {A, B} and selected {B, C} give additions {C} and removals {A}; B is
        // left untouched.
        var categoriesToAdd = selectedCategoryIds.Except(currentCategoryIds).ToList();
        var categoriesToRemove = currentCategoryIds.Except(selectedCategoryIds).ToList();

        if (categoriesToAdd.Count > 0)
        {
            // Selected ids with no matching category row are skipped.
            var categories = await _categoryRepository.GetAll().Where(c => categoriesToAdd.Contains(c.Id)).ToListAsync();
            foreach (var category in categories)
            {
                supplier.Categories.Add(category);
            }
        }

        if (categoriesToRemove.Count > 0)
        {
            // ToList takes a snapshot because removing from a collection while enumerating it
            // throws InvalidOperationException.
            foreach (var category in supplier.Categories.Where(c => categoriesToRemove.Contains(c.Id)).ToList())
            {
                supplier.Categories.Remove(category);
            }
        }

        await Repository.UpdateAsync(supplier);
        await CommitAsync();
    }

    public async Task UpdateSupplierBankAccountsAsync(Guid supplierId, List<BankAccount> selectedBankAccounts)
    {
        var supplier = await Repository.GetAll().Include(s => s.BankAccounts).FirstOrDefaultAsync(s => s.Id == supplierId);
        if (supplier is null)
        {
            return;
        }

        // A null collection is treated as empty when computing the differences.
        var currentBankAccounts = supplier.BankAccounts ?? new List<BankAccount>();

        // Find BankAccount to add (selected but not on the supplier)
        var bankAccountsToAdd = selectedBankAccounts
            .Where(b => !currentBankAccounts.Select(c => c.Id).Contains(b.Id))
            .ToList();

        // Find BankAccount to remove (on the supplier but not selected)
        var documentTypesToRemove = currentBankAccounts
            .Where(c => !selectedBankAccounts.Select(b => b.Id).Contains(c.Id))
            .ToList();

        // Ensures the collection exists before any Add below.
        supplier.BankAccounts ??= [];

        if (bankAccountsToAdd.Count != 0)
        {
            foreach (var bankAccount in bankAccountsToAdd)
            {
                // The added accounts are the instances passed in by the caller.
                supplier.BankAccounts.Add(bankAccount);
            }
        }

        if (documentTypesToRemove.Count != 0)
        {
            foreach (var bankAccount in documentTypesToRemove)
            {
                // Removal uses instances taken from the loaded collection, so Remove finds them by
                // reference.
                supplier.BankAccounts.Remove(bankAccount);
            }
        }

        // After adds and removes, field values from the selection are copied onto the matching
        // accounts by id; for a newly added account the match is the same instance, so the copy
        // changes nothing.
        foreach (var bankAccount in selectedBankAccounts)
        {
            var existingBankAccount = supplier.BankAccounts.FirstOrDefault(b => b.Id == bankAccount.Id);
            if (existingBankAccount is not null)
            {
                existingBankAccount.BankName = bankAccount.BankName;
                existingBankAccount.BankAddress = bankAccount.BankAddress;
                existingBankAccount.AccountName = bankAccount.AccountName;
                existingBankAccount.AccountNumber = bankAccount.AccountNumber;
            }
        }

        await Repository.UpdateAsync(supplier);
        await CommitAsync();
    }

    public async Task UpdateSupplierClientsAsync(Guid supplierId, List<Guid> selectedClientIds)
    {
        var supplier = await Repository.GetAll().Include(s => s.Clients).FirstOrDefaultAsync(s => s.Id == supplierId);
        if (supplier is null)
        {
            return;
        }

        // A null collection counts as no current clients, so every selected id becomes an
        // addition.
        var currentClientIds = supplier.Clients?.Select(c => c.Id).ToList() ?? [];
        var clientsToAdd = selectedClientIds.Except(currentClientIds).ToList();
        var clientsToRemove = currentClientIds.Except(selectedClientIds).ToList();

        supplier.Clients ??= [];

        if (clientsToAdd.Count > 0)
        {
            // As with categories, selected ids with no client row are skipped.
            var clients = await _clientRepository.GetAll().Where(c => clientsToAdd.Contains(c.Id)).ToListAsync();
            foreach (var client in clients)
            {
                supplier.Clients.Add(client);
            }
        }

        if (clientsToRemove.Count > 0)
        {
            foreach (var client in supplier.Clients.Where(c => clientsToRemove.Contains(c.Id)).ToList())
            {
                supplier.Clients.Remove(client);
            }
        }

        await Repository.UpdateAsync(supplier);
        await CommitAsync();
    }

    public async Task<(bool CanDelete, string? Message)> CheckIfSupplierCanBeDeleted(Guid id)
    {
        // Only Projects is loaded; the other links are checked below with separate Any queries.
        var supplier = await Repository.GetAll()
            .AsNoTracking()
            .Include(s => s.Projects)
            .FirstOrDefaultAsync(s => s.Id == id);

        if (supplier is null)
        {
            // An unknown supplier is reported as deletable, so DeleteAsync hands it on to the base
            // delete.
            return (true, null);
        }

        // Check if supplier is linked to projects
        if (supplier.Projects is { Count: > 0 })
        {
            // Returns a message key rather than display text; projects are checked first, so they
            // decide the message when several links exist.
            return (false, "YouCannotDeleteThisSupplierBecauseOfProject");
        }

        // Check if supplier is linked to purchase orders
        var hasPurchaseOrders = await _orders.GetAll().AnyAsync(order => order.SupplierId == id);
        if (hasPurchaseOrders)
        {
            return (false, "YouCannotDeleteThisSupplierBecauseOfPurchases");
        }

        // Check if supplier is linked to payment dues
        var hasPaymentDues = await _dues.GetAll().AnyAsync(due => due.SupplierId == id);
        if (hasPaymentDues)
        {
            // Payment dues reuse the purchases message key.
            return (false, "YouCannotDeleteThisSupplierBecauseOfPurchases");
        }

        // Check if supplier is linked to invoices
        var hasInvoices = await _invoices.GetAll().AnyAsync(invoice => invoice.SupplierId == id);
        if (hasInvoices)
        {
            // Invoices also report the purchases message key.
            return (false, "YouCannotDeleteThisSupplierBecauseOfPurchases");
        }

        // Check if supplier is linked to cashier movements
        var hasCashierMovements = await _cashiers.GetAll()
            .AnyAsync(movement => movement.EntityType == CashierEntityType.Supplier && movement.EntityId == id && !movement.IsRemoved);
        // Cashier movements marked IsRemoved do not block deletion.
        if (hasCashierMovements)
        {
            return (false, "YouCannotDeleteThisSupplierBecauseOfPurchases");
        }

        return (true, null);
    }

    public override async Task DeleteAsync(Guid id)
    {
        var (canDelete, errorMessage) = await CheckIfSupplierCanBeDeleted(id);

        if (!canDelete)
        {
            // Every false result above carries a message, so errorMessage is non-null here.
            throw new AppException(errorMessage!);
        }

        await base.DeleteAsync(id);
    }
}
