using CytaVex.Projects;
using CytaVex.Projects.Premises.Dtos;
using Mapster;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients.Dtos;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Files;
using System.Threading.Tasks;
using CytaVex.Cashiers;
using CytaVex.Clients;
using File = CytaVex.Files.File;

namespace CytaVex.Projects.Premises;

/// <summary>
/// Application service for managing premise (local) operations.
/// </summary>
public class PremiseAppService : CrudAppServiceBase<Premise, GetPremiseDto, Guid, CreatePremiseDto, EditPremiseDto>, IPremiseAppService
{
    private readonly ICashierAppService _cashierAppService;
    private readonly IClientAppService _clientAppService;
    private readonly IRepository<SchedulePremise, Guid> _schedulePremiseRepository;
    private readonly IRepository<Project, Guid> _projects;
    private readonly IUnitSaleFlowService _saleFlow;
    private readonly IReservationOptionService _saleFlowOptions;

    /// <summary>
    /// Initializes a new instance of the <see cref="PremiseAppService"/> class.
    /// </summary>
    /// <param name="repository">Premise repository.</param>
    /// <param name="cashierAppService">Cashier app service.</param>
    /// <param name="clientAppService">Client app service.</param>
    /// <param name="schedulePremiseRepository">Schedule premise repository.</param>
    /// <param name="projects">Project repository.</param>
    /// <param name="saleFlow">The unit sale-flow service.</param>
    /// <param name="saleFlowOptions">The reservation-option service.</param>
    /// <param name="unitOfWork">Unit of work.</param>
    /// <param name="currentUser">Current user.</param>
    /// <param name="currentCompany">Current company.</param>
    public PremiseAppService(
        IRepository<Premise, Guid> repository,
        ICashierAppService cashierAppService,
        IClientAppService clientAppService,
        IRepository<SchedulePremise, Guid> schedulePremiseRepository, IRepository<Project, Guid> projects,
        IUnitSaleFlowService saleFlow, IReservationOptionService saleFlowOptions,
        IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany)
        : base(repository, unitOfWork, currentUser, currentCompany)
    {
        _cashierAppService = cashierAppService;
        _schedulePremiseRepository = schedulePremiseRepository;
        _projects = projects;
        _saleFlow = saleFlow;
        _saleFlowOptions = saleFlowOptions;
        _clientAppService = clientAppService;
    }

    /// <summary>
    /// Gets a premise by its identifier.
    /// </summary>
    public async Task<GetPremiseDto> GetPremiseById(Guid premiseId)
    {
        var premise = await Repository.GetAll().AsNoTracking()
            .Include(s => s.Project)
            .Include(s => s.Client)
            .Include(s => s.SchedulePremises)
            .ThenInclude(s => s.Cashier)
            .FirstOrDefaultAsync(s => s.Id == premiseId);
        if (premise is null)
        {
            return null;
        }

        var premiseDto = ObjectMapper.Map<GetPremiseDto>(premise);
        premiseDto.ProjectName = premise.Project.Name;
        return premiseDto;
    }

    /// <summary>
    /// Gets all premises linked to a client.
    /// </summary>
    public async Task<List<GetPremiseDto>> GetPremisesByClient(Guid clientId)
    {
        var premisesQuery = await Repository.GetAll().AsNoTracking()
            .Include(s => s.Project)
            .Include(s => s.Client)
            .Include(s => s.SchedulePremises)
            .ThenInclude(s => s.Cashier)
            .Where(prem => prem.ClientId == clientId)
            .ToListAsync();

        var premises = ObjectMapper.Map<List<GetPremiseDto>>(premisesQuery)
            .Select(p =>
            {
                // Project is read from the mapped DTO, so this relies on the Include of Project
                // above having been mapped across.
                p.ProjectName = p.Project.Name;
                return p;
            })
            .ToList();
        return premises;
    }

