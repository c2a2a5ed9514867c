/*
 * Manages an apartment's payment schedule rows and keeps the cash entries they point to in step. A
 * Paid row is tied to a cash entry that is created or edited through the cashier service, while a
 * Pending row carries its own due date, amount and reference. Writes go through the schedule
 * repository and are saved through the unit of work. Creating a cash entry also saves and
 * refreshes the apartment's reservation options, and each create or update ends by recalculating
 * the client's payment statistics.
 */
using CytaVex;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Projects.ScheduleAppartments.Dtos;
using Mapster;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Chantier;

namespace CytaVex.Projects.ScheduleAppartments
{
    /// <summary>
    /// CRUD service for schedule rows with Guid keys, using the same DTO type for reads, creates
    /// and updates.
    /// </summary>
    public class ScheduleApartmentAppService : CrudAppServiceBase<ScheduleApartment, ScheduleApartmentDto, Guid, ScheduleApartmentDto, ScheduleApartmentDto>, IScheduleApartmentAppService
    {
        private readonly ICashierAppService _cashierAppService;
        private readonly IRepository<Cashier, Guid> _cashierRepository;
        private readonly IClientStatsAppService _clientStatsAppService;
        /// <summary>
        /// Holds the same repository object that is handed to the base constructor; some methods
        /// use this field and others the inherited Repository property.
        /// </summary>
        private readonly IRepository<ScheduleApartment, Guid> _repository;
        private readonly IRepository<CashierName, Guid> _cachierNameRepository;
        private readonly IRepository<CytaVex.Chantier.ConstructionMilestone, Guid> _milestones;
        private readonly IReservationOptionService _reservationOptions;
        public ScheduleApartmentAppService(IRepository<ScheduleApartment, Guid> clientStatsRepository, ICashierAppService cashierAppService, IClientStatsAppService clientStatsAppService, IRepository<Cashier, Guid> cashierRepository, IRepository<CashierName, Guid> cachierNameRepository, IRepository<CytaVex.Chantier.ConstructionMilestone, Guid> milestones, IReservationOptionService reservationOptions, IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany) : base(clientStatsRepository, unitOfWork, currentUser, currentCompany)
        {
            _repository = clientStatsRepository;
            _cashierAppService = cashierAppService;
            _clientStatsAppService = clientStatsAppService;
            _cashierRepository = cashierRepository;
            _cachierNameRepository = cachierNameRepository;
            _milestones = milestones;
            _reservationOptions = reservationOptions;
        }

