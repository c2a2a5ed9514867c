/*
 * Manages employee leave: seeding and editing leave kinds, computing a yearly balance, listing and
 * paging leaves, and moving a leave from pending to approved, rejected or cancelled. Requests and
 * recordings both go through BuildAsync, which checks the period, overlap with approved leaves and
 * the working-day count, then insert and save before any approval. A request hands
 * ApproveInternalAsync to the validation service as its action, while a recording approves at
 * once. Approval adds a holiday agenda entry linked through AgendaId, and cancellation refunds
 * days and removes or shortens that entry. Balance and absence checks both read approved and
 * cancelled leaves, a cancelled one counting only the days not refunded.
 */
using CytaVex.Domain;
using CytaVex.Lists;
using CytaVex.Validations;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Hr;

// Leave requests and their balance per employee
public class LeaveService(
    IRepository<LeaveType, Guid> types,
    IRepository<Leave, Guid> leaves,
    IRepository<Employee, Guid> employees,
    IRepository<Agenda.Agenda, Guid> agenda,
    IPublicHolidayService holidays,
    IValidationService validations,
    IUnitOfWork unitOfWork,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany) : AppServiceBase(currentUser, currentCompany), ILeaveService
{
    // Default kinds, seeded on the first demand
    private static readonly (string Name, bool CountsAgainstBalance)[] DefaultTypes =
    [
        ("Congé annuel", true),
        ("Maladie", true),
        ("Sans solde", false),
        ("Exceptionnel", true)
    ];

    /// <summary>
    /// Static with a single slot, so every instance in the process shares it and only one caller at
    /// a time can run the seeding in EnsureTypesAsync.
    /// </summary>
    private static readonly SemaphoreSlim TypeSeedGate = new(1, 1);

    /// <summary>
    /// Read by GetPagedAsync through Order.Apply with the paging input before Skip and Take. Each
    /// Add call ties a column name to a leave field, and the Employee column sorts on the stamped
    /// EmployeeName through AddNullsLast.
    /// </summary>
    private static readonly SortKeyMap<Leave> Order =
        SortKeyMap<Leave>
            .KeyedBy("Employee", leave => leave.Id)
            .ThenBy(leave => leave.From)
            .AddNullsLast("Employee", leave => leave.EmployeeName)
            .Add("Period", leave => leave.From)
            .Add("Days", leave => leave.Days)
            .Add("Status", leave => leave.Status)
            .Add("Note", leave => leave.Note);

    // Kinds present on the establishment
    public async Task<List<LeaveTypeDto>> GetTypesAsync(bool includeInactive = false)
    {
        // Seeding runs before the read, so the very first call already returns the default kinds.
        await EnsureTypesAsync();
        // With includeInactive true the filter passes every row, so inactive kinds are listed too,
        // sorted by name.
        var found = await types.GetAll()
            .AsNoTracking()
            .Where(type => includeInactive || type.IsActive)
            .OrderBy(type => type.Name)
            .ToListAsync();
        return found.Select(MapType).ToList();
    }

    public async Task<LeaveTypeDto> SaveTypeAsync(Guid id, string name, bool countsAgainstBalance, bool isActive)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new AppException("LeaveTypeNeedsName");
        }

        // Guid.Empty means create a new kind. Any other id must already exist, and an unknown one
        // throws instead of creating a row.
        var type = id == Guid.Empty
            ? null
            : await types.FirstOrDefaultAsync(candidate => candidate.Id == id)
              ?? throw new AppException("LeaveTypeNotFound");
        if (type is null)
        {
            type = new LeaveType { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId ?? Guid.Empty };
            // New and existing kinds then get the same field assignments and are saved by the one
            // SaveChangesAsync below.
            await types.InsertAsync(type);
        }

        // The name is only trimmed. No uniqueness check is made, so two kinds may share a name.
        type.Name = name.Trim();
        type.CountsAgainstBalance = countsAgainstBalance;
        type.IsActive = isActive;
        await unitOfWork.SaveChangesAsync();
        return MapType(type);
    }

    // Entitlement is prorated from the hiring month in the hiring year and is consumed by approved
    // counting leaves; cancelled ones count for the days not refunded.
    public async Task<LeaveBalanceDto> BalanceAsync(Guid employeeId, int year)
    {
        var employee = await employees.GetAll().AsNoTracking()
                           .FirstOrDefaultAsync(candidate => candidate.Id == employeeId)
                       ?? throw new AppException("EmployeeNotFound");
        // Years after the hiring year get the full AnnualLeaveDays.
        decimal entitled = employee.AnnualLeaveDays;
        if (employee.HiredAt.Year == year)
        {
            // Prorated on the months left, the hiring month included. With 24 days and hiring in
            // April: 24 × 9 / 12 = 18.0. Hiring in December gives 2.0. Math.Round keeps one
            // decimal, so 25 days from August gives 25 × 5 / 12 = 10.4166…, rounded to 10.4.
            entitled = Math.Round(entitled * (13 - employee.HiredAt.Month) / 12m, 1);
        }
        else if (employee.HiredAt.Year > year)
        {
            // Years before hiring give no entitlement at all.
            entitled = 0;
        }

        // Inactive kinds are included, so an inactive counting kind still consumes balance.
        var countingTypes = await CountingTypeIdsAsync();
        // A leave is charged to the year of its From date as a whole, so one spanning 30 December
        // to 3 January counts entirely in the earlier year. The sum runs in memory after
        // ToListAsync. A cancelled leave with Days 5 and RefundedDays 2 adds 3, and a null
        // RefundedDays adds its full Days. Pending leaves are not counted.
        var taken = (await leaves.GetAll()
                .AsNoTracking()
                .Where(leave => leave.EmployeeId == employeeId
                                && countingTypes.Contains(leave.TypeId)
                                && leave.From.Year == year
                                && (leave.Status == LeaveStatus.Approved || leave.Status == LeaveStatus.Cancelled))
                .ToListAsync())
            .Sum(leave => leave.Status == LeaveStatus.Cancelled
                ? leave.Days - leave.RefundedDays.GetValueOrDefault()
                : leave.Days);
        return new LeaveBalanceDto { Year = year, Entitled = entitled, Taken = taken };
    }

    public async Task<List<LeaveDto>> GetLeavesAsync(Guid? employeeId = null, DateTime? from = null,
        DateTime? to = null, LeaveStatus? status = null)
    {
        // Returns every matching leave, newest start first, without paging.
        var leaves = await Filtered(employeeId, from, to, status)
            .OrderByDescending(leave => leave.From)
            .ToListAsync();
        return await NamedAsync(leaves);
    }

    public async Task<PagedResultDto<LeaveDto>> GetPagedAsync(PagedLeavesRequestDto input)
    {
        var query = Filtered(input.EmployeeId, input.From, input.To, input.Status);
        // Counted before ordering and paging, so total is the full filtered count, not the page
        // size.
        var total = await query.CountAsync();
        var leaves = await Order.Apply(query, input).Skip(input.SkipCount).Take(input.MaxResultCount)
            .ToListAsync();
        return new PagedResultDto<LeaveDto>(total, await NamedAsync(leaves));
    }

    /// <summary>
    /// Each given filter narrows the query with AND, and a null filter is skipped. The dates select
    /// leaves that overlap the window, not ones contained in it.
    /// </summary>
    private IQueryable<Leave> Filtered(Guid? employeeId, DateTime? from, DateTime? to, LeaveStatus? status)
    {
        var query = leaves.GetAll().AsNoTracking();
        if (employeeId is { } wanted)
        {
            query = query.Where(leave => leave.EmployeeId == wanted);
        }

        if (from is { } begin)
        {
            // Keeps leaves that end on or after the window start. A leave from the 5th to the 12th
            // passes a from of the 10th.
            query = query.Where(leave => leave.To >= begin);
        }

        if (to is { } end)
        {
            // Keeps leaves that start on or before the window end.
            query = query.Where(leave => leave.From <= end);
        }

        if (status is { } state)
        {
            query = query.Where(leave => leave.Status == state);
        }

        return query;
    }

    private async Task<List<LeaveDto>> NamedAsync(List<Leave> leaves)
    {
        var typeIds = leaves.Select(leave => leave.TypeId).Distinct().ToList();
        // One query resolves the names of every distinct kind on the page instead of one lookup
        // per leave.
        var typeNames = await types.GetAll().AsNoTracking()
            .Where(type => typeIds.Contains(type.Id))
            .ToDictionaryAsync(type => type.Id, type => type.Name);
        // A kind missing from the lookup yields an empty type name. The employee name comes from
        // the stamped EmployeeName, with empty string for null.
        return leaves.Select(leave => Map(leave, leave.EmployeeName ?? string.Empty,
            typeNames.GetValueOrDefault(leave.TypeId, string.Empty))).ToList();
    }

    public async Task<LeaveDto> RequestAsync(Guid employeeId, Guid typeId, DateTime from, DateTime to,
        string? note = null)
    {
        var leave = await BuildAsync(employeeId, typeId, from, to, note);
        await leaves.InsertAsync(leave);
        // Saved as pending first, so the validation act and the approval callback can refer to a
        // stored leave by its Id.
        await unitOfWork.SaveChangesAsync();

        // FirstAsync is expected to succeed here, since BuildAsync already threw if the employee
        // or kind was missing.
        var employee = await employees.GetAll().AsNoTracking().FirstAsync(candidate => candidate.Id == employeeId);
        var type = await types.GetAll().AsNoTracking().FirstAsync(candidate => candidate.Id == typeId);
        // ApproveInternalAsync is passed as the action to run on approval, and leave.Days as the
        // amount the act is measured by.
        await validations.SubmitOrExecuteAsync(ValidationActType.LeaveRequest, leave.Days,
            $"{employee.Number} — {employee.FirstName} {employee.LastName} — {type.Name} — {from:dd/MM/yyyy} → {to:dd/MM/yyyy}",
            leave.Id, () => ApproveInternalAsync(leave.Id));
        // Reloaded because the validation step may already have approved the leave, so the
        // returned status is the stored one.
        return Map(await ReloadAsync(leave.Id), $"{employee.FirstName} {employee.LastName}".Trim(), type.Name);
    }

    public async Task<LeaveDto> RecordAsync(Guid employeeId, Guid typeId, DateTime from, DateTime to,
        string? note = null, Guid? justificationFileId = null)
    {
        var leave = await BuildAsync(employeeId, typeId, from, to, note, justificationFileId);
        await leaves.InsertAsync(leave);
        await unitOfWork.SaveChangesAsync();
        // A recording skips validation and is approved at once, which also creates its agenda
        // entry.
        await ApproveInternalAsync(leave.Id);
        return Map(await ReloadAsync(leave.Id), string.Empty, string.Empty);
    }

    // Decides a request stored on its own (no validation involved), or routes the decision
    // through the validations below when one is pending
    public async Task DecideAsync(Guid leaveId, bool approved, string? reason = null)
    {
        var leave = await leaves.FirstOrDefaultAsync(candidate => candidate.Id == leaveId)
                    ?? throw new AppException("LeaveNotFound");
        // Only pending leaves can be decided. Approved, rejected and cancelled ones throw.
        if (leave.Status != LeaveStatus.Pending)
        {
            throw new AppException("LeaveAlreadyDecided");
        }

        if (!approved && string.IsNullOrWhiteSpace(reason))
        {
            throw new AppException("LeaveRejectionNeedsReason");
        }

        // The reason is stored before the validation step, so it is kept whichever way the
        // decision goes.
        leave.DecisionReason = string.IsNullOrWhiteSpace(reason) ? null : reason.Trim();
        await unitOfWork.SaveChangesAsync();

        // When a validation act is pending, it is approved or rejected first. ApplyDecisionAsync
        // still runs after it. Because ApplyDecisionAsync and ApproveInternalAsync return early
        // once the leave is no longer pending, a leave the validation step already approved is not
        // approved twice.
        if (await validations.FindPendingAsync(ValidationActType.LeaveRequest, leaveId) is { } act)
        {
            if (approved)
            {
                await validations.ApproveAsync(act, reason);
            }
            else
            {
                await validations.RejectAsync(act, reason);
            }
        }

        await ApplyDecisionAsync(leaveId, approved);
    }

    // Applies the outcome whatever the decision came from: a direct decision, or the last approval of
    // a validation circuit.
    public async Task ApplyDecisionAsync(Guid leaveId, bool approved)
    {
        var leave = await leaves.FirstOrDefaultAsync(candidate => candidate.Id == leaveId);
        // Returns quietly on a missing or already decided leave, so repeated or late calls change
        // nothing.
        if (leave is null || leave.Status != LeaveStatus.Pending)
        {
            return;
        }

        if (approved)
        {
            await ApproveInternalAsync(leaveId);
            return;
        }

        // Rejection only stamps the status, author and local time. No agenda entry exists yet for
        // a pending leave, so there is nothing to remove.
        leave.Status = LeaveStatus.Rejected;
        leave.DecidedBy = AuthorName();
        leave.DecidedAt = DateTime.Now;
        await unitOfWork.SaveChangesAsync();
    }

    // Cancels an approved leave. Before it starts, the whole period goes back to the balance and its
    // calendar entry is removed; once underway, the days after today are refunded and the entry is
    // cut to this evening.
    public async Task<LeaveDto> CancelAsync(Guid leaveId)
    {
        var leave = await leaves.FirstOrDefaultAsync(candidate => candidate.Id == leaveId)
                    ?? throw new AppException("LeaveNotFound");
        if (leave.Status != LeaveStatus.Approved)
        {
            throw new AppException("LeaveNotApproved");
        }

        // Local date with no time, compared against From, which BuildAsync stored without time.
        var today = DateTime.Today;
        // From after today means the leave starts tomorrow or later, so none of its days have been
        // used.
        if (leave.From > today)
        {
            leave.RefundedDays = leave.Days;
            if (leave.AgendaId is { } agendaId)
            {
                var entry = await agenda.FirstOrDefaultAsync(candidate => candidate.Id == agendaId);
                if (entry is not null)
                {
                    await agenda.DeleteAsync(entry);
                }

                // The link is cleared even when the entry was already gone.
                leave.AgendaId = null;
            }
        }
        else
        {
            // Days taken are the working days, public holidays left out, from the start up to and
            // including today, capped at the leave's length. Started 3 working days ago with Days 5,
            // taken is 4 and 1 day is refunded.
            var taken = Math.Min(leave.Days,
                LeaveDayCount.Between(leave.From.Date, today, await holidays.GetDatesAsync(leave.From.Date, today)));
            // With taken capped at Days, the refund is never negative.
            leave.RefundedDays = leave.Days - taken;
            if (leave.AgendaId is { } agendaId)
            {
                var entry = await agenda.FirstOrDefaultAsync(candidate => candidate.Id == agendaId);
                if (entry is not null)
                {
                    // The entry is cut to 18:00 today, or on the last day if that came earlier, the
                    // same evening hour approved entries end at.
                    entry.EndTime = (leave.To.Date < today ? leave.To.Date : today).AddHours(18);
                }
            }
        }

        // Set in both branches. From here BalanceAsync charges Days − RefundedDays and
        // IsAbsentAsync covers only the kept days.
        leave.Status = LeaveStatus.Cancelled;
        await unitOfWork.SaveChangesAsync();
        return Map(leave, string.Empty, string.Empty);
    }

    public async Task<bool> IsAbsentAsync(Guid employeeId, DateTime date)
    {
        // The time of day is dropped, so any moment on a day gives the same answer.
        var day = date.Date;
        var covering = await leaves.GetAll().AsNoTracking()
            .Where(leave => leave.EmployeeId == employeeId && leave.From <= day && leave.To >= day
                            && (leave.Status == LeaveStatus.Approved || leave.Status == LeaveStatus.Cancelled))
            .ToListAsync();
        // An approved leave covers every day from From to To. A cancelled one covers only the days
        // it kept, counted as its Days are, public holidays left out. From the 10th with Days 5 and
        // RefundedDays 2, and no holiday, the last covered day is the 12th (10 + 3 − 1). Only
        // approved and cancelled leaves are read.
        var holidayDates = covering.Count == 0 ? [] : await holidays.GetDatesAsync(covering.Min(leave => leave.From.Date), day);
        // Counting stops the day before, so the day is still covered while the days kept are not
        // used up by the working days before it.
        return covering.Any(leave => leave.Status == LeaveStatus.Approved
            || LeaveDayCount.Between(leave.From.Date, day.AddDays(-1), holidayDates) < leave.Days - leave.RefundedDays.GetValueOrDefault());
    }

    // Validates the period and measures it in working days, public holidays left out
    private async Task<Leave> BuildAsync(Guid employeeId, Guid typeId, DateTime from, DateTime to, string? note,
        Guid? justificationFileId = null)
    {
        // Only the dates are compared, so a one-day leave with equal From and To is accepted.
        if (to.Date < from.Date)
        {
            throw new AppException("LeavePeriodInvalid");
        }

        var employee = await employees.GetAll().AsNoTracking()
                           .FirstOrDefaultAsync(candidate => candidate.Id == employeeId)
                       ?? throw new AppException("EmployeeNotFound");
        var type = await types.GetAll().AsNoTracking()
                       .FirstOrDefaultAsync(candidate => candidate.Id == typeId)
                   ?? throw new AppException("LeaveTypeNotFound");
        // Only approved leaves block a new one. Overlapping pending requests may coexist until one
        // of them is approved.
        await EnsureNoOverlapAsync(employeeId, from, to);

        var days = LeaveDayCount.Between(from, to, await holidays.GetDatesAsync(from, to));
        // A period made only of non-working days or public holidays is refused.
        if (days <= 0m)
        {
            throw new AppException("LeaveCoversNoWorkingDay");
        }

        var overBalance = false;
        // Going over the balance only sets IsOverBalance and never blocks the leave. The balance
        // is that of the start year, and pending leaves are not deducted from it.
        if (type.CountsAgainstBalance)
        {
            var balance = await BalanceAsync(employeeId, from.Year);
            overBalance = days > balance.Remaining;
        }

        var leave = new Leave
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            EmployeeId = employeeId,
            TypeId = typeId,
            From = from.Date,
            To = to.Date,
            Days = days,
            Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim(),
            IsOverBalance = overBalance,
            JustificationFileId = justificationFileId
        };
        leave.StampEmployeeName(employee.FirstName, employee.LastName);
        return leave;
    }

    // Approves, clears the days against the balance and places the employee on the calendar
    private async Task ApproveInternalAsync(Guid leaveId)
    {
        var leave = await leaves.FirstOrDefaultAsync(candidate => candidate.Id == leaveId)
                    ?? throw new AppException("LeaveNotFound");
        // Returns without effect once decided. That keeps the validation callback and
        // ApplyDecisionAsync from both approving and adding two agenda entries.
        if (leave.Status != LeaveStatus.Pending)
        {
            return;
        }

        // Re-checked the day of approval, other leaves may have been granted meanwhile
        await EnsureNoOverlapAsync(leave.EmployeeId, leave.From, leave.To, exceptId: leave.Id);
        leave.Status = LeaveStatus.Approved;
        leave.DecidedBy = AuthorName();
        leave.DecidedAt = DateTime.Now;

        var employee = await employees.GetAll().AsNoTracking().FirstAsync(candidate => candidate.Id == leave.EmployeeId);
        var type = await types.GetAll().AsNoTracking().FirstAsync(candidate => candidate.Id == leave.TypeId);
        // The entry runs from 09:00 on the first day to 18:00 on the last. CancelAsync cuts it to
        // the same 18:00 hour.
        var entry = new Agenda.Agenda
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            BeginTime = leave.From.AddHours(9),
            EndTime = leave.To.AddHours(18),
            AgendaType = Agenda.AgendaType.Holiday,
            Description = $"Absence {employee.FirstName} {employee.LastName} — {type.Name}"
        };
        entry.SetCarrier(null);
        await agenda.InsertAsync(entry);
        leave.AgendaId = entry.Id;
        // One save writes the status change, the new agenda entry and the AgendaId link together.
        await unitOfWork.SaveChangesAsync();
    }

    private async Task EnsureNoOverlapAsync(Guid employeeId, DateTime from, DateTime to, Guid? exceptId = null)
    {
        // Both bounds are inclusive, so a leave ending on the 12th conflicts with one starting on
        // the 12th. With exceptId null the Id test is true for every row, so no leave is excluded.
        var overlapping = await leaves.GetAll().AsNoTracking()
            .AnyAsync(leave => leave.EmployeeId == employeeId && leave.Id != exceptId
                               && leave.Status == LeaveStatus.Approved
                               && leave.From <= to.Date && leave.To >= from.Date);
        if (overlapping)
        {
            throw new AppException("LeaveOverlapsApproved");
        }
    }

    private async Task EnsureTypesAsync()
    {
        // A quick check outside the gate, so later calls skip the semaphore entirely once any kind
        // exists, even an inactive one.
        if (await types.GetAll().AsNoTracking().AnyAsync())
        {
            return;
        }

        // Two first demands must not each seed a full set
        await TypeSeedGate.WaitAsync();
        try
        {
            // Checked again inside the gate, because a caller that waited may find the kinds were
            // seeded while it was waiting.
            if (await types.GetAll().AsNoTracking().AnyAsync())
            {
                return;
            }

            foreach (var (name, countsAgainstBalance) in DefaultTypes)
            {
                await types.InsertAsync(new LeaveType
                {
                    Id = Guid.NewGuid(),
                    CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
                    Name = name,
                    CountsAgainstBalance = countsAgainstBalance
                });
            }

            // The default kinds are written in a single save after all four inserts.
            await unitOfWork.SaveChangesAsync();
        }
        finally
        {
            // Released in finally, so a failed insert or save does not leave later callers waiting
            // forever.
            TypeSeedGate.Release();
        }
    }

    private async Task<HashSet<Guid>> CountingTypeIdsAsync()
    {
        // Active and inactive kinds are both read, matching BalanceAsync's rule that any counting
        // kind consumes balance.
        var ids = await types.GetAll().AsNoTracking()
            .Where(type => type.CountsAgainstBalance)
            .Select(type => type.Id)
            .ToListAsync();
        return ids.ToHashSet();
    }

    private async Task<Leave> ReloadAsync(Guid id)
    {
        return await leaves.GetAll().AsNoTracking().FirstAsync(leave => leave.Id == id);
    }

    // User name first, else the numeric identifier
    private string AuthorName()
    {
        // Falls back to the user id as text, and to "?" when there is neither a user name nor an
        // id.
        return !string.IsNullOrWhiteSpace(CurrentUser.UserName) ? CurrentUser.UserName! : CurrentUser.UserId?.ToString() ?? "?";
    }

    private static LeaveTypeDto MapType(LeaveType type)
    {
        return new LeaveTypeDto
        {
            Id = type.Id,
            Name = type.Name,
            CountsAgainstBalance = type.CountsAgainstBalance,
            IsActive = type.IsActive
        };
    }

    /// <summary>
    /// Names are passed in rather than read from the leave. CancelAsync and RecordAsync pass empty
    /// strings and leave both names blank.
    /// </summary>
    private static LeaveDto Map(Leave leave, string employeeName, string typeName)
    {
        return new LeaveDto
        {
            Id = leave.Id,
            EmployeeId = leave.EmployeeId,
            EmployeeName = employeeName,
            TypeId = leave.TypeId,
            TypeName = typeName,
            From = leave.From,
            To = leave.To,
            Days = leave.Days,
            DecisionReason = leave.DecisionReason,
            Note = leave.Note,
            Status = leave.Status,
            IsOverBalance = leave.IsOverBalance,
            JustificationFileId = leave.JustificationFileId,
            RefundedDays = leave.RefundedDays
        };
    }
}