    /// <summary>
    /// Gets the premises of a project.
    /// </summary>
    public async Task<List<GetPremiseDto>> GetSolidPremisesByClient(Guid projectId)
    {
        // Despite its name, this returns every premise of the project and does not filter by
        // client.
        return await GetLocalByProjectId(projectId);
    }

    /// <summary>
    /// Cancels a premise's reservation locally and records a refund cashier entry.
    /// </summary>
    public async Task<bool> CancelLocalAsync(GetPremiseDto input)
    {
        var premise = await Repository.GetAll().AsNoTracking()
            .Include(s => s.SchedulePremises)
            .ThenInclude(s => s.Cashier)
            .FirstOrDefaultAsync(s => s.Id == input.Id);

        // Unlike RemovedClientLocalByClientIdAsync, which sets Available, a cancelled premise goes
        // back to Offer. Schedule rows and their cashier entries are not touched here.
        var cancelledClientId = premise.ClientId;
        premise.PaymentType = null;
        premise.ClientId = null;
        premise.Status = Status.Offer;
        await Repository.UpdateAsync(premise);
        // The client's record keeps the premise among his cancelled units.
        if (cancelledClientId is { } clientId)
            await _clientAppService.AddLocalToCancelledAsync(clientId, premise.Id);

        // The refund goes to the client that held the premise, for what its instalments paid, both
        // read from the stored premise. The refund is written after the premise update.
        await _cashierAppService.CreateAsync(new CreateCashierDto()
        {
            ProjectId = input.ProjectId,
            PropertyType = CashierPropertyType.Premise,
            PropertyId = premise.Id,
            Date = DateTime.Now,
            EntityType = CashierEntityType.Client,
            EntityId = cancelledClientId,
            Amount = premise.SchedulePremises?.Sum(s => s.Cashier?.Amount ?? 0) ?? 0,
            TransactionType = TransactionType.Debit,
            CashierType = CashierType.Cash
        });
        return true;
    }

    /// <summary>
    /// Removes a range of premises from the repository.
    /// </summary>
    public void RemoveRange(List<EditPremiseDto> premises)
    {
        Repository.RemoveRange(ObjectMapper.Map<List<Premise>>(premises));
    }

    /// <summary>
    /// Gets premises by project identifier.
    /// </summary>
    public async Task<List<GetPremiseDto>> GetLocalByProjectId(Guid projectId)
    {
        var premises = await Repository.GetAll().AsNoTracking()
            .Include(s => s.Project)
            .Include(s => s.Client)
            .Include(s => s.SchedulePremises)
            .ThenInclude(s => s.Cashier)
            .Where(s => s.ProjectId == projectId)
            .ToListAsync();
        return ObjectMapper.Map<List<GetPremiseDto>>(premises);
    }

    /// <summary>
    /// Gets premises for a project linked to the client or unattached.
    /// </summary>
    public async Task<List<GetPremiseDto>> GetLocalsByProjectWithClientAttachedOrUnAttachedAsync(Guid projectId,
        Guid clientId)
    {
        var premises = await Repository.GetAll().AsNoTracking()
            .Where(s => s.ProjectId == projectId)
            .Where(s => s.ClientId == clientId || s.ClientId == null)
            .ToListAsync();
        return ObjectMapper.Map<List<GetPremiseDto>>(premises);
    }

    /// <summary>
    /// Detaches a client from all their premises.
    /// </summary>
    public async Task<bool> RemovedClientLocalByClientIdAsync(Guid clientId)
    {
        var localsQuery = await Repository.GetAll().AsNoTracking()
            .Where(s => s.ClientId == clientId)
            .ToListAsync();
        foreach (var premise in localsQuery)
        {
            premise.ClientId = null;
            // Every premise held by the client goes back to Available whatever its previous
            // status, including Sold. Existing schedule payments stay with the client.
            premise.Status = Status.Available;
            await Repository.UpdateAsync(premise);
        }

        return true;
    }

