using CytaVex.Agenda;
using CytaVex.Agendas.Dtos;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Agendas;

using Agenda = global::CytaVex.Agenda.Agenda;

public class AgendaAppService : CrudAppServiceBase<Agenda, AgendaDto, Guid>, IAgendaAppService
{
    private static readonly AgendaType[] SynchronisedKinds;

    public AgendaAppService(IRepository<Agenda, Guid> repository, IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany) : base(repository, unitOfWork, currentUser, currentCompany)
    {
    }

    public async Task<List<AgendaDto>> GetAgendasByDateRange(DateTime beginTime, DateTime endTime)
    {
        // Pending changes in the unit of work are saved first, so the no-tracking read below sees
        // them.
        await UnitOfWork.SaveChangesAsync();

        var agendas = await Repository.GetAll()
           .AsNoTracking()
           .Include(x => x.Project)
           .Include(x => x.Client)
           .Where(a => a.BeginTime >= beginTime && a.EndTime <= endTime)
           .ToListAsync();
        return ObjectMapper.Map<List<AgendaDto>>(agendas);
    }

    /// <summary>
    /// Single agenda entry with its project and client relations.
    /// </summary>
    public async Task<AgendaDto> GetAgendaById(Guid id)
    {
        var agenda = await Repository.GetAll()
            .AsNoTracking()
            .Include(x => x.Project)
            .Include(x => x.Client)
            .FirstOrDefaultAsync(a => a.Id == id);

        // A missing id throws a plain Exception, not an AppException.
        if (agenda == null)
            throw new Exception($"Agenda with ID {id} not found.");

        return ObjectMapper.Map<AgendaDto>(agenda);
    }

    /// <summary>
    /// Edit semantics: apply the same full-replace mapping, BUT keep the
    /// status and the sent-reminder marker when the planned slot wasn't
    /// touched:
    ///   - completing/cancelling via Edit must not silently reopen the
    ///     appointment (use SetStatusAsync for explicit transitions);
    ///   - re-saving unchanged values must not re-trigger an
    ///     already-delivered notification, while actually rescheduling must.
    /// </summary>
    public override async Task UpdateAsync(AgendaDto input)
    {
        var existing = await GetEntityByIdAsync(input.Id);
        var originalStatus = existing.Status;
        var originalReminderSent = existing.ReminderSentAt;
        var originalCarrierName = existing.CarrierName;
        // Compared against the stored values before the mapping below overwrites them.
        var planningChanged = existing.BeginTime != input.BeginTime
            || existing.ReminderMinutes != input.ReminderMinutes;

        ObjectMapper.Map(input, existing);

        // Status is restored after the full-replace map, so Edit can never change it; only
        // SetStatusAsync can.
        existing.Status = originalStatus;
        // Keep the carrier origin snapshot when the payload omitted it.
        existing.CarrierName = input.CarrierName ?? originalCarrierName;
        // Rescheduling (a changed BeginTime or ReminderMinutes) clears ReminderSentAt so
        // GetDueRemindersAsync will pick the appointment up again; an unchanged slot keeps the old
        // marker and no second reminder goes out.
        existing.ReminderSentAt = planningChanged ? null : originalReminderSent;
        await Repository.UpdateAsync(existing);
        await CommitAsync();
    }

    public async Task<AgendaDto> SetStatusAsync(Guid id, AgendaStatus status)
    {
        var agenda = await GetEntityByIdAsync(id);

        switch (status)
        {
            case AgendaStatus.Completed:
            case AgendaStatus.NotCompleted:
                // Outcome statuses need the appointment to have started; for example, BeginTime
                // 10:00 rejects Completed at 09:59 local time.
                if (agenda.BeginTime > DateTime.Now)
                    throw new AppException("AgendaNotYetHappened");
                break;

            case AgendaStatus.Cancelled:
                if (agenda.Status is AgendaStatus.Completed or AgendaStatus.NotCompleted)
                    throw new AppException("AgendaAlreadyClosed");
                break;
        }

        // Checked after the switch, so leaving Cancelled is only allowed back to Pending, whatever
        // the target status is.
        if (status != AgendaStatus.Pending && agenda.Status == AgendaStatus.Cancelled)
            throw new AppException("AgendaCancelledReopenFirst");

        agenda.Status = status;
        await Repository.UpdateAsync(agenda);
        await CommitAsync();

        return await GetAgendaById(id);
    }

