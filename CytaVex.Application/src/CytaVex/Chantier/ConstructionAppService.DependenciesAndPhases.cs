/*
 * Handles the dependency and phase side of construction tasks. It replaces a task's blockers after
 * checking that they are on the same site and create no cycle, and it lists the instalments and
 * blocker candidates that a milestone or task may be linked to. It builds task display rows and
 * phase lists from a few bulk queries, computes a site's weighted progress, and undoes a
 * milestone's reached state. Reads use AsNoTracking. The two writing methods load tracked rows so
 * that their deletes, inserts or field changes act on those rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;
using CytaVex.Chantier;
using CytaVex.Carriers;
using CytaVex.Projects;

namespace CytaVex.Chantier;

public partial class ConstructionAppService : AppServiceBase, IConstructionAppService
{
    /// <summary>
    /// Replaces the set of tasks that this task waits for with blockerIds. Every check throws an
    /// AppException code before any link is deleted or inserted, so a rejected call leaves the
    /// existing links as they were.
    /// </summary>
    public async Task SetTaskDependenciesAsync(ConstructionTask task, IReadOnlyList<Guid> blockerIds)
    {
        // Empty Guids are dropped and duplicates are merged, so each blocker gives one link. If
        // nothing is left, the checks are skipped and the differential step below deletes every
        // existing link of the task.
        var wanted = blockerIds.Where(id => id != Guid.Empty).Distinct().ToList();
        if (wanted.Contains(task.Id)) throw new AppException("TaskBlocksItself");

        // Les prédécesseurs doivent appartenir au même chantier…
        if (wanted.Count > 0)
        {
            var sameSite = await _tasks.GetAll().AsNoTracking()
                .Where(t => wanted.Contains(t.Id)).ToListAsync();
            // Because wanted holds distinct ids, a shorter result means that at least one id
            // matched no task.
            if (sameSite.Count != wanted.Count)
                throw new AppException("TaskBlockerNotFound");
            if (sameSite.Any(t => t.SiteId != task.SiteId))
                throw new AppException("TaskBlockerOtherSite");

            // …et ne pas fermer de cycle (parcours en aval du graphe existant).
            var allDeps = await _dependencies.GetAll().AsNoTracking()
                .Select(l => new { l.TaskId, l.BlockedByTaskId }).ToListAsync();
            // Maps each task to the tasks it waits for. The task's own current links are left out
            // because they are about to be replaced; keeping them could report a cycle through a
            // link that is being removed.
            var downstream = allDeps.Where(l => l.TaskId != task.Id).GroupBy(l => l.TaskId)
                .ToDictionary(g => g.Key, g => g.Select(l => l.BlockedByTaskId).ToList());
            var seen = new HashSet<Guid>();
            // Walks from each wanted blocker through its blockers' blockers. For example, task A
            // asks to wait for B, B waits for C, and C waits for A: the walk goes B, C, then
            // reaches A and throws TaskDependencyCycle.
            var queue = new Queue<Guid>(wanted);
            while (queue.Count > 0)
            {
                var id = queue.Dequeue();
                if (id == task.Id) throw new AppException("TaskDependencyCycle");
                // Skipping ids already seen keeps the walk finite even when the stored graph
                // already holds a cycle that does not pass through this task.
                if (!seen.Add(id)) continue;
                foreach (var next in downstream.GetValueOrDefault(id, new List<Guid>()))
                    queue.Enqueue(next);
            }
        }

        // Mise à jour différentielle : on retire les liens qui ne sont plus voulus, on ajoute les nouveaux.
        var existing = await _dependencies.GetAll()
            .Where(d => d.TaskId == task.Id).ToListAsync();
        // The existing links are loaded with tracking so that they can be handed to DeleteAsync.
        // Only the links whose blocker is no longer wanted are removed.
        foreach (var d in existing.Where(l => !wanted.Contains(l.BlockedByTaskId)))
            await _dependencies.DeleteAsync(d);
        // Only blockers that have no link yet are inserted, so a link that stays keeps its row and
        // Id.
        foreach (var blockerId in wanted.Where(b => existing.All(l => l.BlockedByTaskId != b)))
            await _dependencies.InsertAsync(new ConstructionTaskDependency
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId,
                TaskId = task.Id,
                BlockedByTaskId = blockerId,
            });
    }

    /// <summary>
    /// The project's unpaid, current instalments, those this milestone already triggers marked linked.
    /// </summary>
    public async Task<List<MilestoneInstalmentDto>> GetLinkableInstalmentsAsync(Guid projectId, Guid milestoneId)
    {
        // Ties each instalment to the project through apartment, floor and bloc. It keeps only the
        // latest schedule and drops paid rows.
        var rows = await _instalments.GetAll().AsNoTracking()
            .Include(i => i.Apartment)
            .Include(i => i.Client)
            .Where(i => i.Apartment.Floor.Bloc.ProjectId == projectId
                        && i.IsLatestSchedule
                        && i.PaymentStatus != PaymentStatus.Paid)
            .ToListAsync();

        // IsPaid can be a constant false because paid rows were filtered out. Trim stops a missing
        // first or last name from leaving a stray space, and rows without an apartment get an
        // empty label and sort first.
        return rows
            .Select(i => new MilestoneInstalmentDto
            {
                Id = i.Id,
                ApartmentId = i.ApartmentId,
                ApartmentLabel = i.Apartment?.Name ?? string.Empty,
                ClientName = i.Client is null ? string.Empty : $"{i.Client.FirstName} {i.Client.LastName}".Trim(),
                Percentage = i.Percentage,
                Amount = i.PendingAmount,
                DueDate = i.PendingPaymentDate,
                PaymentTermDays = i.PaymentTermDays,
                IsPaid = false,
                IsLinked = i.MilestoneId == milestoneId,
            })
            .OrderBy(i => i.ApartmentLabel)
            .ToList();
    }

    /// <summary>
    /// The other open tasks of the same site, which the task may be made to wait for.
    /// </summary>
    public async Task<List<ConstructionBlockerDto>> GetBlockerCandidatesAsync(Guid taskId)
    {
        // The task's phase, not the task's own site field, is what the lookup below uses to find
        // the site.
        var task = await _tasks.GetAll().AsNoTracking().FirstOrDefaultAsync(t => t.Id == taskId)
            ?? throw new AppException("TaskNotFound");
        return await GetPossibleBlockersAsync(task.PhaseId, taskId);
    }

    /// <summary>
    /// The open tasks of the phase's site — the only ones a task may wait for — without the task
    /// itself, by phase then title.
    /// </summary>
    public async Task<List<ConstructionBlockerDto>> GetPossibleBlockersAsync(Guid phaseId, Guid? taskId = null)
    {
        var phase = await _phases.GetAll().AsNoTracking().FirstOrDefaultAsync(p => p.Id == phaseId)
            ?? throw new AppException("ConstructionPhaseNotFound");
        // A null taskId excludes no task. Only Done and Cancelled are left out, so every other
        // status counts as open.
        var candidates = await _tasks.GetAll().AsNoTracking()
            .Where(t => t.Id != taskId && t.SiteId == phase.SiteId
                        && t.Status != ConstructionTaskStatus.Done
                        && t.Status != ConstructionTaskStatus.Cancelled)
            .ToListAsync();
        var phaseIds = candidates.Select(t => t.PhaseId).Distinct().ToList();
        // Phase names come from one extra query rather than one per task. A candidate whose phase
        // row is missing gets an empty name and sorts first.
        var phaseNames = await _phases.GetAll().AsNoTracking()
            .Where(p => phaseIds.Contains(p.Id))
            .ToDictionaryAsync(p => p.Id, p => p.Name);
        return candidates
            .Select(t => new ConstructionBlockerDto
            {
                Id = t.Id,
                Title = t.Title,
                PhaseName = phaseNames.GetValueOrDefault(t.PhaseId, string.Empty),
                Status = t.Status,
            })
            .OrderBy(b => b.PhaseName).ThenBy(b => b.Title)
            .ToList();
    }

    /// <summary>
    /// One display row per task, in input order: phase, site and assignee names and the tasks
    /// that block it, all read in bulk. A blocker whose row is gone shows as "—".
    /// </summary>
    private async Task<List<ConstructionTaskDto>> WithNamesAsync(IReadOnlyList<ConstructionTask> tasks)
    {
        // Returns early on empty input, so no query runs.
        if (tasks.Count == 0) return [];
        var carrierNames = await _carriers.NamesAsync(
            tasks.Where(t => t.Carrier.HasValue).Select(t => t.Carrier!.Value).Distinct().ToList());
        var taskIds = tasks.Select(t => t.Id).ToList();
        var deps = await _dependencies.GetAll().AsNoTracking().Where(d => taskIds.Contains(d.TaskId)).ToListAsync();
        var blockerIds = deps.Select(d => d.BlockedByTaskId).Distinct().ToList();
        // The blocker query is skipped when none of the tasks has a dependency.
        var blockerRows = blockerIds.Count == 0
            ? new List<ConstructionTask>()
            : await _tasks.GetAll().AsNoTracking().Where(t => blockerIds.Contains(t.Id)).ToListAsync();
        // The blockers' phases are added because a blocker can sit in a different phase of the
        // site than the task it blocks.
        var phaseIds = tasks.Select(t => t.PhaseId).Concat(blockerRows.Select(t => t.PhaseId)).Distinct().ToList();
        var phaseNames = await _phases.GetAll().AsNoTracking().Where(p => phaseIds.Contains(p.Id))
            .ToDictionaryAsync(p => p.Id, p => p.Name);
        var userIds = tasks.Where(t => t.AssigneeUserId.HasValue).Select(t => t.AssigneeUserId!.Value).Distinct().ToList();
        // A task whose assignee row is missing gets a null AssigneeName, since GetValueOrDefault
        // returns null for a missing string value.
        var userNames = userIds.Count == 0
            ? new Dictionary<long, string>()
            : await _users.GetAll().AsNoTracking().Where(u => userIds.Contains(u.Id))
                .ToDictionaryAsync(u => u.Id, u => (u.Name + " " + u.Surname).Trim());

        // A dependency whose blocker row no longer exists still shows up, with the stored id, "—"
        // as title and phase, and Status left at its default.
        return tasks.Select(t => new ConstructionTaskDto
        {
            Id = t.Id,
            RowVersion = t.RowVersion,
            PhaseId = t.PhaseId,
            PhaseName = phaseNames.GetValueOrDefault(t.PhaseId, string.Empty),
            SiteName = t.Carrier is { } carrier ? carrierNames.GetValueOrDefault(carrier, string.Empty) : string.Empty,
            Carrier = t.Carrier,
            Title = t.Title,
            Description = t.Description,
            AssigneeUserId = t.AssigneeUserId,
            AssigneeName = t.AssigneeUserId is { } userId ? userNames.GetValueOrDefault(userId) : null,
            SupplierId = t.SupplierId,
            SupplierName = t.SupplierName,
            StartDate = t.StartDate,
            EndDate = t.EndDate,
            Priority = t.Priority,
            Status = t.Status,
            CancelReason = t.CancelReason,
            CreationTime = t.CreationTime,
            DependencyOverrideReason = t.DependencyOverrideReason,
            DependencyOverrideAt = t.DependencyOverrideAt,
            DependencyOverrideBy = t.DependencyOverrideBy,
            Blockers = deps.Where(d => d.TaskId == t.Id)
                .Select(d => blockerRows.FirstOrDefault(r => r.Id == d.BlockedByTaskId) is { } b
                    ? new ConstructionBlockerDto { Id = b.Id, Title = b.Title, PhaseName = phaseNames.GetValueOrDefault(b.PhaseId, string.Empty), Status = b.Status }
                    : new ConstructionBlockerDto { Id = d.BlockedByTaskId, Title = "—", PhaseName = "—" })
                .ToList(),
        }).ToList();
    }

    /// <summary>
    /// The site's phases in order, each with its open tasks and milestones counted; the order is
    /// frozen once any phase of the site has progressed.
    /// </summary>
    public async Task<List<ConstructionPhaseDto>> GetPhasesAsync(CarrierRef site)
    {
        // Phases are matched on both carrier kind and id. Name breaks ties between equal Order
        // values, so the listing order is stable.
        var phases = await _phases.GetAll().AsNoTracking()
            .Where(p => p.CarrierType == site.Kind && p.CarrierId == site.Id)
            .OrderBy(p => p.Order).ThenBy(p => p.Name)
            .ToListAsync();
        if (phases.Count == 0) return [];

        var phaseIds = phases.Select(p => p.Id).ToList();
        var tasks = await _tasks.GetAll().AsNoTracking()
            .Where(t => phaseIds.Contains(t.PhaseId))
            .ToListAsync();
        var milestones = await _milestones.GetAll().AsNoTracking()
            .Where(m => phaseIds.Contains(m.PhaseId))
            .ToListAsync();
        // One flag covers the whole site: a single phase at 5% progress freezes the order of every
        // phase.
        var frozen = phases.Any(p => p.ProgressPercent > 0);
        return phases
            .Select(p => MapPhase(p, tasks.Where(t => t.PhaseId == p.Id).ToList(),
                milestones.Where(m => m.PhaseId == p.Id).ToList(), frozen))
            .ToList();
    }

    /// <summary>
    /// IsLinked is true exactly when LinkedAt holds a value.
    /// </summary>
    private static ConstructionSiteDto Map(ConstructionSite site) => new()
    {
        Id = site.Id,
        Name = site.Name,
        Notes = site.Notes,
        IsLinked = site.LinkedAt != null,
    };

    /// <summary>A phase with the counts of its open tasks (neither done nor cancelled) and milestones.</summary>
    private static ConstructionPhaseDto MapPhase(ConstructionPhase phase, IReadOnlyList<ConstructionTask> tasks,
        IReadOnlyList<ConstructionMilestone> milestones = null, bool isOrderFrozen = false) => new()
    {
        Id = phase.Id,
        Name = phase.Name,
        Carrier = phase.Carrier,
        Order = phase.Order,
        ProgressPercent = phase.ProgressPercent,
        OpenTaskCount = tasks.Count(t => t.Status != ConstructionTaskStatus.Done && t.Status != ConstructionTaskStatus.Cancelled),
        PlannedStart = phase.PlannedStart,
        PlannedEnd = phase.PlannedEnd,
        Weight = phase.Weight,
        ProgressCorrectionReason = phase.ProgressCorrectionReason,
        IsOrderFrozen = isOrderFrozen,
        DaysLate = DaysLateOf(phase),
        MilestoneCount = milestones?.Count ?? 0,
        ReachedMilestoneCount = milestones?.Count(m => m.ReachedDate != null) ?? 0,
    };

    /// <summary>
    /// Progress of one site from its phases and their tasks: the average of the phases weighted
    /// by their weight, the plain average when no weight is set.
    /// </summary>
    private static ConstructionProgressDto Compute(CarrierRef site, IReadOnlyList<ConstructionPhase> phases,
        IReadOnlyList<ConstructionTask> tasks)
    {
        // The counts are filled before the early return, so a site without phases still reports
        // its open tasks, while ProgressPercent stays at its default.
        var dto = new ConstructionProgressDto
        {
            Carrier = site,
            PhaseCount = phases.Count,
            LatePhaseCount = phases.Count(p => DaysLateOf(p) > 0),
            OpenTaskCount = tasks.Count(t => t.Status != ConstructionTaskStatus.Done && t.Status != ConstructionTaskStatus.Cancelled),
        };
        if (phases.Count == 0) return dto;
        // For example, phases at 50% and 80% with weights 2 and 1 give (100 + 80) / 3 = 60.0. When
        // the weights sum to zero, the plain average gives 65.0.
        var totalWeight = phases.Sum(p => p.Weight);
        dto.ProgressPercent = totalWeight > 0
            ? Math.Round(phases.Sum(p => p.ProgressPercent * p.Weight) / totalWeight, 1)
            : Math.Round(phases.Average(p => p.ProgressPercent), 1);
        return dto;
    }

    public async Task<ConstructionMilestoneDto> ClearMilestoneReachedAsync(Guid id)
    {
        // The milestone is loaded with tracking so that clearing ReachedDate is picked up by the
        // save below.
        var milestone = await _milestones.GetAll().FirstOrDefaultAsync(m => m.Id == id);
        if (milestone == null) throw new AppException("Jalon introuvable.");
        if (milestone.ReachedDate == null) throw new AppException("Ce jalon n'est pas atteint.");

        var apartments = await _instalments.GetAll().Where(i => i.MilestoneId == id).ToListAsync();
        // The check runs before anything changes: one paid instalment, or one that has a cashier
        // set, blocks the whole undo.
        if (apartments.Any(i => i.PaymentStatus == PaymentStatus.Paid || i.CashierId != null))
            throw new AppException("Des règlements ont été encaissés sur ce jalon : son atteinte ne peut plus être annulée.");

        milestone.ReachedDate = null;
        // The instalments lose their due date but keep their MilestoneId, so they stay linked to
        // the milestone.
        foreach (var i in apartments) i.PendingPaymentDate = null;
        // One save covers both the milestone and its instalments.
        await _unitOfWork.SaveChangesAsync();

        // The result is taken from the milestone list of the milestone's site, so it has the same
        // shape as that list. First throws if the milestone is not in it.
        var all = await GetMilestonesAsync(SiteOfMilestone(milestone));
        return all.First(m => m.Id == id);
    }
}