    /// <summary>
    /// Hard-deletes all premises of a project.
    /// </summary>
    public async Task<bool> RemovedLocalByProjectId(Guid projectId)
    {
        var localsQuery = await Repository.GetAll().AsNoTracking()
            .Where(s => s.ProjectId == projectId)
            .ToListAsync();
        // Each premise is hard-deleted one by one, so none of the rows is kept as a soft-deleted
        // record.
        foreach (var premise in localsQuery)
        {
            await Repository.HardDeleteAsync(premise);
        }

        return true;
    }

    /// <summary>
    /// Updates a premise, first checking that the new status and client may take the unit
    /// from its current status and client.
    /// </summary>
    public override async Task UpdateAsync(EditPremiseDto input)
    {
        // Reads only Status and ClientId, untracked, so the check sees the stored values before
        // base.UpdateAsync applies the input. When no row matches, the check is skipped and the
        // base update decides what happens.
        var current = await Repository.GetAll().AsNoTracking()
            .Where(candidate => candidate.Id == input.Id)
            .Select(candidate => new { candidate.Status, candidate.ClientId })
            .FirstOrDefaultAsync();

        if (current is not null)
        {
            UnitStatusTransition.EnsureCanTake(current.Status, current.ClientId, input.Status, input.ClientId);
        }

        await base.UpdateAsync(input);
    }

    /// <summary>
    /// Updates a premise's status, client and payment type.
    /// </summary>
    public async Task UpdatePremiseStatusAsync(Guid id, Guid clientId, PaymentType paymentType, Status status, decimal? negotiatedAmount = null)
    {
        var local = await Repository.GetAsync(id);

        // Checked against the stored status before any field changes, so a refused sale leaves the
        // premise untouched.
        await _saleFlow.EnsureSaleAllowedAsync(local.ProjectId, id, local.Status, status);

        // Repricing happens only for a positive negotiated amount; null or zero keeps the stored
        // TotalPrice and discount unchanged.
        if (negotiatedAmount is > 0)
        {
            // The reference price is recomputed from the project's price per square metre and the
            // unit size before the discount, so the percentage is measured against the current
            // reference rather than a stale one.
            local.ReferencePrice = UnitPricing.Reference(local.ReferencePrice,
                UnitPricing.ReferenceByArea(await GridPriceByM2Async(local.ProjectId), local.Size));
            local.TotalPrice = negotiatedAmount;
            local.NegociationPercentage = UnitPricing.Discount(local.ReferencePrice, negotiatedAmount);
        }

        // Captured before the status is overwritten: only a unit that was neither Reserved nor
        // Sold triggers the commit hook below, so re-saving an already committed unit does not
        // fire it twice.
        var wasCommitted = local.Status is Status.Reserved or Status.Sold;

        // A live seat has a buyer — swapping it straight sells it twice.
        UnitStatusTransition.EnsureCanTake(local.Status, local.ClientId, status, clientId);

        local.Status = status;
        local.ClientId = clientId;
        local.PaymentType = paymentType;
        await Repository.UpdateAsync(local);
        // Saved before OnUnitCommittedAsync runs, so the sale-flow hook works against the
        // persisted status and client rather than pending changes.
        await UnitOfWork.SaveChangesAsync();

        // The hook runs for any target status, including Offer or Available; it is skipped only
        // when the unit was already Reserved or Sold beforehand.
        if (!wasCommitted)
        {
            await _saleFlow.OnUnitCommittedAsync(PropertyKind.Local, id, local.Name ?? string.Empty, clientId, status, local.TotalPrice ?? 0);
        }
    }

    /// <summary>
    /// Gets the reference price of a premise, taking the project's price per square metre into account.
    /// </summary>
    public async Task<decimal?> GetReferencePriceAsync(Guid premiseId)
    {
        var premise = await Repository.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(candidate => candidate.Id == premiseId);
        if (premise is null)
        {
            return null;
        }

        return UnitPricing.Reference(premise.ReferencePrice,
            UnitPricing.ReferenceByArea(await GridPriceByM2Async(premise.ProjectId), premise.Size));
    }

