/*
 * Recomputes and stores per-client statistics. CalculatePayment finds or creates the client's
 * ClientStats row and fills in unit counts from the apartment, premise and parking repositories.
 * It then takes the net cashier total from GetCurrentTotalPaidAmountByClientIdAsync, and the
 * remaining amount and progress percentage from CalculateRestAmountAsnyc, before updating and
 * saving. Both helpers only read data, and every write goes through the current unit of work, so
 * one must be active when CalculatePayment is called.
 */
using Abp.Application.Services;
using Abp.Collections.Extensions;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using cytaVex.Cashiers;
using cytaVex.Clients.Dtos;
using cytaVex.Projects;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace cytaVex.Clients
{
    public class ClientStatsAppService : AsyncCrudAppService<ClientStats, ClientStatsDto, Guid, PagedClientResultRequestDto, ClientStatsDto, ClientStatsDto>, IClientStatsAppService
    {
        private readonly IRepository<Apartment, Guid> _apartmentRepo;
        private readonly IRepository<Cashier,Guid> _cashierRepo;
        private readonly IRepository<ClientStats, Guid> _clientStatsRepository;
        private readonly IRepository<Premise, Guid> _localRepo;
        private readonly IRepository<Parking, Guid> _parkingRepo;
        private readonly IRepository<Client, Guid> _clientRepo;
        private readonly IRepository<ScheduleApartment, Guid> _sheduleApartmentAppService;
        private readonly IUnitOfWorkManager _unitOfWorkManager;

        public ClientStatsAppService(IRepository<ClientStats, Guid> clientStatsRepository, IRepository<ScheduleApartment, Guid> sheduleApartmentAppService, IUnitOfWorkManager unitOfWorkManager, IRepository<Apartment, Guid> apartmentRepo, IRepository<Parking,Guid> parkingRepo, IRepository<Premise,Guid> localRepo, IRepository<Client, Guid> clientRepo, IRepository<Cashier,Guid> cashierRepo) : base(clientStatsRepository)
        {
            _clientStatsRepository = clientStatsRepository;
            _sheduleApartmentAppService= sheduleApartmentAppService;
            _unitOfWorkManager= unitOfWorkManager;
            _apartmentRepo= apartmentRepo;
            _parkingRepo = parkingRepo;
            _localRepo= localRepo;
            _cashierRepo= cashierRepo;
            _clientRepo = clientRepo;
        }
        public async Task CalculatePayment(Guid? clientId, Guid? appartmentId = null)
        {
            // A null client id ends the call without creating or updating anything.
            if (!clientId.HasValue)
                return;

           
            var clientData = await Repository.FirstOrDefaultAsync(s=>s.ClientId==clientId);
            if (clientData == null)
            {
                clientData = new ClientStats
                {
                    Id = Guid.NewGuid(),
                    ClientId = clientId.Value,
                };
                // The new row is saved at once, so the update at the end of the method targets a
                // persisted entity.
                clientData = await Repository.InsertAsync(clientData);
                await _unitOfWorkManager.Current.SaveChangesAsync();
            }

            
            // Counts only apartments whose status value is 2 or 3; premises and parking below use
            // the same filter. These counts run synchronously against the database.
            clientData.AppartmentCount = _apartmentRepo.GetAll().Where(c => c.ClientId == clientId).Where(s=>(int)s.Status == 3 || (int)s.Status == 2).Count();
            clientData.LocauxCount= _localRepo.GetAll().Where(c => c.ClientId == clientId).Where(s => (int)s.Status == 3 || (int)s.Status == 2).Count();
            clientData.ParkingCount= _parkingRepo.GetAll().Where(c => c.ClientId == clientId).Where(s=> (int)s.Status == 3 || (int)s.Status == 2).Count();
            clientData.TotalPayment = GetCurrentTotalPaidAmountByClientIdAsync(clientId.Value);
            // Passing appartmentId leaves that apartment's schedules out of both the remaining
            // amount and the percentage.
            var (restPayment, prctg)= await CalculateRestAmountAsnyc(clientId.Value, appartmentId);

           
            clientData.RestTotalPayment = restPayment;
            clientData.PrograssBar = prctg;
         await _clientStatsRepository.UpdateAsync(clientData);
           await _unitOfWorkManager.Current.SaveChangesAsync();
        }

        private decimal GetCurrentTotalPaidAmountByClientIdAsync(Guid clientId)
        {
          

            var schedules = _cashierRepo.GetAll().AsNoTracking();

            // Only amount and transaction type are loaded, for cashier records of
            // schedule-apartment type whose EntityId equals the client id; the sums then run in
            // memory.
            var payments = schedules
                .Where(x=>x.EntityType==  CashierEntityType.ScheduleApartment && x.EntityId == clientId)
                .Select(s => new { s.Amount, s.TransactionType })
                .ToList();

            var totalEntry = payments
                .Where(s => s.TransactionType == TransactionType.Entry)
                .Sum(s => s.Amount);

            var totalExit = payments
                .Where(s => s.TransactionType == TransactionType.Exit)
                .Sum(s => s.Amount);
           ;
            // Each sum is rounded to a whole number by Convert.ToInt64 before subtracting, so
            // entries of 150.60 and exits of 50.20 give 151 - 50 = 101.
            return Convert.ToInt64(totalEntry) - Convert.ToInt64(totalExit);
        }
        private async Task<(decimal?, int)> CalculateRestAmountAsnyc( Guid clientId,Guid? appartmentId)
        {
            // AsEnumerable loads every schedule with its apartment before filtering, so the
            // apartment and client filters run in memory; when appartmentId is set, that
            // apartment's schedules are dropped rather than selected.
            var schedules =  _sheduleApartmentAppService.GetAll().Include(s=>s.Apartment)
                .AsEnumerable()
                .WhereIf(appartmentId.HasValue ,s => s.ApartmentId != appartmentId.Value)
                .Where(s => s.ClientId == clientId && s.IsLatestSchedule)
                .ToList();

            // Each apartment is priced once even if it has several latest schedules, as size times
            // price, e.g. 80 × 2500 = 200000.
            var schedulesTotalAmount = schedules.DistinctBy(s => s.ApartmentId).Sum(s => (decimal)s.Apartment.Size*s.Apartment.Price);

            var totalPaid = schedules.Where(s => s.PaymentStatus == PaymentStatus.Paid && s.IsLatestSchedule && s.ClientId == clientId).Sum(s => s.Amount);
            var percentage = 0;
            var rest = schedulesTotalAmount - totalPaid;
            if (schedulesTotalAmount>0)
            {
                 // The int cast truncates toward zero, so 50000 paid of 200000 gives 25; with no
                 // priced apartments the percentage stays 0.
                 percentage = (int)((totalPaid / schedulesTotalAmount) * 100);
            }
            return (rest, percentage);
        }
    }
}
