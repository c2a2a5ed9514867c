/*
 * Builds and edits a weekly, half-day timesheet for one site (a carrier reference) and locks or
 * unlocks whole weeks. Every date is first snapped to its Monday, so any day of a week maps to the
 * same grid and the same lock row. Reads show this site's cells next to what each employee logged
 * on other carriers that week. Writes go through SetAsync, which checks the value, the lock,
 * absences, public holidays and the one-day cap, then saves at once. Once a week is locked,
 * changes need a reason and record the author, and a cleared cell stays as a zero row.
 */
using CytaVex.Carriers;
using CytaVex.Domain;
using CytaVex.Hr;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

/// <summary>Le pointage journalier (par demi-journées) d'un site de travaux (forme consolidée ; l'héritage « chantier » lit et écrit la même grille et les mêmes tables).</summary>
public class TimeSheetService : AppServiceBase, ITimeSheetService
{
    private readonly IRepository<TimeEntry, Guid> _entries;
    private readonly IRepository<TimeSheetLock, Guid> _locks;
    private readonly IRepository<Employee, Guid> _employees;
    private readonly IEmployeeService _employeeService;
    private readonly ILeaveService _leaves;
    private readonly IPublicHolidayService _holidays;
    /// <summary>
    /// Nothing written through the repositories here is persisted until SaveChangesAsync is called
    /// on this unit of work.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;
    private readonly ICarrierRegistry _carriers;