    /// <summary>Reads the project's reference price per square metre.</summary>
    private async Task<decimal?> GridPriceByM2Async(Guid projectId)
    {
        var project = await _projects.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(candidate => candidate.Id == projectId);

        return project?.ReferencePriceByM2;
    }

    /// <summary>
    /// Gets schedule premise items by premise identifier.
    /// </summary>
    public async Task<List<SchedulePremiseDto>> GetSchedulePremiseListAsync(Guid premiseId)
    {
        var schedulePremises = await _schedulePremiseRepository.GetAll().AsNoTracking()
            .Where(s => s.PremiseId == premiseId)
            .Include(s => s.Client)
            .Include(s => s.Cashier)
            .ToListAsync();
        return ObjectMapper.Map<List<SchedulePremiseDto>>(schedulePremises)
            .Select(s =>
            {
                // An unpaid instalment has no cashier entry, so it keeps its own planned date and
                // amount; otherwise the shown date and amount come from the ledger.
                s.PaymentDate = s.Cashier?.Date ?? s.PaymentDate;
                s.Amount = s.Cashier?.Amount ?? s.Amount;
                return s;
            })
            .ToList();
    }

    /// <summary>
    /// Creates a new schedule premise; creates a cashier entry when the instalment is paid.
    /// </summary>
    public async Task<SchedulePremiseDto> CreateSchedulePremiseAsync(SchedulePremiseDto input, Guid projectId)
    {
        if (input.PaymentStatus == PaymentStatus.Paid)
        {
            var cashier = await CreateCashierAmount(input, projectId);
            input.CashierId = cashier.Id;
        }

        // The navigation is cleared so that mapping and insert store only the CashierId foreign
        // key, and do not attach or insert the DTO's Cashier graph as a new row.
        input.Cashier = null;
        var schedulePremise = await _schedulePremiseRepository.InsertAsync(ObjectMapper.Map<SchedulePremise>(input));
        await UnitOfWork.SaveChangesAsync();
        return ObjectMapper.Map<SchedulePremiseDto>(schedulePremise);
    }

    /// <summary>
    /// Updates an existing schedule premise; handles cashier creation or amount update.
    /// </summary>
    public async Task<SchedulePremiseDto> UpdateSchedulePremiseAsync(SchedulePremiseDto input, Guid? projectId)
    {
        var entityDb = await _schedulePremiseRepository.GetAll().AsNoTracking()
            .Include(s => s.Cashier)
            .FirstOrDefaultAsync(s => s.Id == input.Id);
        // A status change to Paid creates a new cashier entry; a change away from Paid leaves any
        // existing entry as it is. When the row stays Paid, the linked entry is updated in place
        // instead.
        if (entityDb.PaymentStatus != input.PaymentStatus)
        {
            if (input.PaymentStatus == PaymentStatus.Paid)
            {
                var cashier = await CreateCashierAmount(input, projectId);
                input.CashierId = cashier.Id;
            }
        }
        else if (input.PaymentStatus == PaymentStatus.Paid)
        {
            await UpdateCashierAmount(input);
        }

        // Covers a row that is Paid but has no linked cashier entry yet, for example when the
        // stored status was already Paid but no entry was ever created. After the branches above,
        // CashierId is already set whenever an entry was just created, so this does not create a
        // second one.
        if (input.CashierId is null && input.PaymentStatus == PaymentStatus.Paid)
        {
            var cashier = await CreateCashierAmount(input, projectId);
            input.CashierId = cashier.Id;
        }

        // Same as on create: only CashierId links the row, and the Cashier navigation from the DTO
        // is not written back.
        input.Cashier = null;
        var schedulePremise = await _schedulePremiseRepository.UpdateAsync(ObjectMapper.Map<SchedulePremise>(input));
        await UnitOfWork.SaveChangesAsync();
        return ObjectMapper.Map<SchedulePremiseDto>(schedulePremise);
    }

