/*
 * Manages parking spaces within a project: read queries, sale status and buyer changes,
 * cancellation with refund, payment schedules tied to cashier ledger entries, and a picture
 * gallery. Status changes pass through UnitStatusTransition.EnsureCanTake, and the paid sale path
 * is also checked and notified through the unit sale flow service. A schedule marked Paid gets an
 * Income ledger entry whose id is stored on the schedule as CashierId. A cancellation writes one
 * Expense entry instead. Writes go through the injected repositories and the shared UnitOfWork,
 * though only some methods call SaveChangesAsync themselves.
 */
using System.Security.Claims;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Clients;
using CytaVex.Enums;
using CytaVex.Files;
using CytaVex.Projects.Parkings.Dtos;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Projects.Parkings
{
    /// <summary>
    /// Extends the generic CRUD base for Parking and overrides only UpdateAsync, which adds a
    /// status transition check.
    /// </summary>
    public class ParkingAppService : CrudAppServiceBase<Parking, GetParkingDto, Guid, CreateParkingDto, EditParkingDto>, IParkingAppService
    {
        private readonly ICashierAppService _cashierAppService;
        private readonly IClientAppService _clientAppService;
        private readonly IRepository<ScheduleParking, Guid> _scheduleParkingRepository;
        private readonly IRepository<Project, Guid> _projects;
        /// <summary>
        /// Consulted before a sale status change and notified when a space first becomes Reserved
        /// or Solid.
        /// </summary>
        private readonly IUnitSaleFlowService _saleFlow;
        /// <summary>
        /// Refreshed after each Income ledger entry is created from a schedule, keyed by the text
        /// "parking" and the space id.
        /// </summary>
        private readonly IReservationOptionService _saleFlowOptions;
        public ParkingAppService(
            IRepository<Parking, Guid> repository,
            ICashierAppService cashierAppService, IClientAppService clientAppService,
            IRepository<ScheduleParking, Guid> scheduleParkingRepository,
            IRepository<Project, Guid> projects,
            IUnitSaleFlowService saleFlow,
            IReservationOptionService saleFlowOptions,
            IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany) : base(repository, unitOfWork, currentUser, currentCompany)
        {
            _cashierAppService = cashierAppService;
            _scheduleParkingRepository = scheduleParkingRepository;
            _projects = projects;
            _saleFlow = saleFlow;
            _saleFlowOptions = saleFlowOptions;
            _clientAppService = clientAppService;
        }
        public async Task<List<GetParkingDto>> GetParkingByProjectIdAsync(Guid projectId)
        {
            // Read-only load of every space in the project, with each schedule's linked cashier
            // entry, the client and the project.
            var data = await Repository.GetAll().AsNoTracking().Include(s => s.ScheduleParkings).ThenInclude(s => s.Cashier).Include(p => p.Client).Include(p => p.Project).Where(s => s.ProjectId == projectId).ToListAsync();
            return ObjectMapper.Map<List<GetParkingDto>>(data);
        }

        public async Task<List<GetParkingDto>> GetParkingsByProjectWithClientAttachedOrUnAttachedAsync(Guid projectId, Guid clientId)
        {
            // Returns spaces of the project that either have no client or already belong to the
            // given client. Nothing is included, so navigation data is not loaded.
            var data = await Repository.GetAll().AsNoTracking().Where(s => s.ProjectId == projectId).Where(s => s.ClientId == clientId || s.ClientId == null).ToListAsync();
            return ObjectMapper.Map<List<GetParkingDto>>(data);
        }
        public async Task<List<GetParkingDto>> GetSolidParkingByProjectIdAsync(Guid projectId)
        {
            // Only spaces in the Solid status. Unlike the other project query, Project is not
            // included here.
            var data = await Repository.GetAll().AsNoTracking().Include(s => s.ScheduleParkings).
                ThenInclude(s => s.Cashier).Include(p => p.Client).Where(s => s.ProjectId == projectId
            && s.Status == Status.Solid).ToListAsync();
            return ObjectMapper.Map<List<GetParkingDto>>(data);
        }
        public async Task<List<GetParkingDto>> GetParkingByClientIdAsync(Guid clientId)
        {
            var parkings = await Repository.GetAll().AsNoTracking().Include(s => s.ScheduleParkings).ThenInclude(s => s.Cashier).Include(p => p.Client).Include(p => p.Project).Where(s => s.ClientId == clientId).ToListAsync();
            var mappedParkings = ObjectMapper.Map<List<GetParkingDto>>(parkings).
                Select(p=> 
                { 
                    // Relies on the Include of Project above to have filled the mapped Project
                    // before its name is copied to ProjectName.
                    p.ProjectName = p.Project.Name;
                    return p;
                }).ToList();
            return mappedParkings;
        }
        public async Task<GetParkingDto> GetParkingByIdAsync(Guid Id)
        {
            // When the id is unknown, FirstOrDefaultAsync yields null and that null is handed to
            // the mapper.
            var parking = await Repository.GetAll().AsNoTracking().Include(s => s.ScheduleParkings).ThenInclude(s => s.Cashier)
                .Include(p => p.Client).Where(s => s.Id == Id).
                FirstOrDefaultAsync();
            return ObjectMapper.Map<GetParkingDto>(parking);
        }
        public async Task<bool> CancelParkingAsync(GetParkingDto input)
        {
            var parking = await Repository.GetAll().FirstOrDefaultAsync(s => s.Id == input.Id);
            // Payments, client and project are captured before the fields are cleared below,
            // because the refund entry needs the old values.
            var refundedAmount = parking.Payments;
            var refundedClientId = parking.ClientId;
            var parkingProjectId = parking.ProjectId;
            parking.Payments = null;
            parking.PaymentType = null;
            parking.Status = Status.Available;
            parking.ClientId = null;
            // The space goes back to Available with no buyer, payment amount or payment type; its
            // schedules are not touched here.
            await Repository.UpdateAsync(parking);
            // The client's record keeps the space among his cancelled units.
            if (refundedClientId is { } clientId)
                await _clientAppService.AddParkingToCancelledAsync(clientId, parking.Id);

            // The refund is a single Expense entry for the whole Payments amount, dated now and
            // tagged to the former buyer (as a client) and this space.
            var cashierInput = new CreateCashierDto()
            {
                ProjectId = parkingProjectId,
                PropertyType = CashierPropertyType.Parking,
                PropertyId = parking.Id,
                Date = DateTime.Now,
                EntityType = CashierEntityType.Client,
                EntityId = refundedClientId,
                Amount = refundedAmount,
                TransactionType = TransactionType.Expense,
                CashierType = CashierType.Refund
            };
            await _cashierAppService.CreateAsync(cashierInput);
            return true;
        }
        public async Task<bool> RemovedClientParkingByClientIdAsync(Guid clientId)
        {
            // Untracked load, then each space is updated one at a time. Status becomes None rather
            // than Available, and unlike CancelParkingAsync no refund entry is written and the
            // client record is not told.
            var parkings = await Repository.GetAll().AsNoTracking().Where(s => s.ClientId == clientId).ToListAsync();
            foreach (var parking in parkings)
            {
                parking.ClientId = null;
                parking.Status = Status.None;
                await Repository.UpdateAsync(parking);
            }
            return true;
        }
        public async Task<bool> RemovedParkingByProjectId(Guid projectId)
        {
            // Hard-deletes every space of the project one by one; nothing here removes their
            // schedules or ledger entries.
            var parkings = await Repository.GetAll().Where(s => s.ProjectId == projectId).ToListAsync();
            foreach (var parking in parkings)
            {
                await Repository.HardDeleteAsync(parking);
            }
            return true;
        }
        public void RemoveRange(List<EditParkingDto> parking)
        {
            foreach (var p in parking)
            {
                // Deletes through a stub entity that carries only the Id, and blocks the calling
                // thread until each delete completes.
                Repository.HardDeleteAsync(new Parking() { Id = p.Id }).GetAwaiter().GetResult();
            }
        }
        public override async Task UpdateAsync(EditParkingDto input)
        {
            // Only Status and ClientId of the stored row are read, which is enough to validate the
            // transition before the base update writes the rest.
            var existingParking = await Repository.GetAll().AsNoTracking()
                .Where(unit => unit.Id == input.Id)
                .Select(unit => new { unit.Status, unit.ClientId })
                .FirstOrDefaultAsync();

            // When no stored row has this id, the check is skipped and the base update runs as is.
            if (existingParking != null)
            {
                UnitStatusTransition.EnsureCanTake(
                    existingParking.Status, existingParking.ClientId,
                    input.Status, input.ClientId);
            }

            await base.UpdateAsync(input);
        }
        public async Task UpdateParkingStatusAsync(Guid id, Guid clientId, PaymentType paymentType, Status status, decimal? negotiatedAmount = null)
        {
            // The sale-flow check gets the stored status and the requested one before anything on
            // the entity changes.
            var parking = await Repository.GetAsync(id);
            await _saleFlow.EnsureSaleAllowedAsync(parking.ProjectId, id, parking.Status, status);
            // A zero, negative or absent negotiated amount leaves ReferencePrice, TotalPrice and
            // NegociationPercentage untouched.
            if (negotiatedAmount.HasValue && negotiatedAmount.Value > 0)
            {
                // The reference price is derived from the stored value and the project's per-space
                // grid price. The negotiated amount then becomes the total, and the discount is
                // computed against that reference.
                parking.ReferencePrice = UnitPricing.Reference(parking.ReferencePrice,
                    UnitPricing.ReferenceByUnit(await GridPricePerSpaceAsync(parking.ProjectId)));
                parking.TotalPrice = negotiatedAmount.Value;
                parking.NegociationPercentage = UnitPricing.Discount(parking.ReferencePrice, negotiatedAmount.Value);
            }
            // Captured before Status is overwritten. For example, Available to Reserved notifies
            // the sale flow, but Reserved to Solid does not, because the space was already
            // committed.
            var wasCommitted = parking.Status is Status.Reserved or Status.Solid;
            UnitStatusTransition.EnsureCanTake(parking.Status, parking.ClientId, status, clientId);
            parking.Status = status;
            parking.ClientId = clientId;
            parking.PaymentType = paymentType;
            await Repository.UpdateAsync(parking);
            // The save runs before the sale-flow notification, so the new status and client are
            // written first.
            await UnitOfWork.SaveChangesAsync();
            if (!wasCommitted)
                await _saleFlow.OnUnitCommittedAsync(PropertyKind.Parking, id, parking.Name ?? string.Empty, clientId, status, parking.TotalPrice ?? 0);
        }

        public async Task<decimal?> GetReferencePriceAsync(Guid parkingId)
        {
            // Returns null for an unknown id. Otherwise it applies the same reference price
            // derivation that UpdateParkingStatusAsync uses for a negotiated sale.
            var parking = await Repository.GetAll().AsNoTracking().FirstOrDefaultAsync(candidate => candidate.Id == parkingId);
            if (parking is null)
                return null;
            return UnitPricing.Reference(parking.ReferencePrice,
                UnitPricing.ReferenceByUnit(await GridPricePerSpaceAsync(parking.ProjectId)));
        }

        private async Task<decimal?> GridPricePerSpaceAsync(Guid projectId)
        {
            var project = await _projects.GetAll().AsNoTracking().FirstOrDefaultAsync(project => project.Id == projectId);
            // Null when the project is not found or has no per-space grid price.
            return project?.ReferencePriceByParking;
        }
        public async Task<List<ScheduleParkingDto>> GetScheduleParkingListAsync(Guid parkingId)
        {
            // Read-only load of one space's schedules, with the client and the linked ledger
            // entry.
            var scheduleParkings = await _scheduleParkingRepository.GetAll().AsNoTracking().Where(s => s.ParkingId == parkingId).Include(s => s.Client).Include(c=>c.Cashier).ToListAsync();
            return ObjectMapper.Map<List<ScheduleParkingDto>>(scheduleParkings).
                Select(s => { 
                    // A schedule with no cashier keeps its own planned date and amount; otherwise
                    // the shown date and amount come from the ledger.
                    s.PaymentDate = s.Cashier?.Date ?? s.PaymentDate;
                    s.Amount = s.Cashier?.Amount ?? s.Amount;
                    return s; }).ToList();
        }
        public async Task<ScheduleParkingDto> CreateScheduleParkingAsync(ScheduleParkingDto input, Guid projectId)
        {
            // A schedule created as Paid first gets its Income ledger entry, and the entry's id is
            // stored so the schedule links to it.
            if (input.PaymentStatus == PaymentStatus.Paid)
            {
                var savedCashierAmount = await CreateCashierAmount(input,projectId);
                input.CashierId = savedCashierAmount.Id;
            }
            // Cleared so the schedule is linked to its entry only through CashierId, and the
            // mapped navigation is not written with it.
            input.Cashier = null;
            var scheduleParking = await _scheduleParkingRepository.InsertAsync(ObjectMapper.Map<ScheduleParking>(input));
            await UnitOfWork.SaveChangesAsync();
            return ObjectMapper.Map<ScheduleParkingDto>(scheduleParking);
        }
        public async Task<ScheduleParkingDto> UpdateScheduleParkingAsync(ScheduleParkingDto input, Guid? projectId)
        {
            // Compares the stored payment status with the incoming one. A change to Paid creates
            // an entry, and Paid staying Paid updates the linked entry. A change away from Paid
            // leaves any existing entry untouched.
            var scheduleParking = await _scheduleParkingRepository.GetAll().AsNoTracking().FirstOrDefaultAsync(s => s.Id == input.Id);
            if (scheduleParking.PaymentStatus != input.PaymentStatus)
            {
                if (input.PaymentStatus == PaymentStatus.Paid)
                {
                    var savedCashierAmount = await CreateCashierAmount(input,projectId);
                    input.CashierId = savedCashierAmount.Id;
                }
            }
            else if (input.PaymentStatus == PaymentStatus.Paid)
            {
                await UpdateCashierAmount(input);
            }

            // Catches a Paid schedule that still has no entry. For example, if it was stored as
            // Paid with no CashierId, UpdateCashierAmount returns early and a new entry is created
            // here.
            if (!input.CashierId.HasValue && input.PaymentStatus == PaymentStatus.Paid)
            {
                var savedCashierAmount = await CreateCashierAmount(input,projectId);
                input.CashierId = savedCashierAmount.Id;
            }
            var dataToUpdate = ObjectMapper.Map<ScheduleParking>(input);
            // Cleared for the same reason as on create: only CashierId should link the entry.
            dataToUpdate.Cashier = null;
            var updateScheduleParking = await _scheduleParkingRepository.UpdateAsync(dataToUpdate);
            await UnitOfWork.SaveChangesAsync();
            return ObjectMapper.Map<ScheduleParkingDto>(updateScheduleParking);
        }

        public async Task<bool> DeleteScheduleParkingAsync(Guid scheduleParkingId)
        {
            await _scheduleParkingRepository.DeleteAsync(scheduleParkingId);
            await UnitOfWork.SaveChangesAsync();
            return true;
        }
        public async Task<bool> DeleteAllSchedulesByParkingId(Guid parkingId)
        {
            // Deletes by predicate every schedule of the space; their ledger entries are left in
            // place.
            await _scheduleParkingRepository.DeleteAsync(s => s.ParkingId == parkingId);
            await UnitOfWork.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Builds an Income entry from the schedule: client, payment date, amount, cheque
        /// reference, and a cashier type converted from the payment type. The projectId may be null
        /// when called from an update.
        /// </summary>
        private async Task<GetCashierDto> CreateCashierAmount(ScheduleParkingDto input,Guid? projectId)
        {
            var cashierAmount = new CreateCashierDto()
            {
                ProjectId = projectId,
                EntityType = CashierEntityType.Client,
                EntityId = input.ClientId,
                Date = input.PaymentDate,
                Amount = input.Amount,
                CashierType = PaymentMeans.ToCashierType(input.PaymentType),
                TransactionType = TransactionType.Income,
                PropertyType = CashierPropertyType.Parking,
                PropertyId = input.ParkingId,
                Reference = input.ChequeReference,
            };
            var savedCashierAmount = await _cashierAppService.CreateAsync(cashierAmount);
            await UnitOfWork.SaveChangesAsync();
            // Runs after the entry is saved, so the refreshed reservation options see the new
            // payment.
            await _saleFlowOptions.RefreshAsync("parking", input.ParkingId ?? Guid.Empty);
            return savedCashierAmount;
        }
        private async Task UpdateCashierAmount(ScheduleParkingDto input)
        {
            // A schedule with no linked entry has nothing to update.
            if (!input.CashierId.HasValue)
                return;
            var cashierAmount = await _cashierAppService.GetAsync(input.CashierId.Value);
            if (cashierAmount != null)
            {
                cashierAmount.Amount = input.Amount;
                cashierAmount.Reference = input.ChequeReference;
                cashierAmount.EntityId = input.ClientId;
                cashierAmount.PropertyId = input.ParkingId;
                cashierAmount.Date = input.PaymentDate;
                cashierAmount.CashierType = PaymentMeans.ToCashierType(input.PaymentType);
                // The entry is read as a Get DTO, changed, then mapped to an Edit DTO for the
                // update. If no entry is found, the step is skipped with no error.
                await _cashierAppService.UpdateAsync(ObjectMapper.Map<EditCashierDto>(cashierAmount));
                await UnitOfWork.SaveChangesAsync();
            }
        }
        public async Task<List<GetParkingDto>> GetCancelledParkingsByClientIdAsync(Guid clientId)
        {
            // Cancelled spaces come from the client's own record, the list CancelParkingAsync adds
            // to, not from the Parking table where those spaces may already belong to someone
            // else.
            var client = await _clientAppService.GetClientByIdWithDetailsIncludedAsync(clientId);
            var parkings = ObjectMapper.Map<List<GetParkingDto>>(client.CancelledParkings);

            foreach (var parking in parkings)
            {
               parking.IsCancelled = true;
               parking.ProjectName = parking.Project.Name;
            }
            return parkings;
        }
        public async Task MoveAllPaymentsToAnotherClient(Guid parkingId, Guid clientId)
        {
            // Schedules are loaded tracked and saved once at the end. The space's own ClientId is
            // not changed here.
            var schedules = await _scheduleParkingRepository.GetAll().Where(s => s.ParkingId == parkingId).ToListAsync();
            foreach (var schedule in schedules)
            {
                schedule.ClientId = clientId;
                // For paid schedules, the linked ledger entry is also retagged to the new client,
                // but only when the lookup finds an entry.
                if (schedule.PaymentStatus == PaymentStatus.Paid)
                {
                    var cashier = await _cashierAppService.GetAsync(schedule.CashierId ?? Guid.Empty);
                    if (cashier != null)
                    {
                        cashier.EntityId = clientId;
                        await _cashierAppService.UpdateAsync(ObjectMapper.Map<EditCashierDto>(cashier));
                    }
                }
                await _scheduleParkingRepository.UpdateAsync(schedule);
            }
            await UnitOfWork.SaveChangesAsync();
        }
        public async Task<List<File>> GetPicturesAsync(Guid parkingId)
        {
            // An unknown space or a null collection both give an empty list.
            var parking = await Repository.GetAll().Include(a => a.Pictures).FirstOrDefaultAsync(a => a.Id == parkingId);
            if (parking == null)
            {
                return [];
            }
            return parking.Pictures ?? [];
        }
        public async Task AddPictureInGalleryAsync(Guid parkingId, File file)
        {
            // Unlike the read path, an unknown space throws, and a null collection is created
            // before the file is added.
            var parking = await Repository.GetAll().Include(a => a.Pictures).FirstOrDefaultAsync(a => a.Id == parkingId);
            if (parking == null)
            {
                throw new Exception("Parking not found");
            }
            if (parking.Pictures == null)
            {
                parking.Pictures = [];
            }
            parking.Pictures.Add(file);
            await Repository.UpdateAsync(parking);
        }
        public async Task RemovePictureFromGalleryAsync(Guid parkingId, Guid fileId)
        {
            var parking = await Repository.GetAll().Include(a => a.Pictures).FirstOrDefaultAsync(a => a.Id == parkingId);
            // Does nothing when the space or the file is not found; only the link in the
            // collection is removed.
            var file = parking?.Pictures?.FirstOrDefault(f => f.Id == fileId);
            if (file != null && parking != null)
            {
                parking.Pictures.Remove(file);
                await Repository.UpdateAsync(parking);
            }
        }

        public async Task AssignClientToParkingIfNotAssignedAsync(Guid parkingId, Guid clientId)
        {
            var parking = await Repository.GetAll().FirstOrDefaultAsync(p => p.Id == parkingId);
            if (parking == null)
            {
                throw new Exception("Parking not found");
            }

            // Assigns only when the space has no client. A space already held, even by the same
            // client, is left as it is with no error.
            if (!parking.ClientId.HasValue)
            {
                // The move to Reserved for this client is validated before the space is changed.
                UnitStatusTransition.EnsureCanTake(parking.Status, parking.ClientId, Status.Reserved, clientId);
                parking.ClientId = clientId;
                parking.Status = Status.Reserved;
                await Repository.UpdateAsync(parking);
            }
        }
    }
}
