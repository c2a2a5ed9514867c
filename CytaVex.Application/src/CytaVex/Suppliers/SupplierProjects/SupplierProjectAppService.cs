/*
 * Manages supplier engagements as CRUD rows, adding checks, de-duplication and cash compensation
 * around the base service. Create and update first ask the allocation registry whether the
 * allocation belongs to the effective carrier. Create then reuses an existing row with the same
 * supplier, carrier and category instead of inserting another. The single-row deletes load the
 * cashier link so a paid engagement can be offset by an outgoing cash entry before the row goes.
 * Reads load related entities without tracking, and all but the by-supplier list fill allocation
 * names in one batched lookup.
 */
using CytaVex.Allocations;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Carriers;
using CytaVex.Domain;
using CytaVex.Projects;
using CytaVex.Suppliers.SupplierProjects.Dtos;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaVex.Suppliers.SupplierProjects
{
    public class SupplierProjectAppService : CrudAppServiceBase<SupplierProject, GetSupplierProjectDto, Guid, CreateSupplierProjectDto, EditSupplierProjectDto>, ISupplierProjectAppService

    {
        private readonly ICashierAppService _cashiers;
        /// <summary>
        /// Answers both the ownership check for allocations and the batched lookup of their display
        /// names.
        /// </summary>
        private readonly IAllocationRegistry _allocations;

        public SupplierProjectAppService(
            IRepository<SupplierProject, Guid> repository,
            ICashierAppService cashiers,
            IAllocationRegistry allocations,
            IUnitOfWork unitOfWork,
            ICurrentUser currentUser,
            ICurrentCompany currentCompany) : base(repository, unitOfWork, currentUser, currentCompany)
        {
            _cashiers = cashiers;
            _allocations = allocations;
        }

        // ── Garde-fous ────────────────────────────────────────────────────
        private async Task EnsureAllocationBelongsAsync(AllocationRef? allocation, CarrierRef? carrier)
        {
            // With no allocation or no carrier there is nothing to check, so the input passes; a
            // mismatch is raised only when both are present.
            if (allocation is not { } a || carrier is not { } c) return;
            if (!await _allocations.BelongsToAsync(a, c))
                throw new AppException("SupplierProjectAllocationNotOfCarrier");
        }

        private async Task<List<GetSupplierProjectDto>> NamedAsync(List<GetSupplierProjectDto> rows)
        {
            // Each distinct allocation is asked for once: 50 rows sharing 3 allocations cost one
            // registry call for 3 keys. The same list is updated in place and returned.
            var names = await _allocations.NamesAsync(rows.Select(row => row.Allocation)
                                                          .Where(allocation => allocation.HasValue)
                                                          .Select(allocation => allocation!.Value)
                                                          .Distinct().ToList());
            foreach (var row in rows)
            {
                // Rows without an allocation keep their AllocationName; an allocation the registry
                // has no name for gets the default, null.
                if (row.Allocation is { } allocation)
                    row.AllocationName = names.GetValueOrDefault(allocation);
            }
            return rows;
        }

        public override async Task<GetSupplierProjectDto> CreateAsync(CreateSupplierProjectDto input)
        {
            // L'allocation saisie doit appartenir au bon carnet
            await EnsureAllocationBelongsAsync(input.Allocation, input.EffectiveCarrier);
            // Only inputs with a carrier are de-duplicated; without one, every call inserts a new
            // row.
            if (input.EffectiveCarrier is { } c)
            {
                var kind = c.Kind; var carrierId = c.Id; var category = input.CategoryId;
                // The match uses supplier, carrier kind, carrier id and category. So one supplier
                // on one carrier under two categories gives two separate rows.
                var existing = await Repository.GetAll().FirstOrDefaultAsync(link =>
                    link.SupplierId == input.SupplierId
                    && link.CarrierType == kind && link.CarrierId == carrierId
                    && link.CategoryId == category);

                if (existing != null)
                {
                    // Un seul engagement par entrée du compte : on le met à jour.
                    existing.Date = input.Date;
                    existing.Description = input.Description;
                    existing.PendingAmount = input.PendingAmount;
                    existing.Status = input.Status;
                    existing.PaymentType = input.PaymentType;
                    existing.Reference = input.Reference;
                    // A null FileId or Allocation in the input keeps the stored value, so a
                    // resubmission does not clear them. The matched keys are not rewritten.
                    existing.FileId = input.FileId ?? existing.FileId;
                    existing.SetAllocation(input.Allocation ?? existing.Allocation);
                    await Repository.UpdateAsync(existing);
                    await CommitAsync();

                    var first = new List<GetSupplierProjectDto> { ObjectMapper.Map<GetSupplierProjectDto>(existing) };
                    return (await NamedAsync(first))[0];
                }
            }
            // The mapping profile for this input sets the carrier from EffectiveCarrier and
            // applies the allocation through the entity setters.
            var created = new List<GetSupplierProjectDto>(1) { await base.CreateAsync(input) };
            return (await NamedAsync(created))[0];
        }

        public override async Task UpdateAsync(EditSupplierProjectDto input)
        {
            // Only the allocation check is added here; the duplicate lookup of CreateAsync does
            // not run on update.
            await EnsureAllocationBelongsAsync(input.Allocation, input.EffectiveCarrier);
            await base.UpdateAsync(input);
        }

        public async Task<bool> DeleteSupplierProject(Guid id)
        {
            // Cashier is included because the compensation reads Cashier.Amount. Without it this
            // query would not load the amount, and no offset would be written.
            var supProject = await Repository.GetAll()
                .Include(supProj => supProj.Cashier)
                .Where(supProj => supProj.Id == id)
                .FirstOrDefaultAsync();
            if (supProject != null)
            {
                await CompensatePaidEngagementAsync(supProject);
                await Repository.DeleteAsync(supProject);
            }
            // The commit and the true result happen even when no row matched, so an unknown id is
            // not reported as a failure.
            await CommitAsync();
            return true;
        }
        public async Task<bool> DetachSupplierFromProject(Guid projectId, Guid supplierId)
        {
            // Only the first row for this project and supplier is removed; any further rows for
            // the pair stay.
            var supProject = await Repository.GetAll()
                .Include(supProj => supProj.Cashier)
                .Where(supProj => supProj.ProjectId == projectId && supProj.SupplierId == supplierId)
                .FirstOrDefaultAsync();
            if (supProject != null)
            {
                await CompensatePaidEngagementAsync(supProject);
                await Repository.DeleteAsync(supProject);
            }
            await CommitAsync();
            return true;
        }
        /// <summary>
        /// Un engagement payé porte une sortie de caisse : on la compense d’une sortie
        /// du miroir du compte pour le fournisseur. Sinon l’argent resterait compté dans la
        /// trésorerie ET dans les paiements fournisseur.
        /// </summary>
        private async Task CompensatePaidEngagementAsync(SupplierProject engagement)
        {
            // Only paid engagements are offset.
            if (engagement.Status != PaymentStatus.Paied) return;
            // A missing cashier, a null amount, or an amount of zero or less also skips the
            // offset.
            if (engagement.Cashier?.Amount is not { } paid || paid <= 0m) return;

            // Writes an outgoing transaction of the same amount for the supplier on the
            // engagement's project, dated now. When Description is empty, Trim strips the trailing
            // space and dash, so the comment becomes the prefix alone.
            await _cashiers.CreateAsync(new CreateCashierDto
            {
                Date = DateTime.Now,
                Amount = paid,
                CashierType = CashierType.transactions,
                ProjectId = engagement.ProjectId,
                EntityType = CashierEntityType.Suppliers,
                TransactionType = TransactionType.Out,
                EntityId = engagement.SupplierId,
                Comment = $"Annulation d'engagement — {engagement.Description}".Trim(' ', '—'),
            });
        }
        public async Task<bool> RemovedSupplierProjectByProjectId(Guid projectId)
        {
            // Hard-deletes every row of the project, with no cashier include and no compensation,
            // unlike the single-row deletes above.
            var supProject = await Repository.GetAll().Where(s => s.ProjectId == projectId).ToListAsync();
            foreach (var item in supProject)
            {
                await Repository.HardDeleteAsync(item);
            }
            await CommitAsync();
            return true;
        }
        public async Task<bool> RemovedSupplierProjectsBySupplierIdAsync(Guid supplierId)
        {
            // Same hard delete, keyed on the supplier instead of the project.
            var supProject = await Repository.GetAll().Where(s => s.SupplierId == supplierId).ToListAsync();
            foreach (var item in supProject)
            {
                await Repository.HardDeleteAsync(item);
            }
            await CommitAsync();
            return true;
        }

        public async Task<List<GetSupplierProjectDto>> GetSupplierProjectByProjectId(Guid projectId)
        {
            // Exécutez la requête avec EF Core, puis transformez les entités en DTO.
            var supProjects = await Repository.GetAll().AsNoTracking()
                .Include(x => x.Category).Include(x => x.Cashier)
                .Include(x => x.Supplier).ThenInclude(s => s.Categories).Include(x => x.Project)
                .Where(supProj => supProj.ProjectId == projectId)
                .ToListAsync();

            // The loaded cashier feeds the computed Amount of each dto, and NamedAsync adds
            // allocation names in one call.
            return await NamedAsync(ObjectMapper.Map<List<GetSupplierProjectDto>>(supProjects));
        }
        public async Task<GetSupplierProjectDto> GetSupplierProjectById(Guid supplierProjectId)
        {
            var e = await Repository.GetAll().AsNoTracking().Include(x => x.Category).Include(x => x.Cashier)
                .Include(x => x.Supplier).ThenInclude(s => s.Categories).Include(x => x.Project)
                .Where(x => x.Id == supplierProjectId).FirstOrDefaultAsync();
            var dto = ObjectMapper.Map<GetSupplierProjectDto>(e);
            // A null dto, as from an unknown id, is returned without the name lookup. Otherwise
            // the single row goes through NamedAsync.
            return dto is null ? dto! : (await NamedAsync(new List<GetSupplierProjectDto>(1) { dto }))[0];
        }
        public async Task<List<GetSupplierProjectDto>> GetSupplierProjectsBySupplierId(Guid supplierId)
        {
            var supProjects = await Repository.GetAll().AsNoTracking()
                .Include(x => x.Category).Include(x => x.Cashier)
                .Include(x => x.Supplier).ThenInclude(s => s.Categories).Include(x => x.Project)
                .Where(supProj => supProj.SupplierId == supplierId)
                .ToListAsync();

            // Unlike the by-project and by-id reads, this list skips NamedAsync, so AllocationName
            // stays null.
            return ObjectMapper.Map<List<GetSupplierProjectDto>>(supProjects);
        }
    }
}
