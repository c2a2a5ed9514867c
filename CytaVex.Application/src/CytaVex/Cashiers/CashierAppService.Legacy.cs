/*
 * Provides create, read, update and delete for cash entries, plus the totals and lookups built on
 * them. Each entry has a transaction type (In, Out, Debt), may be linked to a client or supplier,
 * a property and a project, and can be flagged IsRemoved instead of deleted. The balance and
 * period totals skip flagged entries. The payment lookups, the paged listing and the bulk removals
 * query all entries, and the bulk removals delete rows outright.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Domain.Repositories;
using Abp.Runtime.Session;
using Abp.UI;
using cytaVex.Authorization;
using cytaVex.Cashiers.Dtos;
using cytaVex.Enums;

namespace cytaVex.Cashiers
{
    public class CashierAppService : AsyncCrudAppService<Cashier, GetCashierDto, Guid, PagedCashierResultRequestDto, CreateCashierDto, EditCashierDto>, ICashierAppService
    {
        public CashierAppService(IRepository<Cashier, Guid> repository)
            : base(repository)
        {

        }

        /// <summary>
        /// Subtracts the sum of Out entries from the sum of In entries, both excluding flagged
        /// ones. For example, In 1500 and Out 400 give 1100.
        /// </summary>
        public async Task<double> GetOverAllBalance()
        {
            decimal? add = await Repository.GetAll()
                .AsNoTracking()
                .Where(x => x.TransactionType == TransactionType.In)
                .Where(x => !x.IsRemoved)
                .SumAsync(x => x.Amount);

            decimal? lower = await Repository.GetAll()
                .Where(x => x.TransactionType == TransactionType.Out)
                .Where(x => !x.IsRemoved)
                .SumAsync(x => x.Amount);

            // A null sum converts to 0, so a ledger with no entries of a type counts as zero.
            return Convert.ToDouble(add) - Convert.ToDouble(lower);
        }

        /// <summary>
        /// Debt entries are summed on their own and do not enter the balance above.
        /// </summary>
        public async Task<double> GetOverAllDebtBalance()
        {
            decimal? TotalDebt = await Repository.GetAll()
                .AsNoTracking()
                .Where(x => !x.IsRemoved)
                .Where(x => x.TransactionType == TransactionType.Debt)
                .SumAsync(x => x.Amount);

            return Convert.ToDouble(TotalDebt);
        }

        public async Task<double> GetInMoneyAmount(DurationFilterTypes durationFilterTypes)
        {
            // The period is judged against the local clock at the moment of the call.
            var today = DateTime.Now;

            var cashes = Repository.GetAll()
            .AsNoTracking()
            .Where(x => !x.IsRemoved)
            .Where(x => x.TransactionType == TransactionType.In);

            switch (durationFilterTypes)
            {
                case DurationFilterTypes.Daily:
                    // Daily keeps entries on today's calendar date, whatever their time of day.
                    cashes = cashes.Where(x => x.Date.Date == today.Date);
                    break;

                case DurationFilterTypes.Weekly:
                    // DayOfWeek counts from Sunday as 0, so weeks run from Sunday up to, but not
                    // including, the next Sunday. On a Wednesday the start is 3 days back.
                    var startOfWeek = today.Date.AddDays(-(int)today.DayOfWeek);
                    var endOfWeek = startOfWeek.AddDays(7);
                    cashes = cashes.Where(x => x.Date >= startOfWeek && x.Date < endOfWeek);
                    break;

                case DurationFilterTypes.Monthly:
                    cashes = cashes.Where(x => x.Date.Year == today.Year && x.Date.Month == today.Month);
                    break;

                case DurationFilterTypes.Yearly:
                    cashes = cashes.Where(x => x.Date.Year == today.Year);
                    break;

                default:
                    // A filter value outside the four cases throws rather than returning a total.
                    throw new ArgumentOutOfRangeException(nameof(durationFilterTypes), durationFilterTypes, null);
            }

            return Convert.ToDouble(await cashes.SumAsync(x => x.Amount));
        }

        public async Task<double> GetOutMoneyAmount(DurationFilterTypes durationFilterTypes)
        {
            // Same period logic as GetInMoneyAmount, applied to Out entries.
            var today = DateTime.Now;

            var cashes = Repository.GetAll()
            .AsNoTracking()
            .Where(x => !x.IsRemoved)
            .Where(x => x.TransactionType == TransactionType.Out);

            switch (durationFilterTypes)
            {
                case DurationFilterTypes.Daily:
                    cashes = cashes.Where(x => x.Date.Date == today.Date);
                    break;

                case DurationFilterTypes.Weekly:
                    var startOfWeek = today.Date.AddDays(-(int)today.DayOfWeek);
                    var endOfWeek = startOfWeek.AddDays(7);
                    cashes = cashes.Where(x => x.Date >= startOfWeek && x.Date < endOfWeek);
                    break;

                case DurationFilterTypes.Monthly:
                    cashes = cashes.Where(x => x.Date.Year == today.Year && x.Date.Month == today.Month);
                    break;

                case DurationFilterTypes.Yearly:
                    cashes = cashes.Where(x => x.Date.Year == today.Year);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(durationFilterTypes), durationFilterTypes, null);
            }

            return Convert.ToDouble(await cashes.SumAsync(x => x.Amount));
        }

        /// <summary>
        /// Returns the amount of the most recently created Out entry to this supplier for this
        /// project, not a sum. It returns 0 when there is none.
        /// </summary>
        public async Task<decimal> GetSupplierProjectPaymentAsync(Guid supplierId, Guid projectId)
        {
            return (await Repository.GetAll()
                .Where(x => x.TransactionType == TransactionType.Out)
                .Where(x => x.ProjectId == projectId)
                .Where(x => x.EntityType == CashierEntityType.Supplier && x.EntityId == supplierId)
                .OrderByDescending(s => s.CreationTime)
                .Select(x => x.Amount)
                .FirstOrDefaultAsync()) ?? 0;
        }

        public async Task<decimal?> GetPaymentByInputAsync(InputCashPaymentDto input)
        {
            // The payment kind is chosen by exact, case-sensitive string comparison.
            if (input.PaymentName == "Appartment")
            {
                // Picks the latest-dated In entry for this client and apartment that no later Out
                // entry for the same client and apartment follows. It returns that entry's amount,
                // or 0.
                return (await Repository.GetAll()
                .AsNoTracking()
                .Where(s => s.EntityType == CashierEntityType.Client
                && s.EntityId == input.ClientId
                && s.PropertyType == CashierPropertyType.Appartment
                && s.PropertyId == input.Id)
                .OrderByDescending(s => s.Date)
                .FirstOrDefaultAsync(s => s.TransactionType == TransactionType.In
                && !Repository.GetAll().Any(d => d.EntityType == CashierEntityType.Client
                && d.EntityId == s.EntityId
                && d.PropertyType == CashierPropertyType.Appartment
                && d.PropertyId == s.PropertyId
                && d.TransactionType == TransactionType.Out
                && d.Date > s.Date)))?.Amount ?? 0;
            }
            else if (input.PaymentName == "Parkaing")
            {
                // For parking, every In entry of the client for that property is summed.
                return Repository.GetAll()
                .AsNoTracking()
                .Where(s => s.EntityType == CashierEntityType.Client
                && s.EntityId == input.ClientId
                && s.PropertyType == CashierPropertyType.Parkaing
                && s.PropertyId == input.Id
                && s.TransactionType == TransactionType.In)
                .Sum(x => x.Amount);
            }
            else if(input.PaymentName == "Premises")
            {
                // Premises follow the same rule as parking: the sum of all In entries.
                return Repository.GetAll()
                .AsNoTracking()
                .Where(s => s.EntityType == CashierEntityType.Client
                && s.EntityId == input.ClientId
                && s.PropertyType == CashierPropertyType.Premises
                && s.PropertyId == input.Id
                && s.TransactionType == TransactionType.In)
                .Sum(x => x.Amount);
            }
            // Any other payment name yields 0.
            return 0;
        }

        public async Task<PagedResultDto<GetCashierDto>> GetPagedResult(PagedCashierResultRequestDto input)
        {
            // The included name and project are loaded for the DTO mapping. Both date bounds are
            // inclusive, and a null bound is not applied.
            IQueryable<Cashier> query = Repository.GetAllIncluding(x => x.CashierName, x => x.Project)
                .Where(x => (input.StartDate == null || x.Date >= input.StartDate) && (input.EndDate == null || x.Date <= input.EndDate))
                .OrderByDescending(s => s.CreationTime);

            // Each optional filter applies only when set. A null value means no restriction on
            // that field.
            if (input.CashierType != null)
            {
                query = query.Where(x => x.CashierType == input.CashierType);
            }

            if(input.TransactionType != null)
            {
                query = query.Where(x => x.TransactionType == input.TransactionType);
            }

            if (input.EntityType != null)
            {
                query = query.Where(x => x.EntityType == input.EntityType);
            }

            if(input.CashierNameId != null)
            {
                query = query.Where(x =>  x.CashierNameId == input.CashierNameId);
            }

            // The count is taken before paging, so the total reflects every match and not just the
            // page.
            var totalCount = await query.CountAsync();

            var items = await query
                .Skip(input.SkipCount)
                .Take(input.MaxResultCount)
                .ToListAsync();

            var result = ObjectMapper.Map<List<GetCashierDto>>(items);

            return new PagedResultDto<GetCashierDto>(
                totalCount,
                result
                );
        }

        /// <summary>
        /// Hard-deletes all cash entries of the given client.
        /// </summary>
        public async Task<bool> RemovedClientCashByClientIdAsync(Guid clientId)
        {
            // Every entry of the client is physically deleted, including ones already flagged as
            // removed.
            var items = await Repository.GetAll()
                .Where(s => s.EntityType == CashierEntityType.Client)
                .Where(s => s.EntityId == clientId)
                .ToListAsync();

            foreach (var x in items)
            {
                await Repository.HardDeleteAsync(x);
            }

            // The method always reports success once the loop ends, even when nothing was found.
            return true;
        }

        public async Task<bool> RemovedPaymentsByProjectId(Guid projectId)
        {
            // Removes every entry of the project, whatever its entity or type.
            var items = await Repository.GetAll()
                .Where(s => s.ProjectId == projectId)
                .ToListAsync();

            foreach (var x in items)
            {
                await Repository.HardDeleteAsync(x);
            }
            return true;
        }

        /// <summary>
        /// Hard-deletes all cash entries of the given supplier.
        /// </summary>
        public async Task<bool> RemovedSupplierCashByClientIdAsync(Guid supplierId)
        {
            // Only entries linked to a supplier with this id are deleted.
            var items = await Repository.GetAll()
                .Where(s => s.EntityType == CashierEntityType.Supplier)
                .Where(s => s.EntityId == supplierId)
                .ToListAsync();

            foreach (var x in items)
            {
                await Repository.HardDeleteAsync(x);
            }

            return true;
        }

        public async Task DeleteAsync(GetCashierDto cashierDto)
        {
            var Cash = await  Repository.GetAsync(cashierDto.Id);

            // Entries whose type compares at or below In are physically deleted. All others are
            // flagged IsRemoved and kept, which drops them from the balance and period sums above.
            if (Cash.TransactionType <= TransactionType.In)
            {
                await Repository.HardDeleteAsync(Cash);
            }
            else
            {
                Cash.IsRemoved = true;
                await Repository.UpdateAsync(Cash);
            }
        }
    }
}