    /// <summary>
    /// Deletes a schedule premise by identifier.
    /// </summary>
    public async Task<bool> DeleteSchedulePremiseAsync(Guid schedulePremiseId)
    {
        await _schedulePremiseRepository.DeleteAsync(schedulePremiseId);
        await UnitOfWork.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Deletes all schedule premises for a given premise.
    /// </summary>
    public async Task<bool> DeleteAllSchedulesByPremiseId(Guid premiseId)
    {
        await _schedulePremiseRepository.DeleteAsync(s => s.PremiseId == premiseId);
        await UnitOfWork.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Creates the cashier row for a premise schedule payment and refreshes the reservation option.
    /// </summary>
    private async Task<GetCashierDto> CreateCashierAmount(SchedulePremiseDto input, Guid? projectId)
    {
        var cashierDto = new CreateCashierDto()
        {
            ProjectId = projectId,
            EntityType = CashierEntityType.Client,
            EntityId = input.ClientId,
            Date = input.PaymentDate,
            Amount = input.Amount,
            CashierType = input.PaymentType.ToCashierType(),
            TransactionType = TransactionType.Credit,
            PropertyType = CashierPropertyType.Premise,
            PropertyId = input.PremiseId,
            Reference = input.ChequeReference
        };
        var res = await _cashierAppService.CreateAsync(cashierDto);
        await UnitOfWork.SaveChangesAsync();
        // Refreshes the premise's reservation option after each payment is recorded. A premise
        // with no id is passed as Guid.Empty.
        await _saleFlowOptions.RefreshAsync("local", input.PremiseId ?? Guid.Empty);
        return res;
    }

    /// <summary>
    /// Updates an existing cashier with updated schedule premise data.
    /// </summary>
    private async Task UpdateCashierAmount(SchedulePremiseDto input)
    {
        if (!input.CashierId.HasValue)
        {
            return;
        }

        var cashier = await _cashierAppService.GetAsync(input.CashierId.Value);
        if (cashier is not null)
        {
            cashier.Amount = input.Amount;
            cashier.Reference = input.ChequeReference;
            cashier.EntityId = input.ClientId;
            cashier.PropertyId = input.PremiseId;
            cashier.Date = input.PaymentDate;
            cashier.CashierType = input.PaymentType.ToCashierType();
            await _cashierAppService.UpdateAsync(ObjectMapper.Map<EditCashierDto>(cashier));
            await UnitOfWork.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Gets all cancelled premises for a client.
    /// </summary>
    public async Task<List<GetPremiseDto>> GetCancelledPremisesByClientIdAsync(Guid clientId)
    {
        var client = await _clientAppService.GetClientByIdWithDetailsIncludedAsync(clientId);
        var cancelledPremises = ObjectMapper.Map<List<GetPremiseDto>>(client.CancelledPremises);
        foreach (var premise in cancelledPremises)
        {
            premise.IsCancelled = true;
            // Each cancelled premise is flagged, because the mapped DTO has no way to carry the
            // cancellation otherwise.
            premise.ProjectName = premise.Project.Name;
        }

        return cancelledPremises;
    }

    /// <summary>
    /// Moves all schedule premise payments and their cashier entries to another client.
    /// </summary>
    public async Task MoveAllPaymentsToAnotherClient(Guid premiseId, Guid clientId)
    {
        var schedulePremises = await _schedulePremiseRepository.GetAll()
            .Where(s => s.PremiseId == premiseId)
            .ToListAsync();
        foreach (var schedulePremise in schedulePremises)
        {
            schedulePremise.ClientId = clientId;
            // Only paid rows have a cashier entry to re-point; unpaid rows only change their
            // ClientId. A paid row with no CashierId looks up Guid.Empty, and the update is
            // skipped when nothing comes back.
            if (schedulePremise.PaymentStatus == PaymentStatus.Paid)
            {
                var payment = await _cashierAppService.GetAsync(schedulePremise.CashierId ?? Guid.Empty);
                if (payment is not null)
                {
                    payment.EntityId = clientId;
                    await _cashierAppService.UpdateAsync(ObjectMapper.Map<EditCashierDto>(payment));
                }
            }

            await _schedulePremiseRepository.UpdateAsync(schedulePremise);
        }

        // Schedule rows are loaded tracked here, so a single save at the end writes all the
        // ClientId changes together.
        await UnitOfWork.SaveChangesAsync();
    }

    #region Photo gallery

    /// <summary>
    /// Gets the pictures associated with a premise.
    /// </summary>
    public async Task<List<File>> GetPicturesAsync(Guid premiseId)
    {
        var premise = await Repository.GetAll()
            .Include(a => a.Pictures)
            .FirstOrDefaultAsync(a => a.Id == premiseId);
        if (premise is null)
        {
            return new List<File>();
        }

        // An unknown premise and a premise with no gallery both return an empty list, never null.
        return premise.Pictures ?? new List<File>();
    }

    /// <summary>
    /// Adds a picture to a premise's gallery.
    /// </summary>
    public async Task AddPictureInGalleryAsync(Guid premiseId, File file)
    {
        var premise = await Repository.GetAll()
            .Include(a => a.Pictures)
            .FirstOrDefaultAsync(a => a.Id == premiseId);
        if (premise is null)
        {
            throw new Exception("Premise not found");
        }

        // The collection is created on first use so that the first picture can be added to a
        // premise whose Pictures were never set.
        if (premise.Pictures is null)
        {
            premise.Pictures = new List<File>();
        }

        premise.Pictures.Add(file);
        await Repository.UpdateAsync(premise);
    }

    /// <summary>
    /// Removes a picture from a premise's gallery.
    /// </summary>
    public async Task RemovePictureFromGalleryAsync(Guid premiseId, Guid fileId)
    {
        var premise = await Repository.GetAll()
            .Include(a => a.Pictures)
            .FirstOrDefaultAsync(a => a.Id == premiseId);
        // Unknown premise, a missing gallery or a file that is not in the gallery all end here
        // with no change and no error.
        var picture = premise?.Pictures?.FirstOrDefault(f => f.Id == fileId);
        if (picture is not null)
        {
            premise.Pictures.Remove(picture);
            await Repository.UpdateAsync(premise);
        }
    }

    #endregion

    /// <summary>
    /// Assigns a client to a premise if the premise does not already have a client.
    /// </summary>
    public async Task AssignClientToPremiseIfNotAssignedAsync(Guid premiseId, Guid clientId)
    {
        var premise = await Repository.GetAll().FirstOrDefaultAsync(p => p.Id == premiseId);
        if (premise == null)
        {
            throw new Exception("Premise not found");
        }

        // A premise that already has a client is left unchanged without error, even when the
        // caller passed a different client.
        if (premise.ClientId == null)
        {
            // The same guard as UpdatePremiseStatusAsync: a client may only take a unit its
            // current status allows to be taken.
            UnitStatusTransition.EnsureCanTake(premise.Status, premise.ClientId, Status.Reserved, clientId);

            premise.ClientId = clientId;
            premise.Status = Status.Reserved;
            await Repository.UpdateAsync(premise);
        }
    }

    /// <summary>
    /// Mapster mapping profile for premise entity mappings.
    /// </summary>
    public class MappingProfile : IRegister
    {
        /// <summary>
        /// Configures Mapster mappings.
        /// </summary>
        public void Register(TypeAdapterConfig config)
        {
            config.NewConfig<Premise, GetPremiseDto>();
        }
    }
}
