/*
 * Manages employee records and their dated pay-rate history for the current company. Reads start
 * from Filtered, which builds an untracked query from an optional status and search text;
 * CurrentRatesAsync then fetches, in one query, each listed employee's latest rate on or before
 * today, and Map joins it onto the DTO. Writes (SaveAsync, SetStatusAsync, AddRateAsync) validate
 * input, then change a tracked entity or insert a new one, and commit through the unit of work.
 * Salary and daily cost are never read from the employee row, only from the rate rows, which this
 * class only appends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;
using CytaVex.Infrastructure;
using CytaVex.Lists;

namespace CytaVex.Hr
{
    /// <summary>
    /// The staff master: who works for the company, since when, at what cost.
    /// </summary>
    public class EmployeeService : AppServiceBase, IEmployeeService
    {
        private readonly IRepository<Employee, Guid> _employees;
        private readonly IRepository<EmployeeRateChange, Guid> _rates;
        private readonly IRepository<Leave, Guid> _leaves;
        private readonly INumberSequenceService _numbers;
        private readonly IUnitOfWork _unitOfWork;

        public EmployeeService(
            IRepository<Employee, Guid> employees,
            IRepository<EmployeeRateChange, Guid> rates,
            IRepository<Leave, Guid> leaves,
            INumberSequenceService numbers,
            IUnitOfWork unitOfWork,
            ICurrentUser currentUser,
            ICurrentCompany currentCompany)
            : base(currentUser, currentCompany)
        {
            _employees = employees;
            _rates = rates;
            _leaves = leaves;
            _numbers = numbers;
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// The staff, as one unpaged list ordered by surname; the paged call
        /// is for the screen.
        /// </summary>
        public async Task<List<EmployeeDto>> GetEmployeesAsync(EmployeeStatus? status = null, string? search = null)
        {
            // No Skip or Take, so every matching employee is returned, sorted by last name and
            // then first name.
            var employees = await Filtered(status, search)
                .OrderBy(employee => employee.LastName)
                .ThenBy(employee => employee.FirstName)
                .ToListAsync();

            // Current rates, in one query for the whole list.
            var current = await CurrentRatesAsync(employees.Select(employee => employee.Id).ToList());
            // Employees with no rate effective yet are missing from the dictionary, so
            // GetValueOrDefault yields null and MonthlySalary and DailyCost stay null.
            return employees.Select(employee => Map(employee, current.GetValueOrDefault(employee.Id))).ToList();
        }

        /// <summary>One page of the staff list, with the counts the screen's header needs.</summary>
        public async Task<PagedEmployeesDto> GetPagedAsync(PagedEmployeesRequestDto input)
        {
            // The same filtered query feeds both counts and the page, and each await sends its own
            // database query.
            var query = Filtered(input.Status, input.Search);

            var total = await query.CountAsync();
            // Active is counted inside the status and search filters, so a request filtered to
            // Exited always reports zero active.
            var active = await query.CountAsync(employee => employee.Status != EmployeeStatus.Exited);

            // Sorting happens before Skip and Take, so the page is cut from the ordered set;
            // SkipCount 24 with MaxResultCount 12 returns rows 25 to 36.
            var employees = await Order.Apply(query, input)
                .Skip(input.SkipCount)
                .Take(input.MaxResultCount)
                .ToListAsync();

            // The page's current rates, in one query for the whole page.
            var current = await CurrentRatesAsync(employees.Select(employee => employee.Id).ToList());

            return new PagedEmployeesDto
            {
                TotalCount = total,
                ActiveCount = active,
                Items = employees
                    .Select(employee => Map(employee, current.GetValueOrDefault(employee.Id)))
                    .ToList(),
            };
        }

        /// <summary>
        /// The sort keys the screen may ask for.
        /// </summary>
        private static readonly SortKeyMap<Employee> Order = SortKeyMap<Employee>
            .KeyedBy("Employee", employee => employee.Id)
            .ThenBy(employee => employee.FirstName)
            .Add("Employee", employee => employee.LastName)
            .Add("Position", employee => employee.Position)
            .Add("Status", employee => employee.Status);

        /// <summary>
        /// Both filters are optional: a null status and a blank search leave the query unfiltered.
        /// </summary>
        private IQueryable<Employee> Filtered(EmployeeStatus? status, string? search)
        {
            var query = _employees.GetAll().AsNoTracking();
            if (status is { } wanted) query = query.Where(employee => employee.Status == wanted);
            if (!string.IsNullOrWhiteSpace(search))
            {
                // The needle is trimmed and lowercased, and each compared field is lowercased too,
                // so the match is a case-insensitive substring. Because the first and last names
                // are joined with a space, a search spanning the end of the first name and the
                // start of the last name still matches. Position is null-checked before ToLower;
                // Number is not.
                var needle = search.Trim().ToLower();
                query = query.Where(employee =>
                    (employee.FirstName + " " + employee.LastName).ToLower().Contains(needle)
                    || employee.Number.ToLower().Contains(needle)
                    || (employee.Position != null && employee.Position.ToLower().Contains(needle)));
            }
            return query;
        }

        public async Task<EmployeeDto> GetAsync(Guid id)
        {
            // This is an untracked read, since the entity is only mapped; an unknown id throws
            // EmployeeNotFound.
            var employee = await _employees.GetAll().AsNoTracking()
                .FirstOrDefaultAsync(candidate => candidate.Id == id)
                ?? throw new AppException("EmployeeNotFound");

            var rates = await CurrentRatesAsync([id]);
            return Map(employee, rates.GetValueOrDefault(id));
        }

        /// <summary>
        /// Create or update an employee. A new one gets its number from the
        /// sequence; an update carrying <c>RowVersion</c> is checked against
        /// the stored version.
        /// </summary>
        public async Task<EmployeeDto> SaveAsync(SaveEmployeeDto input)
        {
            // Input is validated before any lookup, so a nameless update fails without touching
            // the database.
            if (string.IsNullOrWhiteSpace(input.FirstName) || string.IsNullOrWhiteSpace(input.LastName))
                throw new AppException("EmployeeNeedsName");

            // Only Fixed contracts must carry an end date; other kinds may still send one, and it
            // is stored.
            if (input.ContractKind == EmployeeContractKind.Fixed && input.ContractEndAt is null)
                throw new AppException("EmployeeCddNeedsEnd");

            // Guid.Empty means insert. Any other id must already exist, so an unknown id throws
            // rather than creating a record. This load has no AsNoTracking, so the assignments
            // below are written by the later SaveChangesAsync.
            var employee = input.Id == Guid.Empty
                ? null
                : await _employees.FirstOrDefaultAsync(candidate => candidate.Id == input.Id)
                    ?? throw new AppException("EmployeeNotFound");

            // Arm the optimistic concurrency check with the version the caller read.
            ConcurrencyArming.ArmFor(_employees, employee, input);

            if (employee is null)
            {
                // The number and initial status are set only on creation: the number comes from
                // the sequence, and status is OnTrial for Trial contracts and Active otherwise.
                // Later saves never change status; only SetStatusAsync does.
                employee = new Employee
                {
                    Id = Guid.NewGuid(),
                    CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
                    Number = await _numbers.NextAsync("EMP"),
                    Status = input.ContractKind == EmployeeContractKind.Trial
                        ? EmployeeStatus.OnTrial
                        : EmployeeStatus.Active,
                };
                // The remaining fields are filled in below on this same instance, for new and
                // existing employees alike.
                await _employees.InsertAsync(employee);
            }

            // A changed name is stamped onto every leave of the employee.
            var renaming = employee.FirstName != input.FirstName.Trim()
                        || employee.LastName != input.LastName.Trim();

            // The renaming check above compares the trimmed input, so a name differing only by
            // surrounding spaces does not count as a rename.
            employee.FirstName = input.FirstName.Trim();
            employee.LastName = input.LastName.Trim();
            // Trimmed turns blank text into null, so a field cleared or sent as spaces is stored
            // as null.
            employee.Position = Trimmed(input.Position);
            // Time parts are dropped from both hire and contract-end dates.
            employee.HiredAt = input.HiredAt.Date;
            employee.ContractKind = input.ContractKind;
            employee.ContractEndAt = input.ContractEndAt?.Date;
            employee.Phone = Trimmed(input.Phone);
            employee.Email = Trimmed(input.Email);
            employee.Address = Trimmed(input.Address);
            employee.Rib = Trimmed(input.Rib);

            // An edit arriving without a photo keeps the one it had.
            employee.PhotoFileId = input.PhotoFileId ?? employee.PhotoFileId;
            // Unlike PhotoFileId, UserId is overwritten even when null, so an edit without it
            // unlinks the user.
            employee.UserId = input.UserId;
            // The value is stored as sent; the DTO defaults it to 30.
            employee.AnnualLeaveDays = input.AnnualLeaveDays;

            if (renaming)
            {
                // Only a rename loads the employee's leaves, as tracked entities, so their stamped
                // names go out in the same SaveChangesAsync as the employee.
                foreach (var leave in await _leaves.GetAll()
                    .Where(candidate => candidate.EmployeeId == employee.Id)
                    .ToListAsync())
                {
                    leave.StampEmployeeName(employee.FirstName, employee.LastName);
                }
            }

            // A single commit covers the employee, any inserted row and any restamped leaves.
            await _unitOfWork.SaveChangesAsync();
            // Rates are read after the save so the returned DTO carries the current salary.
            var current = await CurrentRatesAsync([employee.Id]);
            return Map(employee, current.GetValueOrDefault(employee.Id));
        }

        /// <summary>
        /// Set an employee's status. Exit stamps the exit date and its
        /// reason; any other status clears both.
        /// </summary>
        public async Task<EmployeeDto> SetStatusAsync(
            Guid id,
            EmployeeStatus status,
            DateTime? exitedAt = null,
            string? exitReason = null)
        {
            // A tracked load, because the status fields are changed and then saved.
            var employee = await _employees.FirstOrDefaultAsync(candidate => candidate.Id == id)
                ?? throw new AppException("EmployeeNotFound");

            // A reason is required only for Exited; the exit date may be omitted and then defaults
            // to today.
            if (status == EmployeeStatus.Exited && string.IsNullOrWhiteSpace(exitReason))
                throw new AppException("EmployeeExitNeedsReason");

            employee.Status = status;
            // Any non-exit status clears both exit fields, so moving an exited employee back to
            // Active erases the date and reason.
            employee.ExitedAt = status == EmployeeStatus.Exited
                ? (exitedAt?.Date ?? DateTime.Today)
                : null;
            // exitReason is non-blank here because the check above threw otherwise.
            employee.ExitReason = status == EmployeeStatus.Exited ? exitReason!.Trim() : null;

            await _unitOfWork.SaveChangesAsync();
            var current = await CurrentRatesAsync([id]);
            return Map(employee, current.GetValueOrDefault(id));
        }

        /// <summary>
        /// Append a rate change: new amounts in force from this date on.
        /// </summary>
        public async Task<EmployeeRateDto> AddRateAsync(Guid id, DateTime effectiveFrom, decimal monthlySalary, decimal dailyCost)
        {
            // Zero amounts are accepted; only negative ones are rejected.
            if (monthlySalary < 0 || dailyCost < 0)
                throw new AppException("EmployeeRateNeedsAmounts");

            // An existence check only; the loaded row is discarded.
            _ = await _employees.GetAll().AsNoTracking()
                .FirstOrDefaultAsync(candidate => candidate.Id == id)
                ?? throw new AppException("EmployeeNotFound");

            // Each employee has at most one rate per calendar day. The time is stripped before
            // comparing, so two changes on the same day at different hours collide.
            if (await _rates.GetAll().AsNoTracking()
                .AnyAsync(rate => rate.EmployeeId == id && rate.EffectiveFrom == effectiveFrom.Date))
                throw new AppException("EmployeeRateDateTaken");

            // EffectiveFrom is stored as a date, matching how RateAtAsync and CurrentRatesAsync
            // compare it.
            var change = new EmployeeRateChange
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
                EmployeeId = id,
                EffectiveFrom = effectiveFrom.Date,
                MonthlySalary = monthlySalary,
                DailyCost = dailyCost,
            };
            await _rates.InsertAsync(change);
            await _unitOfWork.SaveChangesAsync();
            return MapRate(change);
        }

        /// <summary>The whole rate history, newest first.</summary>
        public async Task<List<EmployeeRateDto>> GetRatesAsync(Guid id)
        {
            // There is no existence check, so an unknown id gives an empty list.
            var rates = await _rates.GetAll().AsNoTracking()
                .Where(rate => rate.EmployeeId == id)
                .OrderByDescending(rate => rate.EffectiveFrom)
                .ToListAsync();
            return rates.Select(MapRate).ToList();
        }

        /// <summary>
        /// The rate in force at a date: the latest one on or before it.
        /// Null when the date precedes their first recorded rate.
        /// </summary>
        public async Task<EmployeeRateDto?> RateAtAsync(Guid id, DateTime date)
        {
            // With rows effective at the start of two consecutive months, a date between them
            // returns the earlier row; a date before both returns null.
            var change = await _rates.GetAll().AsNoTracking()
                .Where(candidate => candidate.EmployeeId == id && candidate.EffectiveFrom <= date.Date)
                .OrderByDescending(candidate => candidate.EffectiveFrom)
                .FirstOrDefaultAsync();
            return change is null ? null : MapRate(change);
        }

        /// <summary>
        /// The rate in force today for a set of employees: each employee's
        /// latest row on or before today.
        /// </summary>
        private async Task<Dictionary<Guid, EmployeeRateChange>> CurrentRatesAsync(List<Guid> employeeIds)
        {
            // Rows effective after today are excluded, so a raise dated next month shows in lists
            // only once that day arrives.
            var today = DateTime.Today;
            var rows = await _rates.GetAll().AsNoTracking()
                .Where(rate => employeeIds.Contains(rate.EmployeeId) && rate.EffectiveFrom <= today)
                .ToListAsync();
            // Grouping and picking the latest row happen in memory on the fetched rows. An
            // employee with no qualifying row gets no key.
            return rows.GroupBy(rate => rate.EmployeeId)
                .ToDictionary(group => group.Key, group => group.OrderByDescending(rate => rate.EffectiveFrom).First());
        }

        private static string? Trimmed(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

        /// <summary>
        /// A null rate leaves MonthlySalary and DailyCost null; RowVersion is copied so a later
        /// save can be concurrency-checked.
        /// </summary>
        private static EmployeeDto Map(Employee employee, EmployeeRateChange? rate) => new()
        {
            Id = employee.Id,
            RowVersion = employee.RowVersion,
            Number = employee.Number,
            FirstName = employee.FirstName,
            LastName = employee.LastName,
            Position = employee.Position,
            HiredAt = employee.HiredAt,
            ContractKind = employee.ContractKind,
            ContractEndAt = employee.ContractEndAt,
            Phone = employee.Phone,
            Email = employee.Email,
            Address = employee.Address,
            Rib = employee.Rib,
            PhotoFileId = employee.PhotoFileId,
            UserId = employee.UserId,
            Status = employee.Status,
            ExitedAt = employee.ExitedAt,
            ExitReason = employee.ExitReason,
            AnnualLeaveDays = employee.AnnualLeaveDays,
            MonthlySalary = rate?.MonthlySalary,
            DailyCost = rate?.DailyCost,
        };

        private static EmployeeRateDto MapRate(EmployeeRateChange change) => new()
        {
            Id = change.Id,
            EffectiveFrom = change.EffectiveFrom,
            MonthlySalary = change.MonthlySalary,
            DailyCost = change.DailyCost,
        };
    }
}
