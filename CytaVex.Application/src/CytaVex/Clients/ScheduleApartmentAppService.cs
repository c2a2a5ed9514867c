/*
 * Keeps an apartment's payment schedule as rows for each apartment and client, with an amount,
 * percentage, date and payment status; only rows flagged IsLatestSchedule are listed.
 * CreateOrUpdateScheduleAppartmentAsync inserts or overwrites one row. It records a cashier
 * receipt when that row first turns paid, then has the client's payment stats recalculated.
 * UpdateIsLatestStatusByAppartmentID clears the latest flag on an apartment's current rows, and
 * the delete methods remove one row or a whole apartment's schedule. The insert, update,
 * flag-clearing and receipt paths save at once through the current unit of work.
 */
using Abp.Application.Services;
using Abp.Domain.Repositories;
using cytaVex.Cashiers;
using cytaVex.Clients.Dtos;
using cytaVex.Projects;
using cytaVex.Projects.Appartments.Dtos;
using cytaVex.Projects.ScheduleAppartments.Dtos;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace cytaVex.Clients
{

    public class ScheduleApartmentAppService : AsyncCrudAppService<ScheduleApartment, ScheduleApartmentDto, Guid, PagedClientResultRequestDto>, IScheduleApartmentAppService
    {
        private readonly ICashierAppService _cashierAppService;
        private readonly IRepository<Cashier, Guid> _cashierRepository;
        private readonly IClientStatsAppService _clientStatsAppService;
        private readonly IRepository<ScheduleApartment, Guid> _repository;

        /// <summary>
        /// The parameter named clientStatsRepository is the schedule repository; it is passed to
        /// the base class and also kept in _repository.
        /// </summary>
        public ScheduleApartmentAppService(
            IRepository<ScheduleApartment, Guid> clientStatsRepository
,
            ICashierAppService cashierAppService,
            IClientStatsAppService clientStatsAppService,
            IRepository<Cashier, Guid> cashierRepository
            ) : base(clientStatsRepository)
        {
            _repository = clientStatsRepository;

            _cashierAppService = cashierAppService;
            _clientStatsAppService = clientStatsAppService;
            _cashierRepository = cashierRepository;
        }

        public async Task<List<ScheduleApartmentDto>> GetScheduleApartmentListByApartmentIdAsync(Guid appartmentId)
        {
            // Every row comes back with IsCreate set to true, so passing a DTO unchanged into
            // CreateOrUpdateScheduleAppartmentAsync inserts a new row rather than updating this
            // one. The apartment total is Apartment.Amount cast to decimal.
            var data = await _repository.GetAll().AsNoTracking().Include(s => s.Apartment)
              .Where(s => s.ApartmentId == appartmentId && s.IsLatestSchedule)
              .Select(s => new ScheduleApartmentDto
              {
                  IsLatestSchedule = s.IsLatestSchedule,
                  Amount = s.Amount,
                  AppartmentId = appartmentId,
                  ClientId = s.ClientId,
                  TotalAmountOfAppartment = (decimal)s.Apartment.Amount,
                  PaymentStatus = s.PaymentStatus,
                  PaymentType = s.PaymentType,
                  PaymentDate = s.PaymentDate,
                  Id = s.Id,
                  Percentage = s.Percentage,
                  IsCreate = true,
              })

              .ToListAsync();
            return data;
        }
        public async Task<bool> HardDeleteScheduleAmountById(Guid Id)
        {
            // The row is read untracked and handed to HardDeleteAsync; a missing id is not an
            // error and still returns true.
            var data = await _repository.GetAll().AsNoTracking().Where(s => s.Id == Id).FirstOrDefaultAsync();
            if (data != null)
            {
                await _repository.HardDeleteAsync(data);
            }
            return true;
        }
        public async Task<bool> UpdateIsLatestStatusByAppartmentID(Guid appartmentId)
        {
            // The query is tracked, so the flag changes below are picked up by the synchronous
            // SaveChanges. With no matching rows nothing changes and true is still returned.
            var data = await _repository.GetAll().Where(s => s.ApartmentId == appartmentId && s.IsLatestSchedule).ToListAsync();
            foreach (var schedule in data)
            {
                schedule.IsLatestSchedule = false;
            }
            UnitOfWorkManager.Current.SaveChanges();
            return true;

        }
        public async Task<List<ScheduleApartment>> GetScheduleApartmentsByDateAsync(DateTime date)
        {
            // Only the date part of PaymentDate is compared, so a payment at 15:30 matches any
            // time passed in for that day; rows must also have payment status value 0. Client is
            // included for callers that read it.
            var data = await _repository.GetAll().Include(x => x.Client)
                     .Where(x => x.PaymentDate.Date == date.Date && x.PaymentStatus == 0)
                     .ToListAsync();

            return data;
        }
        public async Task<bool> DeleteAllSchedulesByApartmentId(Guid id)
        {
            try
            {
                // Any runs one query and the loop enumerates the query again. An exception in
                // either, or in a delete, becomes false instead of propagating. An apartment with
                // no schedule returns true.
                var schedules = _repository.GetAll().Where(sa => sa.ApartmentId == id);
                if (!schedules.Any()) return true;
                foreach (var x in schedules)
                {
                    await _repository.DeleteAsync(x);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        public async Task<bool> CreateOrUpdateScheduleAppartmentAsync(ScheduleApartmentDto input, Guid? projectId)
        {
            bool wasPayed = false;
            #region ADD
            if (input.IsCreate)
            {
                ScheduleApartment input2 = new ScheduleApartment
                {
                    IsLatestSchedule = true,
                    Amount = input.Amount,
                    ApartmentId = input.AppartmentId,
                    ClientId = input.ClientId,
                    PaymentStatus = input.PaymentStatus,
                    PaymentType = input.PaymentType,
                    Percentage = input.Percentage,
                    PaymentDate = input.PaymentDate,
                    ChequeReference = input.ChequeReference
                };

                input.Id = await _repository.InsertAndGetIdAsync(input2);
                await UnitOfWorkManager.Current.SaveChangesAsync();
            }
            #endregion
            #region UPDATE
            else
            {
                // Read before the overwrite, so the check sees the stored status rather than the
                // incoming one.
                wasPayed = await _repository.GetAll().AsNoTracking()
                    .AnyAsync(s => s.Id == input.Id && s.PaymentStatus == PaymentStatus.Payed);

                // The entity is built from the DTO instead of loaded, so the stored row takes its
                // values from input, and IsLatestSchedule is set back to true.
                await _repository.UpdateAsync(new ScheduleApartment
                {
                    Id = input.Id,
                    ClientId = input.ClientId,
                    ApartmentId = input.AppartmentId,
                    Amount = input.Amount,
                    Percentage = input.Percentage,
                    PaymentDate = input.PaymentDate,
                    IsLatestSchedule = true, // Set the current record as the latest
                    PaymentStatus = input.PaymentStatus,
                    PaymentType = input.PaymentType,
                    ChequeReference = input.ChequeReference

                });
                await UnitOfWorkManager.Current.SaveChangesAsync();
            }

            #endregion
            // A receipt is made only on the change to paid. Creating a row as Payed, or updating
            // an unpaid row to Payed, adds one; saving an already paid row as Payed again adds
            // none.
            if (input.PaymentStatus == PaymentStatus.Payed && !wasPayed)
            {
                await CreateCashierAmount(input, projectId);
            }
            // Runs on every call, paid or not, so the client's stats follow amount and date
            // changes too.
            await _clientStatsAppService.CalculatePayment(input.ClientId);
            return true;
        }
        private async Task CreateCashierAmount(ScheduleApartmentDto input, Guid? projectId)
        {
            // The receipt is an Inbox cheque entry for the client and apartment. It carries the
            // schedule's amount and the cheque reference, and is dated with local server time from
            // DateTime.Now.
            Cashier input2 = new Cashier
            {
                ProjectId = projectId,
                EntityType = CashierEntityType.Client,
                EntityId = input.ClientId,
                Date = DateTime.Now,
                Amount = input.Amount,
                CashierType = CashierType.Inbox,
                TransactionType = TransactionType.cheque,
                PropertyType = CashierPropertyType.Appartment,
                PropertyId = input.AppartmentId,
                Reference = input.ChequeReference,
            };


            await _cashierRepository.InsertAsync(input2);
            await UnitOfWorkManager.Current.SaveChangesAsync();
        }


    }


}