        /// <summary>
        /// Returns only rows flagged IsLatestSchedule for the apartment, read untracked with their
        /// apartment and cash entry. Milestone names are fetched in a second query.
        /// </summary>
        public async Task<List<ScheduleApartmentDto>> GetScheduleApartmentListByApartmentIdAsync(Guid appartmentId)
        {
            var schedules = await _repository.GetAll()
                .AsNoTracking()
                .Include(s => s.Apartment)
                .Include(s => s.Cashier)
                .Where(s => s.ApartmentId == appartmentId && s.IsLatestSchedule)
                .ToListAsync();

            // Résout le libellé de jalon en un seul aller-retour
            var milestoneIds = schedules
                .Where(s => s.MilestoneId != null)
                .Select(s => s.MilestoneId!.Value)
                .Distinct()
                .ToList();

            // When no row has a milestone, the milestone query is skipped and an empty map is
            // used, so the name lookup below yields null.
            var milestoneNames = milestoneIds.Count == 0
                ? new Dictionary<Guid, string>()
                : await _milestones.GetAll()
                    .AsNoTracking()
                    .Where(m => milestoneIds.Contains(m.Id))
                    .ToDictionaryAsync(m => m.Id, m => m.Name);

            // Amount and PaymentDate come from the linked cash entry, falling back to 0 and today
            // when there is none. Paid rows sort by payment date and other rows by pending date,
            // with undated rows last. Example: a row paid on the 5th, a pending row due on the 3rd
            // and an undated pending row sort as the 3rd, then the 5th, then the undated row.
            return schedules
                .Select(s => new ScheduleApartmentDto()
                {
                    IsLatestSchedule = s.IsLatestSchedule,
                    Amount = s.Cashier?.Amount ?? 0,
                    AppartmentId = appartmentId,
                    ClientId = s.ClientId,
                    TotalAmountOfAppartment = UnitPricing.Agreed(s.Apartment.Amount, s.Apartment.Size, s.Apartment.Price),
                    PaymentStatus = s.PaymentStatus,
                    PaymentType = s.PaymentType,
                    PaymentDate = s.Cashier?.Date ?? DateTime.Today,
                    ChequeReference = s.Cashier?.Reference,
                    PendingAmount = s.PendingAmount,
                    PendingPaymentDate = s.PendingPaymentDate,
                    PendingReference = s.PendingReference,
                    Id = s.Id,
                    Percentage = s.Percentage,
                    IsCreate = false,
                    CashierId = s.CashierId,
                    Origin = s.Origin,
                    MilestoneId = s.MilestoneId,
                    PaymentTermDays = s.PaymentTermDays,
                    MilestoneName = s.MilestoneId != null
                        ? milestoneNames.GetValueOrDefault(s.MilestoneId.Value)
                        : null
                })
                .OrderBy(dto => dto.PaymentStatus == PaymentStatus.Paid
                                ? dto.PaymentDate
                                : dto.PendingPaymentDate ?? DateTime.MaxValue)
                .ToList();
        }
        /// <summary>
        /// Reads the row untracked and hard-deletes it if it exists. Changes are saved and true is
        /// returned even when no row matches the Id.
        /// </summary>
        public async Task<bool> HardDeleteScheduleAmountById(Guid Id)
        {
            var schedule = await _repository.GetAll().AsNoTracking()
                .Where(s => s.Id == Id)
                .FirstOrDefaultAsync();

            if (schedule != null)
            {
                await _repository.HardDeleteAsync(schedule);
            }

            await UnitOfWork.SaveChangesAsync();
            return true;
        }
        /// <summary>
        /// Clears the latest flag on the apartment's current rows. The rows are read tracked, so
        /// saving persists the change without an update call. Returns true even when no row
        /// matched.
        /// </summary>
        public async Task<bool> UpdateIsLatestStatusByAppartmentID(Guid appartmentId)
        {
            var scheduleAppartment = await _repository.GetAll().Where(s => s.ApartmentId == appartmentId && s.IsLatestSchedule).ToListAsync();
            foreach (var item in scheduleAppartment)
            {
                item.IsLatestSchedule = false;
            }
            await UnitOfWork.SaveChangesAsync();
            return true;
        }

        public async Task<List<ScheduleApartment>> GetScheduleApartmentsByDateAsync(DateTime date)
        {
            // Dropping the time part lets the filter below match any pending date on the same
            // calendar day.
            var day = date.Date;

            // filter schedules whose pending payment date is the given day and status is Pending
            var scheduleAppartments = await Repository.GetAll()
                .Include(x => x.Client)
                .Include(x => x.Cashier)
                .Include(x => x.Apartment)
                .Where(x => x.PaymentStatus == (int)PaymentStatus.Pending
                            && x.PendingPaymentDate != null
                            && x.PendingPaymentDate.Value.Date == day)
                .ToListAsync();

            return scheduleAppartments;
        }