    /// <summary>
    /// Active appointments whose reminder moment has passed and that
    /// haven't been notified yet; ordered soonest first.
    /// </summary>
    public async Task<List<DueReminderDto>> GetDueRemindersAsync(DateTime now)
    {
        var candidates = await Repository.GetAll()
            .Include(a => a.Client)
            .Where(a => a.ReminderMinutes != null
                     && a.ReminderSentAt == null
                     && a.Status != AgendaStatus.Cancelled
                     && a.BeginTime > now)
            .AsNoTracking()
            .ToListAsync();

        // Filter the reminder window client-side on the small result set.
        return candidates
            .Where(a => a.BeginTime.AddMinutes(-a.ReminderMinutes!.Value) <= now)
            .OrderBy(a => a.BeginTime)
            .Select(a => new DueReminderDto
            {
                Id = a.Id,
                BeginTime = a.BeginTime,
                Title = string.IsNullOrWhiteSpace(a.Title) ? (a.Description ?? string.Empty) : a.Title!,
                Location = a.Location,
                ClientName = a.Client == null ? null : $"{a.Client.FirstName} {a.Client.LastName}"
            })
            .ToList();
    }

    public async Task MarkRemindersSentAsync(IReadOnlyCollection<Guid> ids, DateTime sentAt)
    {
        // An empty list returns at once, with no query and no commit.
        if (ids.Count == 0) return;

        var rows = await Repository.GetAll()
            .Where(a => ids.Contains(a.Id))
            .ToListAsync();

        // Ids that match no row are skipped without an error.
        foreach (var agenda in rows)
        {
            agenda.ReminderSentAt = sentAt;
            await Repository.UpdateAsync(agenda);
        }

        await CommitAsync();
    }

    /// <summary>
    /// Carrier deleted: detach the link, keep the snapshot
    /// name only if not already set (originating carrier's name).
    /// </summary>
    public async Task<int> UnlinkCarrierAsync(Guid carrierId, string carrierName)
    {
        // Matches both CarrierId and ProjectId, because either field can hold the carrier's id.
        var rows = await Repository.GetAll()
            .Where(a => a.CarrierId == carrierId || a.ProjectId == carrierId)
            .ToListAsync();

        foreach (var agenda in rows)
        {
            // Only fills in an empty snapshot, so a name recorded from an earlier carrier is kept.
            agenda.CarrierName ??= carrierName;
            agenda.SetCarrier(null);
            await Repository.UpdateAsync(agenda);
        }

        await CommitAsync();
        // The count covers every matched row, including those whose snapshot was already set.
        return rows.Count;
    }

    /// <summary>
    /// Management analytics: result-coded appointments over a range.
    /// Conversion = Completed ÷ OutcomeCoded (positive decisions among
    /// concluded contacts); appointments still to come stay out of the base.
    /// </summary>
    public async Task<AppointmentOutcomeReportDto> GetOutcomeReportAsync(DateTime from, DateTime to)
    {
        var statuses = await Repository.GetAll()
            .AsNoTracking()
            .Where(a => a.BeginTime >= from && a.BeginTime <= to)
            .Select(a => a.Status)
            .ToListAsync();

        int completed = statuses.Count(s => s == AgendaStatus.Completed);
        int notCompleted = statuses.Count(s => s == AgendaStatus.NotCompleted);
        int cancelled = statuses.Count(s => s == AgendaStatus.Cancelled);
        // Relies on the enum ordering, with every status numerically below Completed counting as
        // still to come.
        int awaiting = statuses.Count(s => s < AgendaStatus.Completed);
        int coded = completed + notCompleted;

        return new AppointmentOutcomeReportDto
        {
            Completed = completed,
            NotCompleted = notCompleted,
            Cancelled = cancelled,
            Awaiting = awaiting,
            OutcomeCoded = coded,

            ConversionRate = coded == 0 ? 0 : (double)completed / coded * 100,
            // NoShowRate measured against everything that is no longer
            // "to come", cancellations included.
            NoShowRate = coded + cancelled == 0
                ? 0
                : (double)notCompleted / (coded + cancelled) * 100,
            CompletionRate = completed + notCompleted + cancelled + awaiting == 0
                ? 0
                : (double)(completed + notCompleted) / (completed + notCompleted + cancelled + awaiting) * 100
        };
    }
}
