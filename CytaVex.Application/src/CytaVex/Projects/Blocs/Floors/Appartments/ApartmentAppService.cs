/*
 * Manages apartments (units) in the project, floor and bloc hierarchy, from plain reads and edits
 * through reservation, sale and cancellation. The read methods load units with their navigation
 * data and map them to DTOs, adding a next payment, the paid total and the remaining balance from
 * the schedule rows flagged as latest. UpdateApartmentStatusAsync drives a unit into Reserve or
 * Vendu, and CancelApartmentAsync moves it to Annule. Both then call the quote, deal, interaction,
 * commission, reservation option, cashier and client services in a fixed order.
 * UnitStatusTransition.EnsureCanTake is checked before a unit's status or client is changed, and
 * so are the IFgcmpiService sale checks.
 */
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using Microsoft.EntityFrameworkCore;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Domain;
using CytaVex.Enums;
using Mapster;
using CytaVex.Sales;
using CytaVex.Infrastructure;
using CytaVex.Legal;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;
using CytaVex.Projects.Blocs.Floors.Dtos;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.ScheduleAppartments;
using CytaVex.Projects.ScheduleAppartments.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace CytaVex.Projects.Blocs.Floors.Appartments
{
    /// <summary>
    /// ApartmentAppService
    /// </summary>
    public class ApartmentAppService : CrudAppServiceBase<Apartment, GetApartmentDto, Guid, CreateApartmentDto, EditApartmentDto>, IApartmentAppService
    {

        private readonly ICashierAppService _cashierAppService;
        private readonly IClientAppService _clientAppService;
        private readonly IScheduleApartmentAppService _scheduleApartmentAppService;
        private readonly IQuoteAppService _quotes;
        /// <summary>
        /// Its sale check runs only when a unit first enters Reserve or Vendu, from
        /// UpdateApartmentStatusAsync or AssignClientToApartmentIfNotAssignedAsync.
        /// </summary>
        private readonly IFgcmpiService _fgcmpi;
        private readonly IDealAppService _deals;
        private readonly ICommissionAppService _commissions;
        private readonly IPartyInteractionAppService _interactions;
        private readonly IReservationOptionService _reservationOptions;
        private readonly IUnitBuyerService _unitBuyers;

        /// <summary>
        /// A new unit starts with no ReferencePrice. The negotiation branch of
        /// UpdateApartmentStatusAsync sets it later from the grid or agreed price.
        /// </summary>
        protected override Apartment MapToEntity(CreateApartmentDto createInput)
        {
            var res = base.MapToEntity(createInput);
            res.ReferencePrice = null;
            return res;
        }

        /// <summary>
        /// Grid price per m² of the project the apartment belongs to.
        /// </summary>
        private async Task<decimal?> GridPriceByM2Async(Guid apartmentId)
        {
            // Follows apartment → floor → bloc → project in one projected query. It returns null
            // when the apartment does not exist or the project has no grid price.
            return await Repository.GetAll().AsNoTracking()
                .Where(unit => unit.Id == apartmentId)
                .Select(unit => unit.Floor.Bloc.Project.ReferencePriceByM2)
                .FirstOrDefaultAsync();
        }

        public override async Task UpdateAsync(EditApartmentDto input)
        {
            // Reads only the stored status and client, untracked, so the transition check compares
            // the old values with the requested ones.
            var current = await Repository.GetAll().AsNoTracking()
                .Where(unit => unit.Id == input.Id)
                .Select(unit => new { unit.Status, unit.ClientId })
                .FirstOrDefaultAsync();
            // When no row matches the id, the transition check is skipped and the base update
            // handles the input alone.
            if (current != null)
                UnitStatusTransition.EnsureCanTake(current.Status, current.ClientId, input.Status, input.ClientId);
            await base.UpdateAsync(input);
        }

        public ApartmentAppService(
            IRepository<Apartment, Guid> repository,
            ICashierAppService cashierAppService,
            IClientAppService clientAppService,
            IClientStatsAppService clientStatsAppService,
            IScheduleApartmentAppService scheduleApartmentAppService,
            IQuoteAppService quotes,
            IDealAppService deals,
            ICommissionAppService commissions,
            IPartyInteractionAppService interactions,
            IReservationOptionService reservationOptions,
            IUnitBuyerService unitBuyers,
            IUnitOfWork unitOfWork,
            ICurrentUser currentUser,
            ICurrentCompany currentCompany,
            IFgcmpiService fgcmpi)
            : base(repository, unitOfWork, currentUser, currentCompany)
        {
            _cashierAppService = cashierAppService;
            _clientAppService = clientAppService;
            _scheduleApartmentAppService = scheduleApartmentAppService;
            _quotes = quotes;
            _deals = deals;
            _commissions = commissions;
            _interactions = interactions;
            _reservationOptions = reservationOptions;
            _unitBuyers = unitBuyers;
            _fgcmpi = fgcmpi;
        }

        /// <summary>
        /// Paged search over all units, optionally filtered by a name fragment and by client.
        /// </summary>
        public async Task<PagedResultDto<GetApartmentDto>> GetAllAsync(PagedApartmentResultRequestDto input)
        {
            IQueryable<Apartment> query = Repository.GetAll()
                .AsNoTracking()
                .Include(proj => proj.ApartmentType)
                .Include(proj => proj.ApartmentFacade)
                .Include(proj => proj.Client);
            if (!string.IsNullOrEmpty(input.Keyword))
            {
                query = query.Where(proj =>
                  proj.Name.Contains(input.Keyword));
            }
            if (input.ClientId != null)
            {
                query = query.Where(proj => proj.ClientId == input.ClientId);
            }
            // Counts the filtered rows before paging, so totalCount is the full match count and
            // not the page size.
            var totalCount = query.Count();
            // Ordering by Id after Name keeps pages stable when names repeat. For example,
            // SkipCount 20 with MaxResultCount 10 returns matches 21 to 30.
            var entities = query.OrderBy(proj => proj.Name).ThenBy(proj=>proj.Id).Skip(input.SkipCount).Take(input.MaxResultCount).ToList();

            var list = ObjectMapper.Map<List<GetApartmentDto>>(entities);

            return new PagedResultDto<GetApartmentDto>(totalCount, list);
        }

        /// <summary>
        /// Loads every unit owned by the client together with its schedule and the project path.
        /// The project path supplies ProjectName and ProjectId below.
        /// </summary>
        public async Task<List<GetApartmentDto>> GetClientApartmentsAsync(Guid clientId)
        {
            var result = await Repository.GetAll()
                .AsNoTracking()
                .Include(proj => proj.ApartmentModes)
                .Include(proj => proj.ScheduleApartment)
                    .ThenInclude(s => s.Cashier)
                .Include(proj => proj.Client)
                .Include(proj => proj.Floor)
                    .ThenInclude(fl => fl.Bloc)
                        .ThenInclude(fl => fl.Project)
                .Where(sp => sp.ClientId == clientId)
                .ToListAsync();

            var res = ObjectMapper.Map<List<GetApartmentDto>>(result);

            foreach (var edl in res)
            {
                // Only the earliest due unpaid instalment of the latest schedule is shown as the
                // next payment, one without a date last. With none, NextPayment and NextPaymentDate
                // keep their mapped values.
                var schedule = edl.ScheduleApartment
                    .Where(s => s.IsLatestSchedule && s.PaymentStatus == PaymentStatus.NotPaid)
                    .OrderBy(s => s.PendingPaymentDate ?? DateTime.MaxValue)
                    .Select(s => new
                    {
                        s.PendingPaymentDate,
                        s.PendingAmount
                    })
                    .FirstOrDefault();

                if (schedule != null)
                {
                    edl.NextPaymentDate = schedule.PendingPaymentDate;
                    edl.NextPayment = schedule.PendingAmount;
                }

                // The Floor → Bloc → Project include in the query above is what makes this path
                // available on the mapped DTO.
                edl.ProjectName = edl.Floor.Bloc.Project.Name;
                edl.ProjectId = edl.Floor.Bloc.ProjectId;
            }

            return res;
        }



        /// <summary>
        /// Despite its name, this has no client filter. It returns every unit of the project, with
        /// type, facade, modes, schedule and client loaded.
        /// </summary>
        public async Task<List<GetApartmentDto>> GetClientApartmentsByProjectIdAsync(Guid projectId)
        {
            var result = await Repository.GetAll()
              .AsNoTracking()
              .Include(proj => proj.ApartmentType)
              .Include(proj => proj.ApartmentFacade)
              .Include(proj => proj.ApartmentModes)
                .ThenInclude(x=>x.Mode)
              .Include(proj => proj.ScheduleApartment)
                  .ThenInclude(s => s.Cashier)
              .Include(proj => proj.Client)
              .Include(proj => proj.Floor)
                  .ThenInclude(fl => fl.Bloc)
                      .ThenInclude(fl => fl.Project)
              .Where(sp => sp.Floor.Bloc.ProjectId == projectId)
              .ToListAsync();

            return ObjectMapper.Map<List<GetApartmentDto>>(result);
        }

        public async Task<GetApartmentDto> GetAppartmentByIdAsync(Guid id)
        {
            var item = await Repository.GetAll()
               .AsNoTracking()
               .Include(proj => proj.ApartmentType)
               .Include(proj => proj.ApartmentFacade)
               .Include(proj => proj.ApartmentModes)
                    .ThenInclude(x => x.Mode)
               .Include(proj => proj.ScheduleApartment)
                   .ThenInclude(s => s.Cashier)
               .Include(proj => proj.Floor)
                   .ThenInclude(fl => fl.Bloc)
                       .ThenInclude(fl => fl.Project)
               .Include(proj => proj.Client)
               .Where(s => s.Id == id)
               .FirstOrDefaultAsync();

            return ObjectMapper.Map<GetApartmentDto>(item);
        }

        /// <summary>
        /// Returns the project's units that are either free of any client or already held by the
        /// given client. Units held by other clients are left out.
        /// </summary>
        public async Task<List<GetApartmentDto>> GetApartmentsByProjectWithClientAttachedOrUnAttachedAsync(Guid projectId, Guid clientId)
        {
            var apartments = await Repository
                .GetAll()
                .AsNoTracking()
                .Include(proj => proj.Floor)
                    .ThenInclude(fl => fl.Bloc)
                .Where(s => s.Floor.Bloc.ProjectId == projectId)
                .Where(a => a.ClientId == clientId || a.ClientId == null)
                .ToListAsync();

            var mapped = ObjectMapper.Map<List<GetApartmentDto>>(apartments);

            return mapped;
        }

        /// <summary>
        /// Lists the sold units of a project that have a client, with payment figures computed
        /// inside the query projection.
        /// </summary>
        public async Task<List<ClientApartmentDto>> GetClientsApartmentByProjectIdAsync(Guid projectId)
        {
            
            var query = Repository.GetAll()
                .AsNoTracking()
                .Include(x => x.ApartmentModes)
                .Include(s => s.Client)
                .Include(s => s.Floor)
                    .ThenInclude(s => s.Bloc)
                .Include(s => s.ScheduleApartment)
                    .ThenInclude(s => s.Cashier)
                .Where(s => s.ClientId != null
                        && s.Floor.Bloc.ProjectId == projectId
                        && s.Status == Status.Vendu)
                .Select(s => new ClientApartmentDto
                {
                    Name = s.Name,
                    ClientName = s.Client.FullName,
                    Price = s.Price,
                    // What the buyer has paid: the cash entries of the current schedule's paid instalments.
                    TotalAmount = s.ScheduleApartment
                        .Where(s => s.IsLatestSchedule && s.PaymentStatus == PaymentStatus.Paid)
                        .Sum(s => s.Cashier.Amount ?? 0),
                    Floor = s.Floor.Name,
                    Bloc = s.Floor.Bloc.Name,
                    PaymentDate = s.CreationTime.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture),
                    Size = s.Size,
                    ApartmentType = s.ApartmentType,
                    IsSchedule = true,
                    // The agreed price (its amount, else size × price per m²) less what is paid.
                    RestOfPayment = (s.Amount > 0 ? s.Amount.Value : (decimal)s.Size * s.Price) - s.ScheduleApartment
                        .Where(s => s.IsLatestSchedule && s.PaymentStatus == PaymentStatus.Paid)
                        .Sum(s => s.Cashier.Amount ?? 0),
                    ClientId = s.ClientId,
                    ProjectId = s.Floor.Bloc.ProjectId,
                    ApartmentId = s.Id,
                });

            return await query.ToListAsync();

        }

        /// <summary>
        /// Detaches the client from every unit they hold and marks each unit Libre. Schedules and
        /// cashier entries are not touched, and the result is always true.
        /// </summary>
        public async Task<bool> RemovedClientApartmentsByClientIdAsync(Guid clientId)
        {

            var apartments = await Repository.GetAll()
                .AsNoTracking()
                .Where(s => s.ClientId == clientId)
                .ToListAsync();

            foreach (var apartment in apartments)
            {
                apartment.ClientId = null;
                apartment.Status = Status.Libre;
                await Repository.UpdateAsync(apartment);
            }
            return true;
        }

        /// <summary>
        /// The DTO's Floor.Bloc must be filled, because the cashier entry takes its ProjectId from
        /// it rather than from the loaded entity.
        /// </summary>
        public async Task<bool> CancelApartmentAsync(GetApartmentDto apartment)
        {
            var appartment = await Repository.GetAll().Include(s => s.ScheduleApartment).ThenInclude(s => s.Cashier).FirstOrDefaultAsync(s => s.Id == apartment.Id);

            // Records a Deduct entry of type Cancel against the client. Its amount is the sum of
            // paid instalments in the latest schedule, with a missing cash entry counting as 0.
            await _cashierAppService.CreateAsync(new CreateCashierDto
            {
                ProjectId = apartment.Floor.Bloc.ProjectId,
                PropertyType = CashierPropertyType.Apartment,
                PropertyId = appartment.Id,
                Date = DateTime.Now,
                EntityType = CashierEntityType.Client,
                EntityId = appartment.ClientId,
                Amount = appartment.ScheduleApartment.Where(s => s.IsLatestSchedule && s.PaymentStatus == PaymentStatus.Paid).Sum(s => s.Cashier?.Amount ?? 0),
                TransactionType = TransactionType.Deduct,
                CashierType = CashierType.Cancel,
            });

            // Captured before ClientId is cleared, because the client link is needed after the
            // unit is reset.
            var cancelledClientId = appartment.ClientId;
            appartment.PaymentType = null;
            appartment.ClientId = null;
            appartment.Status = Status.Annule;
            // Buyer records are cleared before the unit is saved, so the saved unit carries
            // neither a client nor buyers.
            await _unitBuyers.ClearAsync(PropertyKind.Apartment, appartment.Id);
            await Repository.UpdateAsync(appartment);
            // The client's record keeps the apartment among his cancelled units.
            if (cancelledClientId is { } clientId)
                await _clientAppService.AddApartmentToCancelledAsync(clientId, appartment.Id);
            // Changes are saved before the schedule flags and commissions are updated. Those two
            // calls then work on a unit that is already Annule and has no client.
            await UnitOfWork.SaveChangesAsync();

            await _scheduleApartmentAppService.UpdateIsLatestStatusByAppartmentID(appartment.Id);
            await _commissions.OnSaleCancelledAsync(PropertyKind.Apartment, appartment.Id);

            return true;
        }


        /// <summary>
        /// Permanently deletes every unit whose floor's bloc belongs to the project, one at a time.
        /// It always returns true.
        /// </summary>
        public async Task<bool> RemovedApartmentsByProjectId(Guid projectId)
        {
            var appartments = await Repository.GetAll().Where(s => s.Floor.Bloc.ProjectId == projectId).ToListAsync();

            foreach (var appartment in appartments)
            {
                await Repository.HardDeleteAsync(appartment);
            }

            return true;
        }

        public void RemoveRange(List<EditApartmentDto>
         appartments)
        {
            // The DTOs are mapped to new entity instances, so removal depends on their Ids
            // matching stored rows.
            Repository.RemoveRange(ObjectMapper.Map<List<Apartment>>(appartments));
        }

        /// <summary>
        /// Applies a status change for a client, optionally recalibrating prices from a negotiated
        /// amount, and then notifies the other services in order.
        /// </summary>
        public async Task UpdateApartmentStatusAsync(Guid id, Guid clientId, PaymentType selectedPaymentType, Status status, decimal? negotiatedAmount = null)
        {
            var apartment = await Repository.GetAsync(id);

            // Réduction commerciale négociée à la vente/réservation : les
            // prix fixes ne sont plus recalculés depuis l'état d'avancement
            // on recalibre référence + prix + % sur la négociation,
            // mais UNIQUEMENT quand elle aboutit à un engagement réel.
            if (negotiatedAmount.HasValue
                && negotiatedAmount.Value > 0
                && status is Status.Reserve or Status.Vendu)
            {
                var agreed = negotiatedAmount.Value;
                // The reference is whatever UnitPricing.Reference gives from the stored
                // ReferencePrice and the grid price times the size. If that is null, the current
                // agreed price from amount, size and price is used.
                var referencePrice = UnitPricing.Reference(
                      apartment.ReferencePrice,
                      UnitPricing.ReferenceByArea(await GridPriceByM2Async(id), apartment.Size))
                   ?? UnitPricing.Agreed(apartment.Amount, apartment.Size, apartment.Price);
                // The reference is stored only when it is positive. A unit whose ReferencePrice
                // was already set passes it back through UnitPricing.Reference.
                if (referencePrice > 0) apartment.ReferencePrice = referencePrice;
                apartment.Amount = agreed;
                // Price becomes the price per m² implied by the deal. For example, 150000 agreed
                // over 75 m² gives 2000.00. A unit with size 0 keeps its old Price.
                if (apartment.Size > 0) apartment.Price = Math.Round(agreed / (decimal)apartment.Size, 2);
                var percentage = UnitPricing.Discount(referencePrice, agreed);
                if (percentage != null) apartment.NegociationPercentage = percentage;
            }

            // The sale check runs only on entry from a status other than Reserve or Vendu. Reserve
            // → Vendu and repeat reservations skip it.
            if (status is Status.Reserve or Status.Vendu
                && apartment.Status is not (Status.Reserve or Status.Vendu))
                await _fgcmpi.EnsureSaleAllowedAsync(id);

            // Captured before the status is overwritten. It decides below whether a reservation
            // option is opened.
            var wasCommitted = apartment.Status is Status.Reserve or Status.Vendu;
            // The transition is checked against the stored status and client before any of the
            // three fields is assigned.
            UnitStatusTransition.EnsureCanTake(apartment.Status, apartment.ClientId, status, clientId);
            apartment.Status = status;
            apartment.ClientId = clientId;
            apartment.PaymentType = selectedPaymentType;

            await Repository.UpdateAsync(apartment);

            if (status is Status.Reserve or Status.Vendu)
            {
                // Le bien passe hors marché : ses devis en cours sont caducs
                // — d'abord, pour ne pas les remettre en file d'attente.
                await _quotes.ExpireForReservedPropertyAsync(PropertyKind.Apartment, id);

                // Le bien a trouvé preneur : les leads qui le portaient sont
                // réconciliés sur le client, ou deviennent opportunité gagnée.
                await _deals.OnPropertyReservedAsync(PropertyKind.Apartment, id, clientId, apartment.Name ?? string.Empty);
            }

            if (status is Status.Reserve or Status.Vendu)
            {
                // The client may be missing. The logged name is then null.
                var client = await _clientAppService.GetClientByIdAsync(clientId);
                await _interactions.LogSubjectEventAsync(
                    ActivitySubjectType.Apartment,
                    id,
                    status == Status.Vendu ? "Vente confirmée" : "Réservation",
                    client?.FullName);
            }

            // Vente confirmée → la provision commerciale naît du SYSTÈME
            // (jamais du formulaire) : contre-passée au VALIDÉ, à la signature.
            if (status == Status.Vendu)
            {
                var quotes = await _quotes.GetForPropertyAsync(PropertyKind.Apartment, id);
                // The timeline is read after the sale event above has been logged, so that event
                // is among those passed to the seller resolution.
                var timeline = await _interactions.GetSubjectTimelineAsync(ActivitySubjectType.Apartment, id);
                var seller = CommissionSellerResolution.Resolve(quotes, timeline, clientId);
                var client = await _clientAppService.GetClientByIdAsync(clientId);
                await _commissions.ProvisionForSaleAsync(
                    PropertyKind.Apartment, id, apartment.Name ?? string.Empty,
                    clientId, client?.FullName ?? string.Empty,
                    apartment.Amount ?? 0, seller);
            }

            // Le bien passe sous option de réservation à cette transition.
            if (status == Status.Reserve && !wasCommitted)
            {
                // The option limit is the agreed amount if positive, otherwise size × price. For
                // example, a null Amount with 80 m² at 1500 gives 120000.
                var limit = apartment.Amount > 0 ? apartment.Amount!.Value : (decimal)apartment.Size * apartment.Price;
                await _reservationOptions.OpenAsync("apartment", id, clientId, limit);
            }
            else if (status == Status.Vendu)
            {
                // Any sale, including Reserve → Vendu, closes the unit's reservation options.
                await _reservationOptions.CloseForSaleAsync("apartment", id);
            }
        }

        public async Task<List<GetApartmentDto>> GetCancelledApartmentsByClientIdAsync(Guid clientId)
        {
            // Cancelled units come from the client's CancelledApartments collection, which
            // CancelApartmentAsync adds to, and not from this repository.
            var client = await _clientAppService.GetClientByIdWithDetailsIncludedAsync(clientId);
            var appartments = ObjectMapper.Map<List<GetApartmentDto>>(client.CancelledApartments);

            foreach (var appartment in appartments)
            {
                appartment.IsCancelled = true;
                appartment.ProjectName = appartment.Floor.Bloc.Project.Name;
                appartment.ProjectId = appartment.Floor.Bloc.ProjectId;
            }

            return appartments;
        }

        /// <summary>
        /// Makes the unit's mode links match the selection. For example, existing {A, B} with
        /// selection {B, C} removes A, adds C and leaves B untouched. An unknown apartment id
        /// changes nothing.
        /// </summary>
        public async Task UpdateApartmentModesAsync(Guid apartmentId, List<Guid> selectedModeIds)
        {
            var apartment = await Repository.GetAll()
                .Include(a => a.ApartmentModes)
                .FirstOrDefaultAsync(a => a.Id == apartmentId);

            if (apartment is not null)
            {
                var existingApartmentModesIds = apartment.ApartmentModes.Select(am => am.ModeId).ToHashSet();
                // A set collapses repeated ids in the selection, so each mode is linked at most
                // once.
                var selectedModeIdSet = selectedModeIds.ToHashSet();

                var apartmentModesToRemove = apartment.ApartmentModes
                    .Where(am => !selectedModeIdSet.Contains(am.ModeId))
                    .ToList();
                foreach (var apartmentMode in apartmentModesToRemove)
                {
                    apartment.ApartmentModes.Remove(apartmentMode);
                }

                // Add new mode relationships
                var trancheModesToAdd = selectedModeIdSet.Except(existingApartmentModesIds);
                foreach (var modeId in trancheModesToAdd)
                {
                    apartment.ApartmentModes.Add(new ApartmentMode
                    {
                        ApartmentId = apartment.Id,
                        ModeId = modeId
                    });
                }

                await Repository.UpdateAsync(apartment);
            }
        }


        /// <summary>
        /// Returns an empty list when the apartment does not exist or has no pictures loaded.
        /// </summary>
        public async Task<List<Files.File>> GetPicturesAsync(Guid apartmentId)
        {
            var apartment = await Repository.GetAll()
                .Include(a => a.Pictures)
                .FirstOrDefaultAsync(a => a.Id == apartmentId);

            return apartment?.Pictures ?? new List<Files.File>();
        }

        public async Task AddPictureInGalleryAsync(Guid apartmentId, Files.File file)
        {
            var apartment = await Repository.GetAll()
                .Include(a => a.Pictures)
                .FirstOrDefaultAsync(a => a.Id == apartmentId);

            // Unlike the read and remove methods, adding to a missing apartment throws.
            if (apartment == null)
                throw new Exception("Apartment not found");

            // Creates the collection if it is null, so the first picture can be added.
            apartment.Pictures ??= new List<Files.File>();
            apartment.Pictures.Add(file);

            await Repository.UpdateAsync(apartment);
        }

        public async Task RemovePictureFromGalleryAsync(Guid apartmentId, Guid fileId)
        {
            var apartment = await Repository.GetAll()
                .Include(a => a.Pictures)
                .FirstOrDefaultAsync(a => a.Id == apartmentId);

            // A missing apartment or a picture id not in the gallery leaves everything unchanged
            // and saves nothing.
            var pic = apartment?.Pictures?.FirstOrDefault(f => f.Id == fileId);
            if (pic != null)
            {
                apartment.Pictures.Remove(pic);
                await Repository.UpdateAsync(apartment);
            }
        }
        /// <summary>
        /// Reserves a free unit for the client. A unit that already has a client is left as it is,
        /// even one held by another client.
        /// </summary>
        public async Task AssignClientToApartmentIfNotAssignedAsync(Guid apartmentId, Guid clientId)
        {
            var apartment = await Repository.GetAll()
                .FirstOrDefaultAsync(p => p.Id == apartmentId);

            if (apartment is null)
                throw new Exception("Apartment not found");

            if (apartment.ClientId is null)
            {
                // The same checks as in UpdateApartmentStatusAsync run first, before any field is
                // set.
                await _fgcmpi.EnsureSaleAllowedAsync(apartmentId);
                UnitStatusTransition.EnsureCanTake(apartment.Status, apartment.ClientId, Status.Reserve, clientId);
                apartment.ClientId = clientId;
                apartment.Status = Status.Reserve;
                // This path does not open a reservation option, update deals or log an interaction
                // as UpdateApartmentStatusAsync does. It only saves the unit and expires its
                // quotes.
                await Repository.UpdateAsync(apartment);

                // Le bien est déjà retenu : les devis encore en cours sont
                // caducs (c'est l'action ouvrant le droit de suite).
                await _quotes.ExpireForReservedPropertyAsync(PropertyKind.Apartment, apartmentId);
            }
        }
    }
}