        /// <summary>
        /// schedules stays an unexecuted query: Any runs one database call and the loop runs
        /// another. An apartment with no rows counts as success.
        /// </summary>
        public async Task<bool> DeleteAllSchedulesByApartmentId(Guid id)
        {
            var schedules = Repository.GetAll()
                .Where(sa => sa.ApartmentId == id);

            if (!schedules.Any())
                return true; // Nothing to delete — not an error

            // Any exception from a delete or from the save is swallowed and reported as false.
            try
            {
                foreach (var schedule in schedules)
                {
                    await Repository.DeleteAsync(schedule);
                }

                await UnitOfWork.SaveChangesAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Create path: a Paid input first gets a new cash entry whose Id is linked to the new row.
        /// Update path: the cash entry is created or edited depending on whether the status
        /// changed, and the row is overwritten from the input. Both paths then recalculate the
        /// client's payment figures.
        /// </summary>
        public async Task<bool> CreateOrUpdateScheduleAppartmentAsync(ScheduleApartmentDto input, Guid? projectId)
        {
            if (input.IsCreate)
            {
                Guid? cachierId = null;

                // Only Paid creates a cash entry; a Pending or other status leaves CashierId null.
                if (input.PaymentStatus == PaymentStatus.Paid )
                {
                    var createdCashier = await CreateCashierAmount(input, projectId);
                    cachierId = createdCashier.Id;
                }

                var schedule = new ScheduleApartment()
                {
                    IsLatestSchedule = true,
                    ApartmentId = input.AppartmentId,
                    ClientId = input.ClientId,
                    PaymentStatus = input.PaymentStatus,
                    PaymentType = input.PaymentType,
                    Percentage = input.Percentage,
                    CashierId = cachierId,
                    Origin = input.Origin,
                };
                // Pending details are copied only for Pending, so other statuses keep the entity's
                // defaults.
                if (input.PaymentStatus == PaymentStatus.Pending)
                {
                    schedule.PendingPaymentDate = input.PendingPaymentDate;
                    schedule.PendingAmount = input.PendingAmount;
                    schedule.PendingReference = input.PendingReference;
                }
                var created = await _repository.InsertAsync(schedule);
                // Copies the new row's key back to the caller's DTO.
                input.Id = created.Id;
                await UnitOfWork.SaveChangesAsync();
            }
            else
            {
                // This read is tracked: the project statistics refresh of a new cash entry loads
                // this row in the same context, and both then share this one instance, which is
                // updated below. If the Id is not found, this is null and the next line throws.
                var oldShedule = await _repository.GetAll().Where(s => s.Id == input.Id).FirstOrDefaultAsync();
                // Trace: Pending to Paid creates a cash entry. Paid to Paid edits the linked
                // entry. Paid to Pending touches no cash entry, and the row keeps whatever
                // CashierId the input carries.
                if (oldShedule.PaymentStatus != input.PaymentStatus)
                {
                    if (input.PaymentStatus == PaymentStatus.Paid)
                    {
                        var createdCashier = await CreateCashierAmount(input, projectId);
                        input.CashierId = createdCashier.Id;
                    }

                }
                else
                {
                    if (input.PaymentStatus == PaymentStatus.Paid)
                    {
                        await UpdateCashierAmount(input);
                    }
                }
                // Backstop for Paid input with no linked entry, for example Paid to Paid with a
                // null CashierId, where UpdateCashierAmount returns early. After a status change
                // to Paid, CashierId is already set, so this is skipped.
                if (!input.CashierId.HasValue && input.PaymentStatus == PaymentStatus.Paid)
                {
                    var createdCashier = await CreateCashierAmount(input, projectId);
                    input.CashierId = createdCashier.Id;
                }

                // The loaded row takes its values from the input, and IsLatestSchedule is forced
                // back to true. Pending fields are set only for Pending, so for other statuses they
                // are saved as their defaults.
                ScheduleApartment updateSchedule = oldShedule;
                updateSchedule.ClientId = input.ClientId;
                updateSchedule.ApartmentId = input.AppartmentId;
                updateSchedule.Percentage = input.Percentage;
                updateSchedule.IsLatestSchedule = true;
                updateSchedule.PaymentStatus = input.PaymentStatus;
                updateSchedule.PaymentType = input.PaymentType;
                updateSchedule.CashierId = input.CashierId;
                updateSchedule.Origin = input.Origin;
                var pending = input.PaymentStatus == PaymentStatus.Pending;
                updateSchedule.PendingPaymentDate = pending ? input.PendingPaymentDate : null;
                updateSchedule.PendingAmount = pending ? input.PendingAmount : null;
                updateSchedule.PendingReference = pending ? input.PendingReference : null;

                // The row is the tracked instance loaded above, so the update and save persist
                // these assignments.
                await _repository.UpdateAsync(updateSchedule);
                await UnitOfWork.SaveChangesAsync();
            }
            // Runs after both paths, using the input's client rather than the row's previous
            // client.
            await _clientStatsAppService.CalculatePayment(input.ClientId);
            return true;
        }

        /// <summary>
        /// Builds an income cash entry for the client on this apartment. It saves that entry and
        /// then refreshes the apartment's reservation options, returning the created entry so its
        /// Id can be linked to the schedule.
        /// </summary>
        private async Task<GetCashierDto> CreateCashierAmount(ScheduleApartmentDto input, Guid? projectId)
        {
            // Uses the cashier name marked as default. If none is marked, CashierNameId is left
            // null.
            var cashierName = await _cachierNameRepository.FirstOrDefaultAsync(x => x.IsDefault);
            CreateCashierDto cashier = new CreateCashierDto
            {
                ProjectId = projectId,
                EntityType = CashierEntityType.Client,
                EntityId = input.ClientId,
                Date = input.PaymentDate,
                Amount = input.Amount,
                CashierType = PaymentMeans.ToCashierType(input.PaymentType),
                TransactionType = TransactionType.Income,
                PropertyType = CashierPropertyType.Apartment,
                PropertyId = input.AppartmentId,
                Reference = input.ChequeReference,
                CashierNameId = cashierName?.Id
            };
            GetCashierDto created = await _cashierAppService.CreateAsync(cashier);
            await UnitOfWork.SaveChangesAsync();
            // Runs after the save, so the new cash entry is already persisted when the refresh
            // runs. A null apartment Id is passed as Guid.Empty.
            await _reservationOptions.RefreshAsync("apartment", input.AppartmentId ?? Guid.Empty);
            return created;
        }

        /// <summary>
        /// Copies amount, reference, client, apartment, date and payment type from the input onto
        /// the linked cash entry and saves. A missing CashierId, or an entry the cashier service
        /// does not return, leaves everything unchanged.
        /// </summary>
        private async Task UpdateCashierAmount(ScheduleApartmentDto input)
        {
            if (!input.CashierId.HasValue)
                return;

            var cashier = await _cashierAppService.GetAsync(input.CashierId.Value);

            if (cashier != null)
            {
                cashier.Amount = input.Amount;
                cashier.Reference = input.ChequeReference;
                cashier.EntityId = input.ClientId;
                cashier.PropertyId = input.AppartmentId;
                cashier.Date = input.PaymentDate;
                cashier.CashierType = PaymentMeans.ToCashierType(input.PaymentType);
                // The fetched read DTO is mapped to the edit DTO expected by the cashier service's
                // update.
                await _cashierAppService.UpdateAsync(ObjectMapper.Map<EditCashierDto>(cashier));

                await UnitOfWork.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Moves every schedule row of the source apartment, whether latest or not, to the target
        /// apartment, with a single save at the end. Linked cash entries keep their PropertyId.
        /// </summary>
        public async Task MoveAllScheduleApartmentsToAnotherApartment(Guid sourceApartmentId, Guid targetApartmentId)
        {
            var scheduleApartments = await _repository.GetAll()
                .Where(s => s.ApartmentId == sourceApartmentId)
                .ToListAsync();

            foreach (var scheduleApartment in scheduleApartments)
            {
                scheduleApartment.ApartmentId = targetApartmentId; // Update to new apartment
                await _repository.UpdateAsync(scheduleApartment);
            }

            await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Reassigns every schedule row of the apartment to the new client and saves everything
        /// once at the end.
        /// </summary>
        public async Task MoveAllPaymentsToAnotherClient(Guid apartmentId, Guid clientId)
        {
            var scheduleApartments = await _repository.GetAll()
                .Where(s => s.ApartmentId == apartmentId)
                .ToListAsync();

            foreach (var scheduleApartment in scheduleApartments)
            {
                scheduleApartment.ClientId = clientId;

                // Each Paid row costs one extra query to load its cash entry. A row with no
                // CashierId matches no entry and is skipped.
                if(scheduleApartment.PaymentStatus == PaymentStatus.Paid) // Paid means a cashier entry exists
                {
                    // also update cashier
                    var cashier = await _cashierRepository.GetAll().FirstOrDefaultAsync(c => c.Id == scheduleApartment.CashierId);
                    if (cashier != null)
                    {
                        // Points the cash entry at the new client so it follows the schedule row.
                        cashier.EntityId = clientId;
                        await _cashierRepository.UpdateAsync(cashier);
                    }
                }
               
                await _repository.UpdateAsync(scheduleApartment);
            }
            await UnitOfWork.SaveChangesAsync();

        }
    }
}