    public TimeSheetService(
        IRepository<TimeEntry, Guid> entries, IRepository<TimeSheetLock, Guid> locks,
        IRepository<Employee, Guid> employees, IEmployeeService employeeService,
        ILeaveService leaves, IPublicHolidayService holidays, ICarrierRegistry carriers, IUnitOfWork unitOfWork,
        ICurrentUser currentUser, ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _entries = entries;
        _locks = locks;
        _employees = employees;
        _employeeService = employeeService;
        _leaves = leaves;
        _holidays = holidays;
        _carriers = carriers;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Returns one row per employee, ordered by last name then first name, with this site's
    /// fractions per day, their total cost, and a per-day summary of time logged elsewhere.
    /// </summary>
    public async Task<TimeWeekDto> GetWeekAsync(CarrierRef site, DateTime weekStart)
    {
        var monday = Monday(weekStart);
        var sunday = monday.AddDays(6);

        // Un salarié actif doit pouvoir figurer sur une nouvelle feuille, pas seulement ceux déjà saisis.
        var entries = await _entries.GetAll().AsNoTracking()
            .Where(entry => entry.CarrierType == site.Kind && entry.CarrierId == site.Id
                            && entry.Date >= monday && entry.Date <= sunday)
            .ToListAsync();
        // Employees who have left are kept only when they already have an entry on this site this
        // week, so past data stays visible.
        var employees = await _employees.GetAll().AsNoTracking()
            .Where(employee => employee.Status != EmployeeStatus.Left || entries.Select(entry => entry.EmployeeId).Contains(employee.Id))
            .OrderBy(employee => employee.LastName).ThenBy(employee => employee.FirstName)
            .ToListAsync();
        var lockRow = await LockRowAsync(monday);
        // Entries for the same week on any other carrier; they feed the Elsewhere summary and are
        // never editable from this grid.
        var elsewhere = await _entries.GetAll().AsNoTracking()
            .Where(entry => entry.Date >= monday && entry.Date <= sunday
                            && (entry.CarrierType != site.Kind || entry.CarrierId != site.Id))
            .ToListAsync();
        // Le nom du chantier ou de l'entité appartient à l'entité de pointage, jamais à l'écran.
        var otherNames = await NamesAsync(elsewhere);

        return new TimeWeekDto
        {
            WeekStart = monday,
            IsLocked = lockRow is not null,
            LockedBy = lockRow?.LockedBy,
            Rows = employees.Select(employee =>
            {
                var mine = entries.Where(entry => entry.EmployeeId == employee.Id).ToList();
                // TotalCost uses the daily cost captured when each cell was written, not today's
                // rate, e.g. 0.5 × 200 + 1 × 200 = 300.
                var row = new TimeWeekRowDto
                {
                    EmployeeId = employee.Id,
                    EmployeeName = (employee.FirstName + " " + employee.LastName).Trim(),
                    TotalCost = mine.Sum(entry => entry.Fraction * entry.DailyCostAtDate)
                };
                foreach (var entry in mine)
                {
                    // The slot is the offset from Monday, e.g. a Wednesday entry goes to index 2;
                    // stored dates have no time part, so the week filter keeps it between 0 and 6.
                    row.Fractions[(int) (entry.Date - monday).TotalDays] = entry.Fraction;
                }
                // Other-carrier entries are grouped per day; fractions are summed across sites and
                // the site names are joined with " · ", dropping carriers that have no reference
                // or name and removing duplicates.
                var here = elsewhere.Where(entry => entry.EmployeeId == employee.Id)
                    .GroupBy(entry => (int) (entry.Date - monday).TotalDays);
                foreach (var group in here)
                {
                    row.Elsewhere[group.Key] = new TimeElsewhereDto
                    {
                        Fraction = group.Sum(entry => entry.Fraction),
                        Sites = string.Join(" · ",
                            group.Select(entry => CarrierRef.Of(entry.CarrierType, entry.CarrierId))
                                .Where(carrier => carrier.HasValue)
                                .Select(carrier => otherNames.GetValueOrDefault(carrier!.Value, string.Empty))
                                .Where(name => !string.IsNullOrWhiteSpace(name)).Distinct())
                    };
                }
                return row;
            }).ToList()
        };
    }

    /// <summary>
    /// Resolves display names for all distinct carriers in one registry call, skipping entries
    /// whose carrier type and id do not form a CarrierRef.
    /// </summary>
    private async Task<IReadOnlyDictionary<CarrierRef, string>> NamesAsync(IReadOnlyCollection<TimeEntry> entries)
    {
        var carriers = entries.Select(entry => CarrierRef.Of(entry.CarrierType, entry.CarrierId))
            .Where(carrier => carrier.HasValue).Select(carrier => carrier!.Value).Distinct().ToList();
        return await _carriers.NamesAsync(carriers);
    }

    /// <summary>
    /// Writes one cell (employee, day, site); fraction 0 clears it, and a reason is required
    /// whenever the week is locked.
    /// </summary>
    public async Task SetAsync(CarrierRef site, Guid employeeId, DateTime date, decimal fraction, Guid? phaseId = null, string? reason = null)
    {
        // Only whole or half days are accepted, e.g. 0.25 or 1.5 is rejected.
        if (fraction != 0 && fraction != 0.5M && fraction != 1)
        {
            throw new AppException("TimeFractionInvalid");
        }
        var day = date.Date;
        var monday = Monday(day);
        // The lock is looked up by week start alone, so locking a week affects every site.
        var lockRow = await LockRowAsync(monday);
        var locked = lockRow is not null;
        if (locked && string.IsNullOrWhiteSpace(reason))
        {
            throw new AppException("TimeWeekLocked");
        }

        var existing = await _entries.FirstOrDefaultAsync(entry => entry.EmployeeId == employeeId && entry.Date == day
                                                                   && entry.CarrierType == site.Kind && entry.CarrierId == site.Id);
        // Clearing skips the absence, holiday and one-day checks, so a cell can always be emptied,
        // and clearing a cell that does not exist saves nothing.
        if (fraction == 0)
        {
            if (existing is null)
            {
                return;
            }
            if (locked)
            {
                // After locking, a cleared cell keeps a zero row carrying the reason and author.
                existing.Fraction = 0;
                existing.Reason = reason!.Trim();
                existing.AuthorizedBy = AuthorName();
            }
            else
            {
                await _entries.DeleteAsync(existing);
            }
            await _unitOfWork.SaveChangesAsync();
            return;
        }

        // Du pointage sur un jour d'absence ou de congé est interdit — l'employé
        // serait compté deux fois le même jour.
        if (await _leaves.IsAbsentAsync(employeeId, day))
        {
            throw new AppException("TimeOnAbsenceDay");
        }
        if (await _holidays.IsHolidayAsync(day))
        {
            throw new AppException("TimeOnHolidayDay");
        }

        // Une journée vaut une journée : on écarte la cellule éditée puisque son montant sera remplacé.
        var alreadyUsed = await _entries.GetAll().AsNoTracking()
            .Where(entry => entry.EmployeeId == employeeId && entry.Date == day
                            && (entry.CarrierType != site.Kind || entry.CarrierId != site.Id))
            .SumAsync(entry => entry.Fraction);
        // The cap counts this day across other carriers, e.g. 0.5 elsewhere plus 1 here is 1.5 and
        // fails, while 0.5 plus 0.5 passes.
        if (alreadyUsed + fraction > 1)
        {
            throw new AppException("TimeOverOneDay");
        }

        // The rate for that exact day is frozen on the entry; when no rate is found, the stored
        // cost is 0.
        var rate = await _employeeService.RateAtAsync(employeeId, day);
        if (existing is null)
        {
            // With no current company, CompanyId falls back to Guid.Empty.
            existing = new TimeEntry { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId ?? Guid.Empty, EmployeeId = employeeId, CarrierType = site.Kind, CarrierId = site.Id, Date = day };
            await _entries.InsertAsync(existing);
        }
        existing.Fraction = fraction;
        // A null phaseId keeps the phase already on the entry instead of clearing it.
        existing.PhaseId = phaseId ?? existing.PhaseId;
        existing.DailyCostAtDate = rate?.DailyCost ?? 0;
        if (locked)
        {
            // Toute correction après verrouillage laisse une trace datée et motivée.
            existing.Reason = reason!.Trim();
            existing.AuthorizedBy = AuthorName();
        }
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Replays each positive entry of the previous Monday–Sunday on this site one week later
    /// through SetAsync, with no reason. A locked target week, an absence, a holiday or the one-day
    /// cap makes that cell fail and count as skipped. Each cell is saved on its own, so a partial
    /// copy persists, and exceptions other than AppException stop the loop.
    /// </summary>
    public async Task<(int written, int skipped)> CopyPreviousWeekAsync(CarrierRef site, DateTime weekStart)
    {
        var monday = Monday(weekStart);
        var previous = monday.AddDays(-7);
        var source = await _entries.GetAll().AsNoTracking()
            .Where(entry => entry.CarrierType == site.Kind && entry.CarrierId == site.Id
                            && entry.Date >= previous && entry.Date < monday && entry.Fraction > 0)
            .ToListAsync();
        var copied = 0;
        var skipped = 0;
        foreach (var entry in source)
        {
            try
            {
                await SetAsync(site, entry.EmployeeId, entry.Date.AddDays(7), entry.Fraction, entry.PhaseId);
                copied++;
            }
            catch (AppException)
            {
                skipped++;
            }
        }
        return (copied, skipped);
    }

    /// <summary>
    /// Does nothing if the week is already locked; LockedAt uses local server time.
    /// </summary>
    public async Task LockWeekAsync(DateTime weekStart)
    {
        var monday = Monday(weekStart);
        if (await LockRowAsync(monday) is not null)
        {
            return;
        }
        await _locks.InsertAsync(new TimeSheetLock { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId ?? Guid.Empty, WeekStart = monday, LockedBy = AuthorName(), LockedAt = DateTime.Now });
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Does nothing when the week has no lock; the lock row is hard-deleted, so no trace of it
    /// remains.
    /// </summary>
    public async Task UnlockWeekAsync(DateTime weekStart)
    {
        var row = await _locks.FirstOrDefaultAsync(candidate => candidate.WeekStart == Monday(weekStart));
        if (row is null)
        {
            return;
        }
        await _locks.HardDeleteAsync(row);
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Zero rows left by clearing cells in a locked week are included here.
    /// </summary>
    public Task<List<TimeEntry>> EntriesAsync(CarrierRef site) =>
        _entries.GetAll().AsNoTracking()
            .Where(entry => entry.CarrierType == site.Kind && entry.CarrierId == site.Id)
            .OrderBy(entry => entry.Date).ToListAsync();

    /// <summary>
    /// Matches on the exact Monday at midnight, which is why every caller first normalizes with
    /// Monday.
    /// </summary>
    private Task<TimeSheetLock?> LockRowAsync(DateTime monday) =>
        _locks.GetAll().AsNoTracking().FirstOrDefaultAsync(candidate => candidate.WeekStart == monday);

    /// <summary>
    /// DayOfWeek counts Sunday as 0, so (day + 6) % 7 gives the days since Monday: Sunday 0→6,
    /// Monday 1→0, Wednesday 3→2; the time of day is dropped.
    /// </summary>
    private static DateTime Monday(DateTime date) => date.Date.AddDays(-(((int) date.DayOfWeek + 6) % 7));

    /// <summary>
    /// Falls back from the user name to the user id, then to "?".
    /// </summary>
    private string AuthorName() => !string.IsNullOrWhiteSpace(CurrentUser.UserName)
        ? CurrentUser.UserName!
        : CurrentUser.UserId?.ToString() ?? "?";
}
