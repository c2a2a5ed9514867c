/*
 * Manages cashier movements (cash, cheque and transfer receipts and payments) on top of a generic
 * CRUD base, and keeps the figures derived from them in step. Create and update first refuse dates
 * inside a locked accounting period and fill in the reference, cheque status and bank account.
 * They then save through the base, attach the carrier, post the movement, refresh invoice
 * settlement and recompute project and client statistics; those follow-up steps swallow their own
 * errors so the saved row stands. Removal is soft: it reverses the posting and removes the
 * schedules the movement allocated, while purge erases an already removed row for good. Read
 * methods share one filter builder for listings and totals, alongside balance and supplier spend
 * sums.
 */
using CytaVex.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Cashiers.Dtos;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using CytaVex.Projects;
using CytaVex.Treasury;
using CytaVex.Company;
using CytaVex.Infrastructure;
using CytaVex.Accounting;
using CytaVex.Lists;
using CytaVex.Projects.Statistics;
using CytaVex.Carriers;
using CytaVex.Clients;
using CytaVex.Purchases;

namespace CytaVex.Cashiers
{
    /// <summary>
    /// Relies on inherited members for the repository, CurrentUser, CurrentCompany, ObjectMapper
    /// and CommitAsync; the overrides below wrap the base create, update and delete with lock
    /// checks and follow-up refreshes.
    /// </summary>
    public class CashierAppService : CytaVex.CrudAppServiceBase<Cashier,
        GetCashierDto, Guid, CreateCashierDto, EditCashierDto>, ICashierAppService
    {
        /// <summary>
        /// Read only by DefaultBankAccountIdAsync, to pick an account when a movement arrives
        /// without one.
        /// </summary>
        private readonly IRepository<BankAccount, Guid> _bankAccounts;
        /// <summary>
        /// Supplies AccountingLockedUntil to EnsureAccountingUnlockedAsync.
        /// </summary>
        private readonly IRepository<Company.Company, Guid> _companyRepository;
        /// <summary>
        /// Issues the "REC" reference for a new movement whose reference is blank, numbered within
        /// the movement's year.
        /// </summary>
        private readonly INumberSequenceService _sequences;
        /// <summary>
        /// Books and reverses a movement's accounting entry; create and update post after the row
        /// is saved, and delete unposts after marking the row removed.
        /// </summary>
        private readonly ICashierPostingService _posting;
        /// <summary>
        /// Recomputes how much of an invoice is settled; called for the invoice a movement points
        /// at, and on update also for the invoice it pointed at before.
        /// </summary>
        private readonly IInvoiceSettlementService _settlement;
        private readonly IProjectStatisticsAppService _projectStatistics;
        /// <summary>
        /// These three schedule repositories hold rows tied to a movement by CashierId; removal
        /// deletes them through DeleteAsync and purge erases them with HardDeleteAsync.
        /// </summary>
        private readonly IRepository<ScheduleApartment, Guid> _apartmentSchedules;
        private readonly IRepository<SchedulePremise, Guid> _premiseSchedules;
        private readonly IRepository<ScheduleParking, Guid> _parkingSchedules;
        private readonly IClientStatsAppService _clientStats;
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Fills party names on mapped DTOs after a listing or detail load.
        /// </summary>
        private readonly ICashierPartyLookupService _parties;
        /// <summary>
        /// Queried only to turn DeleterUserId into a display name.
        /// </summary>
        private readonly IRepository<Authorization.Users.User, long> _users;
        /// <summary>
        /// Links movements to supplier due payments. Used to keep settlement rows out of supplier
        /// spend and to refuse removing a movement that carries an executed settlement.
        /// </summary>
        private readonly IRepository<SupplierDuePayment, Guid> _duePayments;

        public CashierAppService(
            IRepository<Cashier, Guid> repository, IRepository<BankAccount, Guid> bankAccounts,
            IRepository<Company.Company, Guid> companyRepository,
            INumberSequenceService sequences, ICashierPostingService posting,
            IInvoiceSettlementService settlement, IProjectStatisticsAppService projectStatistics,
            IRepository<ScheduleApartment, Guid> apartmentSchedules,
            IRepository<SchedulePremise, Guid> premiseSchedules,
            IRepository<ScheduleParking, Guid> parkingSchedules, IClientStatsAppService clientStats,
            IUnitOfWork unitOfWork, IRepository<Authorization.Users.User, long> users,
            IRepository<SupplierDuePayment, Guid> duePayments, ICashierPartyLookupService parties,
            ICurrentUser currentUser, ICurrentCompany currentCompany)
            : base(repository, unitOfWork, currentUser, currentCompany)
        {
            _duePayments = duePayments;
            _bankAccounts = bankAccounts;
            _companyRepository = companyRepository;
            _unitOfWork = unitOfWork;
            _sequences = sequences;
            _posting = posting;
            _settlement = settlement;
            _projectStatistics = projectStatistics;
            _apartmentSchedules = apartmentSchedules;
            _premiseSchedules = premiseSchedules;
            _parkingSchedules = parkingSchedules;
            _clientStats = clientStats;
            _users = users;
            _parties = parties;
        }

        /// <summary>
        /// Only active accounts count. A cheque takes the account flagged default for cheques,
        /// while a transfer or any other type takes the one flagged default for transfers. If no
        /// flagged account exists, the first by Label wins, so active accounts "B" and "A" with no
        /// flags give "A". With no active accounts the result is null and the movement keeps no
        /// account.
        /// </summary>
        private async Task<Guid?> DefaultBankAccountIdAsync(CashierType flow)
        {
            var accounts = await _bankAccounts.GetAll().AsNoTracking()
                .Where(account => account.IsActive)
                .ToListAsync();
            if (accounts.Count == 0)
            {
                return null;
            }

            var chosen = flow switch
            {
                CashierType.Cheque => accounts.FirstOrDefault(a => a.IsDefaultForCheques),
                CashierType.Transfer => accounts.FirstOrDefault(a => a.IsDefaultForTransfers),
                _ => accounts.FirstOrDefault(a => a.IsDefaultForTransfers),
            };
            chosen ??= accounts.OrderBy(a => a.Label).First();
            return chosen.Id;
        }

        /// <summary>
        /// Compares day parts only. With a lock ending on day L, a movement at 23:59 on L is
        /// refused and one at 00:00 on the next day passes. Without a current company, or with no
        /// lock date set, nothing is checked.
        /// </summary>
        private async Task EnsureAccountingUnlockedAsync(DateTime date)
        {
            if (!CurrentCompany.CompanyId.HasValue)
            {
                return;
            }

            var company = await _companyRepository.GetAsync(CurrentCompany.CompanyId.Value);
            if (company.AccountingLockedUntil.HasValue && date.Date <= company.AccountingLockedUntil.Value.Date)
            {
                throw new InvalidOperationException(
                    $"La période comptable est verrouillée jusqu'au {company.AccountingLockedUntil:dd/MM/yyyy}.");
            }
        }

        /// <summary>
        /// The lock check runs before anything is written. Defaults are filled on the input before
        /// the base saves it, and the carrier goes through a second save on the loaded entity.
        /// Posting and refreshes come last, once the row exists.
        /// </summary>
        public override async Task<GetCashierDto> CreateAsync(CreateCashierDto input)
        {
            await EnsureAccountingUnlockedAsync(input.Date);

            if (string.IsNullOrWhiteSpace(input.Reference))
            {
                // Only a blank or whitespace reference is replaced; a supplied one is kept as is.
                input.Reference = await _sequences.NextAsync("REC", input.Date.Year);
            }

            // A cheque with no status gets the enum's default value. Any other type has its status
            // cleared, so a status never stays on a cash or transfer row.
            input.ChequeStatus = input.CashierType == CashierType.Cheque ? (input.ChequeStatus ?? default(ChequeStatus)) : null;

            // Example: a cash Add with no account stays without one, while a cash Deposit or
            // Withdrawal, or any cheque or transfer, gets DefaultBankAccountIdAsync's pick. An
            // account given by the caller is never replaced.
            if (input.BankAccountId == null && (input.CashierType != CashierType.Cash
                || input.TransactionType is TransactionType.Deposit or TransactionType.Withdrawal))
            {
                input.BankAccountId = await DefaultBankAccountIdAsync(input.CashierType);
            }

            var created = await base.CreateAsync(input);

            // The base create has already saved, so the row is read back tracked for SetCarrier to
            // change it. The returned DTO's ProjectId is then set to the carrier's PromotionId so
            // the caller sees that project.
            if (input.EffectiveCarrier is { } carrier)
            {
                var row = await Repository.GetAll().FirstOrDefaultAsync(row => row.Id == created.Id);
                if (row != null)
                {
                    row.SetCarrier(carrier);
                    await Repository.UpdateAsync(row);
                    await _unitOfWork.SaveChangesAsync();
                    created.ProjectId = carrier.PromotionId;
                }
            }

            // Each of these steps swallows its own failures, so a posting, settlement or
            // statistics error leaves the movement in place. Project statistics are keyed by the
            // carrier's PromotionId, and client statistics run only when the movement's entity is
            // a client.
            await PostQuietlyAsync(created.Id);
            if (input.InvoiceId.HasValue)
            {
                await RefreshSettlementQuietlyAsync(input.InvoiceId.Value);
            }

            await RefreshProjectStatisticsQuietlyAsync(input.EffectiveCarrier?.PromotionId);
            await RefreshClientStatisticsQuietlyAsync(PayerOf(input.EntityType, input.EntityId));

            return created;
        }

        /// <summary>
        /// Recomputes once per distinct non-null project id; a failure for one project is swallowed
        /// and the loop goes on to the next.
        /// </summary>
        private async Task RefreshProjectStatisticsQuietlyAsync(params Guid?[] projectIds)
        {
            foreach (var projectId in Recomputable(projectIds))
            {
                try
                {
                    await _projectStatistics.UpdateProjectStatisticsAsync(projectId);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Same pattern for client payment totals, through CalculatePayment.
        /// </summary>
        private async Task RefreshClientStatisticsQuietlyAsync(params Guid?[] clientIds)
        {
            foreach (var clientId in Recomputable(clientIds))
            {
                try
                {
                    await _clientStats.CalculatePayment(clientId);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Drops nulls and duplicates, so (null, X, X) recomputes X once, as does passing the same
        /// project before and after an update.
        /// </summary>
        private static IEnumerable<Guid> Recomputable(Guid?[] ids) => ids.Where(id => id.HasValue).Select(id => id!.Value).Distinct();

        private async Task RefreshSettlementQuietlyAsync(Guid invoiceId)
        {
            try
            {
                await _settlement.RefreshAsync(invoiceId);
            }
            catch (Exception)
            {
                // Settlement is a derived read; a failed refresh must not undo
                // the cashier movement that prompted it.
            }
        }

        /// <summary>
        /// Only a client counts as payer; a supplier, any other entity type or a null type gives
        /// null and so no client recomputation.
        /// </summary>
        private static Guid? PayerOf(CashierEntityType? entityType, Guid? entityId) =>
            entityType == CashierEntityType.Client ? entityId : null;

        private async Task PostQuietlyAsync(Guid cashierId)
        {
            try
            {
                await _posting.PostAsync(cashierId);
            }
            catch (Exception)
            {
                // Posting failure must not undo the cashier row the user just entered.
            }
        }

        /// <summary>
        /// The lock is checked on the new date and, once the stored row is read, on its old date
        /// too, so a movement can be moved neither into nor out of a locked period. Example: with a
        /// lock ending on day L, moving a row dated L to L+5 still fails on the old date. The old
        /// invoice, project and payer are captured before the base update so both old and new ones
        /// get refreshed.
        /// </summary>
        public override async Task UpdateAsync(EditCashierDto input)
        {
            await EnsureAccountingUnlockedAsync(input.Date);

            var before = await Repository.GetAll().AsNoTracking()
                .Where(c => c.Id == input.Id)
                .Select(c => new
                {
                    c.InvoiceId,
                    c.EntityType,
                    c.EntityId,
                    c.ProjectId,
                    c.Date,
                })
                .FirstOrDefaultAsync();

            // For an unknown id the snapshot is null, the old-date check is skipped and the
            // refreshes below see only the new values.
            if (before != null)
            {
                await EnsureAccountingUnlockedAsync(before.Date);
            }

            // Same cheque status and bank account defaults as on creation.
            input.ChequeStatus = input.CashierType == CashierType.Cheque ? (input.ChequeStatus ?? default(ChequeStatus)) : null;

            if (input.BankAccountId == null && (input.CashierType != CashierType.Cash
                || input.TransactionType is TransactionType.Deposit or TransactionType.Withdrawal))
            {
                input.BankAccountId = await DefaultBankAccountIdAsync(input.CashierType);
            }

            await base.UpdateAsync(input);

            // Unlike creation, no DTO gets the project here, since update returns nothing.
            if (input.EffectiveCarrier is { } carrier)
            {
                var row = await Repository.GetAll().FirstOrDefaultAsync(row => row.Id == input.Id);
                if (row != null)
                {
                    row.SetCarrier(carrier);
                    await Repository.UpdateAsync(row);
                    await _unitOfWork.SaveChangesAsync();
                }
            }

            await PostQuietlyAsync(input.Id);
            // Example: moving a payment from invoice A to invoice B refreshes A here and B below.
            // Clearing the invoice refreshes A only, and keeping A refreshes it once, below.
            if (before?.InvoiceId is { } previousInvoice && previousInvoice != input.InvoiceId)
            {
                await RefreshSettlementQuietlyAsync(previousInvoice);
            }

            if (input.InvoiceId is { } invoiceId)
            {
                await RefreshSettlementQuietlyAsync(invoiceId);
            }

            // Old and new values are both recomputed and deduplicated by Recomputable, so a
            // movement switched between clients updates both clients' totals.
            await RefreshProjectStatisticsQuietlyAsync(before?.ProjectId, input.EffectiveCarrier?.PromotionId);
            await RefreshClientStatisticsQuietlyAsync(
                PayerOf(before?.EntityType, before?.EntityId),
                PayerOf(input.EntityType, input.EntityId));
        }

        /// <summary>
        /// Lists non-removed movements with project and name, newest first. The from bound compares
        /// against the start of its day, and to is widened to the start of the next day, exclusive,
        /// so a to value of 15:00 still takes in the whole of that day.
        /// </summary>
        public async Task<List<GetCashierDto>> GetCashiersInPeriodAsync(DateTime? from, DateTime? to)
        {
            var query = Repository.GetAll().AsNoTracking()
                .Include(c => c.Project)
                .Include(c => c.CashierName)
                .Where(c => !c.IsRemoved);

            if (from.HasValue)
            {
                query = query.Where(c => c.Date >= from.Value.Date);
            }

            if (to.HasValue)
            {
                var end = to.Value.Date.AddDays(1);
                query = query.Where(c => c.Date < end);
            }

            var result = await query.OrderByDescending(c => c.Date).ToListAsync();

            return ObjectMapper.Map<List<GetCashierDto>>(result);
        }

        /// <summary>
        /// Sums over non-removed movements: Add and CashIn count as money in, Sortie as money out,
        /// and other types such as Deposit or Withdrawal enter neither sum. Example: Add 100,
        /// CashIn 50 and Sortie 30 give 120.
        /// </summary>
        public async Task<decimal> GetOverAllBalance()
        {
            var add = await Repository.GetAll()
                .AsNoTracking()
                .Where(x => x.TransactionType == TransactionType.Add || x.TransactionType == TransactionType.CashIn)
                .Where(x => !x.IsRemoved)
                .SumAsync(x => x.Amount);

            var sortie = await Repository.GetAll()
                .Where(x => x.TransactionType == TransactionType.Sortie)
                .Where(x => !x.IsRemoved)
                .SumAsync(x => x.Amount);

            return Convert.ToDecimal(add) - Convert.ToDecimal(sortie);
        }

        /// <summary>
        /// Same sums limited to a date range, with a null bound leaving that side open. Unlike the
        /// listing filters, bounds are compared as full date-times, so an end at midnight leaves
        /// out later movements that day.
        /// </summary>
        public async Task<decimal> GetOverAllBalance(DateTime? start, DateTime? end)
        {
            var add = await Repository.GetAll()
                .AsNoTracking()
                .Where(x => ((start == null || x.Date >= start) && (end == null || x.Date <= end)))
                .Where(x => x.TransactionType == TransactionType.Add || x.TransactionType == TransactionType.CashIn)
                .Where(x => !x.IsRemoved)
                .SumAsync(x => x.Amount);

            var sortie = await Repository.GetAll()
                .Where(x => ((start == null || x.Date >= start) && (end == null || x.Date <= end)))
                .Where(x => x.TransactionType == TransactionType.Sortie)
                .Where(x => !x.IsRemoved)
                .SumAsync(x => x.Amount);

            return Convert.ToDecimal(add) - Convert.ToDecimal(sortie);
        }

        /// <summary>How much of each supplier has already been settled against <paramref name="carrier"/>.</summary>
        public async Task<IReadOnlyDictionary<Guid, decimal>> GetSupplierSpendAsync(CarrierRef carrier)
        {
            // Sortie rows produced by a supplier due payment are excluded by id rather
            // than only by TransactionType, so they are not counted twice.
            var settlements = Repository.GetAll()
                .Where(cashier => _duePayments.GetAll().Any(
                    payment => payment.CashierId == cashier.Id))
                .Select(cashier => cashier.Id);

            // Sums Amount per supplier over non-removed Sortie rows booked on this carrier kind
            // and id, with null amounts as zero. The settlements query stays unexecuted and is
            // composed into this one, so the exclusion runs on the server. Example: rows of 200
            // and 300 to one supplier give 500. A supplier with no rows is absent from the
            // dictionary rather than zero.
            var rows = await Repository.GetAll().AsNoTracking()
                .Where(x => x.TransactionType == TransactionType.Sortie
                    && !x.IsRemoved
                    && x.CarrierType == carrier.Kind
                    && x.CarrierId == carrier.Id
                    && x.EntityType == CashierEntityType.Supplier
                    && x.EntityId != null
                    && !settlements.Contains(x.Id))
                .GroupBy(x => x.EntityId!.Value)
                .Select(group => new { SupplierId = group.Key, Total = group.Sum(x => x.Amount ?? 0m) })
                .ToListAsync();

            return rows.ToDictionary(row => row.SupplierId, row => row.Total);
        }

        /// <summary>
        /// Sort columns GetCashiersAsync may apply by name, each tied to a Cashier expression, with
        /// CreationTime as a further ordering after the chosen key.
        /// </summary>
        private static readonly SortKeyMap<Cashier> Order = SortKeyMap<Cashier>.KeyedBy<Guid>("Date", cashier => cashier.Id)
            .DescendingByDefault()
            .ThenBy(cashier => cashier.CreationTime)
            .Add("Date", cashier => cashier.Date)
            .Add("Amount", cashier => cashier.Amount)
            .Add("Entity", cashier => cashier.EntityType)
            .Add("Project", cashier => cashier.Project.Name)
            .Add("Type", cashier => cashier.TransactionType)
            .Add("Nature", cashier => cashier.CashierType);

        /// <summary>
        /// Builds the query shared by listing and totals. Each filter applies only when its input
        /// is set, so an empty request returns every row, removed ones included. EndDate is moved
        /// to the start of the next day and compared with &lt;, so EndDate equal to StartDate
        /// selects that one whole day.
        /// </summary>
        private IQueryable<Cashier> Filtered(PagedCashierResultRequestDto input)
        {
            var startDate = input.StartDate?.Date;
            var endDate = input.EndDate?.Date.AddDays(1);

            var query = Repository.GetAll();

            // Loading relations and turning off tracking are left to the caller's flags.
            if (input.IsLoadWithRelationships)
            {
                query = query.Include(x => x.CashierName).Include(x => x.Project);
            }

            if (input.IsLoadWithOutTracking)
            {
                query = query.AsNoTracking();
            }

            query = query.Where(x => (startDate == null || x.Date >= startDate) && (endDate == null || x.Date < endDate));

            if (input.ProjectId.HasValue)
            {
                query = query.Where(x => x.ProjectId == input.ProjectId);
            }

            if (input.CashierType.HasValue)
            {
                query = query.Where(x => x.CashierType == input.CashierType);
            }

            if (input.BankAccountId.HasValue)
            {
                query = query.Where(x => x.BankAccountId == input.BankAccountId);
            }

            // A property filter needs both type and id; either one alone is ignored.
            if (input.PropertyType.HasValue && input.PropertyId.HasValue)
            {
                query = query.Where(x => x.PropertyType == input.PropertyType && x.PropertyId == input.PropertyId);
            }

            if (input.TransactionType.HasValue)
            {
                query = query.Where(x => x.TransactionType == input.TransactionType);
            }

            if (input.EntityType.HasValue)
            {
                query = query.Where(x => x.EntityType == input.EntityType);
            }

            // ClientId is honoured only when EntityType is Client, and SupplierId only when it is
            // Supplier; a ClientId sent without an entity type has no effect.
            if (input.EntityType == CashierEntityType.Client)
            {
                if (input.ClientId.HasValue)
                {
                    query = query.Where(x =>
                        x.EntityType == CashierEntityType.Client && x.EntityId == input.ClientId);
                }
            }

            if (input.EntityType == CashierEntityType.Supplier)
            {
                if (input.SupplierId.HasValue)
                {
                    query = query.Where(x =>
                        x.EntityType == CashierEntityType.Supplier && x.EntityId == input.SupplierId);
                }
            }

            if (input.CashierNameId.HasValue)
            {
                query = query.Where(x => x.CashierNameId == input.CashierNameId);
            }

            // The search is trimmed and matched as a substring of comment, reference, project name
            // or cashier name. The null checks let rows without a project or name still match on
            // the other fields.
            if (!string.IsNullOrWhiteSpace(input.Search))
            {
                var search = input.Search.Trim();
                query = query.Where(x =>
                    (x.Comment != null && x.Comment.Contains(search)) ||
                    (x.Reference != null && x.Reference.Contains(search)) ||
                    (x.Project != null && x.Project.Name.Contains(search)) ||
                    (x.CashierName != null && x.CashierName.Name.Contains(search)));
            }

            return query;
        }

        /// <summary>Encaissements vs décaissements on the filtered set, grouped
        /// server-side.</summary>
        public async Task<Dictionary<TransactionType, decimal>> GetTotalsByTypeAsync(PagedCashierResultRequestDto input)
        {
            // Unlike the listing, removed rows are left out here and a null amount counts as zero.
            // Types absent from the filtered set have no key in the result.
            var grouped = await Filtered(input)
                .Where(x => !x.IsRemoved)
                .GroupBy(x => x.TransactionType)
                .Select(g => new { Type = g.Key, Amount = g.Sum(x => x.Amount ?? 0) })
                .ToListAsync();

            return grouped.ToDictionary(x => x.Type, x => x.Amount);
        }

        /// <summary>
        /// The total is counted before ordering and paging, so it covers the whole filtered set;
        /// with IsPageResult false every matching row is returned. Because Filtered keeps removed
        /// rows, their deleter names are filled in, and party names follow through the lookup
        /// service.
        /// </summary>
        public async Task<PagedResultDto<GetCashierDto>> GetCashiersAsync(PagedCashierResultRequestDto input)
        {
            var query = Filtered(input);

            var totalCount = await query.CountAsync();
            query = Order.Apply(query, input);

            if (input.IsPageResult)
            {
                query = query.Skip(input.SkipCount).Take(input.MaxResultCount);
            }

            var entities = await query.ToListAsync();
            var mapped = ObjectMapper.Map<List<GetCashierDto>>(entities);
            await NameWhoStruckThemOutAsync(mapped);
            await _parties.FillNamesAsync(mapped);

            return new PagedResultDto<GetCashierDto>(totalCount, mapped);
        }

        /// <summary>
        /// Put a username where the mapper left a bare user id.
        ///
        /// One query for the whole page rather than one per row.
        /// </summary>
        private async Task NameWhoStruckThemOutAsync(List<GetCashierDto> dtos)
        {
            // Collects distinct deleter ids so one query serves the whole page; with none, no
            // query runs.
            var ids = dtos.Where(d => d.DeleterUserId.HasValue).Select(d => d.DeleterUserId!.Value).Distinct().ToList();
            if (ids.Count == 0)
            {
                return;
            }

            // A blank Name falls back to UserName. An id with no matching user leaves
            // DeletedByName as the mapper set it.
            var names = (await _users.GetAll().AsNoTracking()
                .Where(u => ids.Contains(u.Id))
                .Select(u => new { u.Id, u.Name, u.UserName })
                .ToListAsync()).ToDictionary(u => u.Id, u => string.IsNullOrWhiteSpace(u.Name) ? u.UserName : u.Name);

            foreach (var dto in dtos)
            {
                if (dto.DeleterUserId is { } id && names.TryGetValue(id, out var name))
                {
                    dto.DeletedByName = name;
                }
            }
        }

        /// <summary>
        /// Removes each of a client's movements through DeleteAsync, so each row goes through the
        /// same checks, reversal and refreshes as a single removal. Already removed rows return
        /// early. A row carrying a supplier settlement throws, and rows handled before it stay
        /// removed because each DeleteAsync commits. Returns true once the loop ends.
        /// </summary>
        public async Task<bool> RemovedClientCashByClientIdAsync(Guid clientId)
        {
            var cashiers = await Repository
                .GetAll()
                .Where(s => s.EntityType == CashierEntityType.Client && s.EntityId == clientId)
                .ToListAsync();

            foreach (var cashier in cashiers)
            {
                await DeleteAsync(cashier.Id);
            }

            return true;
        }


        /// <summary>
        /// Same one-by-one removal for every movement of a project.
        /// </summary>
        public async Task<bool> RemovedPaymentsByProjectId(Guid projectId)
        {
            var cashiers = await Repository
                .GetAll()
                .Where(s => s.ProjectId == projectId)
                .ToListAsync();

            foreach (var cashier in cashiers)
            {
                await DeleteAsync(cashier.Id);
            }

            return true;
        }

        /// <summary>
        /// Same one-by-one removal for a supplier's movements, matched on EntityType Supplier and
        /// EntityId.
        /// </summary>
        public async Task<bool> RemovedSupplierCashByClientIdAsync(Guid supplierId)
        {
            var cashiers = await Repository
                .GetAll()
                .Where(s => s.EntityType == CashierEntityType.Supplier && s.EntityId == supplierId)
                .ToListAsync();

            foreach (var cashier in cashiers)
            {
                await DeleteAsync(cashier.Id);
            }

            return true;
        }

        /// <summary>Whether a booked movement still carries a supplier settlement.</summary>
        public Task<Guid?> SupplierSettlementDueOfAsync(Guid cashierId) => _duePayments.GetAll()
            .AsNoTracking()
            .Where(payment => payment.CashierId == cashierId
                && payment.Status == SupplierPaymentStatus.Executed)
            .Select(payment => (Guid?)payment.SupplierPaymentDueId)
            .FirstOrDefaultAsync();

        /// <summary>
        /// Never a hard delete: the movement disappears from cash listing and its booking
        /// is reversed, but it stays in the database.
        ///
        /// A row that already carries a supplier settlement is refused.
        /// </summary>
        public override async Task DeleteAsync(Guid id)
        {
            var cashier = await Repository.GetAsync(id);

            // A second removal of the same movement does nothing, so repeated calls neither throw
            // nor reverse the posting twice.
            if (cashier.IsRemoved)
            {
                return;
            }

            // A movement linked to an executed supplier payment is refused. A linked payment with
            // any other status does not block removal.
            if (await SupplierSettlementDueOfAsync(id) is not null)
            {
                throw new AppException("CashierIsSupplierSettlement");
            }
            await EnsureAccountingUnlockedAsync(cashier.Date);

            // The row is marked rather than deleted, with the time in UTC and the current user
            // recorded; listings later show that user as DeletedByName.
            cashier.IsRemoved = true;
            cashier.DeletionTime = DateTime.UtcNow;
            cashier.DeleterUserId = CurrentUser.UserId;
            await Repository.UpdateAsync(cashier);

            try
            {
                await _posting.UnpostAsync(id);
            }
            catch (Exception)
            {
                // Soft removal stands even if the reversing booking fails.
            }

            if (cashier.InvoiceId is { } invoiceId)
            {
                await RefreshSettlementQuietlyAsync(invoiceId);
            }

            // Schedules tied to this movement are removed and their clients collected along with
            // the movement's own client payer, so each affected client is recomputed once.
            var affectedClients = await RemoveSchedulesOfAsync(id);

            var payerId = PayerOf(cashier.EntityType, cashier.EntityId);
            if (payerId.HasValue)
            {
                affectedClients.Add(payerId.Value);
            }

            // Statistics are recomputed only after CommitAsync, and project statistics use the
            // movement's stored ProjectId.
            await CommitAsync();

            await RefreshClientStatisticsQuietlyAsync(affectedClients.Select(client => (Guid?)client).ToArray());
            await RefreshProjectStatisticsQuietlyAsync(cashier.ProjectId);
        }

        /// <summary>
        /// Erase a removed movement from the database for good.
        ///
        /// Only runs once the movement has been removed: a movement that still
        /// stands must be removed first. The schedules it allocated are erased too.
        ///
        /// The caller decides <em>when</em> this may run; nothing here checks it.
        /// </summary>
        public async Task PurgeAsync(Guid id)
        {
            var cashier = await Repository.GetAsync(id);

            // A standing movement is refused, so the reversal and schedule removal done by
            // DeleteAsync have always run before a purge.
            if (!cashier.IsRemoved)
            {
                throw new AppException("CashierPurgeNeedsRemovedFirst");
            }

            // The accounting lock applies to purge too, by the movement's own date.
            await EnsureAccountingUnlockedAsync(cashier.Date);

            // IgnoreQueryFilters lets these queries reach schedule rows that global query filters
            // would otherwise hide, so schedules removed during DeleteAsync are still found and
            // erased.
            var apartmentSchedules = await _apartmentSchedules.GetAll().IgnoreQueryFilters()
                .Where(s => s.CashierId == id).ToListAsync();
            foreach (var schedule in apartmentSchedules)
            {
                await _apartmentSchedules.HardDeleteAsync(schedule);
            }

            var premiseSchedules = await _premiseSchedules.GetAll().IgnoreQueryFilters()
                .Where(s => s.CashierId == id).ToListAsync();
            foreach (var schedule in premiseSchedules)
            {
                await _premiseSchedules.HardDeleteAsync(schedule);
            }

            var parkingSchedules = await _parkingSchedules.GetAll().IgnoreQueryFilters()
                .Where(s => s.CashierId == id).ToListAsync();
            foreach (var schedule in parkingSchedules)
            {
                await _parkingSchedules.HardDeleteAsync(schedule);
            }

            // The payer is read before the row is erased, and only that client's statistics are
            // refreshed afterwards.
            var payer = PayerOf(cashier.EntityType, cashier.EntityId);

            await Repository.HardDeleteAsync(cashier);
            await CommitAsync();

            await RefreshClientStatisticsQuietlyAsync(payer);
        }

        /// <summary>
        /// Deletes, through each repository's DeleteAsync, the apartment, premise and parking
        /// schedules pointing at the movement and returns the distinct client ids they belonged to;
        /// schedules without a client add nothing. Nothing is saved here: DeleteAsync commits
        /// afterwards.
        /// </summary>
        private async Task<HashSet<Guid>> RemoveSchedulesOfAsync(Guid cashierId)
        {
            var clients = new HashSet<Guid>();

            var apartmentSchedules = await _apartmentSchedules.GetAll()
                .Where(s => s.CashierId == cashierId)
                .ToListAsync();

            foreach (var schedule in apartmentSchedules)
            {
                if (schedule.ClientId is { } clientId)
                {
                    clients.Add(clientId);
                }

                await _apartmentSchedules.DeleteAsync(schedule);
            }

            var premiseSchedules = await _premiseSchedules.GetAll()
                .Where(s => s.CashierId == cashierId)
                .ToListAsync();

            foreach (var schedule in premiseSchedules)
            {
                if (schedule.ClientId is { } clientId)
                {
                    clients.Add(clientId);
                }

                await _premiseSchedules.DeleteAsync(schedule);
            }

            var parkingSchedules = await _parkingSchedules.GetAll()
                .Where(s => s.CashierId == cashierId)
                .ToListAsync();

            foreach (var schedule in parkingSchedules)
            {
                if (schedule.ClientId is { } clientId)
                {
                    clients.Add(clientId);
                }

                await _parkingSchedules.DeleteAsync(schedule);
            }

            return clients;
        }


        /// <summary>
        /// Settlement rows come from InvoiceSettlementMath.Rows over all movements, filtered to
        /// this invoice and sorted newest first, then copied field by field into DTOs.
        /// </summary>
        public async Task<List<InvoiceSettlementDto>> GetInvoiceSettlementsAsync(Guid invoiceId)
        {
            var rows = await InvoiceSettlementMath.Rows(Repository.GetAll().AsNoTracking())
                .Where(row => row.InvoiceId == invoiceId)
                .OrderByDescending(row => row.Date)
                .ToListAsync();

            return rows.Select(row => new InvoiceSettlementDto
            {
                CashierId = row.CashierId,
                Date = row.Date,
                Means = row.Means,
                PieceNumber = row.PieceNumber,
                Received = row.Received,
                StampDuty = row.StampDuty,
                Amount = row.Amount,
            }).ToList();
        }

        /// <summary>
        /// Loads one movement with its name and project, maps it, and fills party names through the
        /// same lookup as the listing, passing a one-item array.
        /// </summary>
        public async Task<GetCashierDto> GetFullCashierDetails(Guid id)
        {
            var row = await Repository.GetAll()
                .Include(c => c.CashierName)
                .Include(c => c.Project)
                .FirstOrDefaultAsync(c => c.Id == id);

            var dto = ObjectMapper.Map<GetCashierDto>(row);
            await _parties.FillNamesAsync(new[] { dto });
            return dto;
        }
    }
}
