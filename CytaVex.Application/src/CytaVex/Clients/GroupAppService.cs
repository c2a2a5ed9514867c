/*
 * Manages the groups of the current company through the generic CRUD base and keeps their mapped
 * list in a reference cache under a key built from the company id. Create, update and delete each
 * invalidate that key after their store work, so the next GetAllGroupDto call reloads the list.
 * Group names are kept unique case-insensitively by checking every stored name in memory. The
 * statement classes are plain carriers whose totals are summed from their child lines on each
 * read.
 */
using CytaVex.Clients.Dtos;
using CytaVex.Domain;
using System.Threading.Tasks;
using System.Collections.Generic;
using CytaVex.Exceptions;
using CytaVex.Caching;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Clients
{
    public class GroupAppService(IRepository<Group, Guid> repository, IUnitOfWork unitOfWork, ICurrentUser currentUser,
        ICurrentCompany currentCompany, IReferenceCache cache)
        : CrudAppServiceBase<Group, GroupDto, Guid>(repository, unitOfWork, currentUser, currentCompany), IGroupAppService {
        private readonly IReferenceCache _cache = cache;

        /// <summary>
        /// Each company gets its own cache entry; a null company id gives the key "groupes:".
        /// </summary>
        private string CacheKey => $"groupes:{CurrentCompany.CompanyId}";

        public override async Task DeleteAsync(Guid id)
        {
            // If the base delete throws, invalidation is skipped and the cached list is kept.
            await base.DeleteAsync(id);
            _cache.Invalidate(CacheKey);
        }

        public async Task<List<GroupDto>> GetAllGroupDto(){
            // The mapped list is what the cache holds, so every write below must invalidate this
            // key before its change shows here.
            return await _cache.GetOrLoadAsync(CacheKey, async () =>
            {
                var groups = await Repository.GetAll().AsNoTracking().ToListAsync();
                return ObjectMapper.Map<List<GroupDto>>(groups);
            });
        }

        public async Task<GroupDto> CreateAsync(string name)
        {
            // The comparison ignores case, so "Sales" is rejected when "sales" already exists.
            if( (await Repository.GetAll().AsNoTracking().Select(g => g.Name).ToListAsync()).Any((tag) => tag.Equals(name, System.StringComparison.OrdinalIgnoreCase)))
                throw new AlreadyExistsException();

            var createdGroup = await Repository.InsertAsync(new Group() { Name = name, Id = Guid.NewGuid() });
            // Committing before invalidating means a reload triggered by the invalidation reads
            // the new row.
            await CommitAsync();
            _cache.Invalidate(CacheKey);
            return ObjectMapper.Map<GroupDto>(createdGroup);
        }   

        public async Task<GroupDto> UpdateAsync(Guid id, string currentName, string newName)
        {
            
            // The clash is skipped only when currentName equals newName exactly; renaming "sales"
            // to "Sales" still throws, because the stored "sales" matches ignoring case while the
            // exact comparison finds the names different.
            if( (await Repository.GetAll().AsNoTracking().Select(g => g.Name).ToListAsync()).Any((tag) => tag.Equals(newName, System.StringComparison.OrdinalIgnoreCase)) && currentName != newName)
                    throw new AlreadyExistsException();

            // Loads the stored group and changes only its name, so the other fields are kept.
            var group = await Repository.GetAll().FirstAsync(g => g.Id == id);
            group.Name = newName;
            // Invalidation follows the commit, as in CreateAsync.
            var updatedGroup = await Repository.UpdateAsync(group);
            await CommitAsync();
            _cache.Invalidate(CacheKey);
            return ObjectMapper.Map<GroupDto>(updatedGroup);
        }

       
    }

    public class StatementLineDto
    {
        public string Label { get; set; } = string.Empty;
        public string Reference { get; set; } = string.Empty;
        public DateTime? Date { get; set; }
        public decimal Due { get; set; }
        public decimal Paid { get; set; }
        public bool IsOverdue { get; set; }
    }

    public class StatementPropertyDto
    {
        public string Kind { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public decimal TotalPrice { get; set; }
        public List<StatementLineDto> Lines { get; set; } = new();

        public decimal Paid => Lines.Sum(l => l.Paid);
        /// <summary>
        /// No floor is applied, so overpayment goes negative: a total of 100 with 120 paid gives
        /// -20.
        /// </summary>
        public decimal Outstanding => TotalPrice - Paid;
    }

    public class ClientStatementDto
    {
        public string ClientName { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public List<StatementPropertyDto> Properties { get; set; } = new();

        /// <summary>
        /// All three totals are summed again on each read; an empty property list gives 0 for each.
        /// </summary>
        public decimal TotalPrice => Properties.Sum(p => p.TotalPrice);
        public decimal TotalPaid => Properties.Sum(p => p.Paid);
        public decimal Outstanding => TotalPrice - TotalPaid;
    }
}
