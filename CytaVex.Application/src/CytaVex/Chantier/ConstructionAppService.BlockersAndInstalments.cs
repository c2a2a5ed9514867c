/*
 * Answers two read-only construction queries without tracking entities. One finds every task that
 * directly or transitively blocks a given task by walking the dependency graph breadth-first, then
 * keeps only the blockers on the same carrier. The other lists unpaid instalments from the latest
 * schedule for apartments in the project's blocs, limited to the given milestone or to no
 * milestone, and sorted by apartment label.
 */
using Mapster;
using CytaVex.Carriers;
using CytaVex.Clients;
using CytaVex.Finance;
using CytaVex.Projects;
using CytaVex.Domain;
using System.Collections.Concurrent;
using Microsoft.EntityFrameworkCore;
namespace CytaVex.Chantier;

public partial class ConstructionAppService
    : CytaVex.AppServiceBase, IConstructionAppService
{
    public async Task<List<ConstructionBlockerDto>> GetBlockersAsync(Guid taskId)
    {
        var task = await _tasks.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(t => t.Id == taskId);
        // An unknown task id gives an empty list rather than an error.
        if (task == null) return new List<ConstructionBlockerDto>();

        // Candidates leave out the task itself and tasks on other carriers, so a blocker
        // elsewhere, or a cycle back to the start task, never appears in the result. This query's
        // phase-then-title order is also the order of the result.
        var predecessors = await _tasks.GetAll()
            .AsNoTracking()
            .Include(t => t.Phase)
            .Where(t => t.Id != taskId
                && t.CarrierType == task.CarrierType
                && t.CarrierId == task.CarrierId)
            .OrderBy(t => t.Phase.Order)
            .ThenBy(t => t.Title)
            .ToListAsync();

        // Reads every dependency row, not only those near the task, so the whole walk runs in
        // memory.
        var dependency = await _dependencies.GetAll()
            .AsNoTracking()
            .Select(d => new { d.TaskId, d.BlockedByTaskId })
            .ToListAsync();
        // Keyed by the blocked task, so each key lists the tasks that directly block it; tasks
        // blocked by nothing have no entry and the walk ends there.
        var dependenciesByImpact = dependency
            .GroupBy(l => l.TaskId)
            .ToDictionary(g => g.Key, g => g.Select(l => l.BlockedByTaskId).ToList());

        var blocked = new HashSet<Guid>();
        var queue = new Queue<Guid>(new[] { taskId });
        while (queue.Count > 0)
        {
            var impact = queue.Dequeue();
            // The set skips repeats and stops cycles. For example, if A is blocked by B and B by
            // C, starting at A gives {B, C}.
            foreach (var next in dependenciesByImpact.GetValueOrDefault(impact, new List<Guid>()))
                if (blocked.Add(next)) queue.Enqueue(next);
        }

        return predecessors
            .Where(t => blocked.Contains(t.Id))
            .Select(t => new ConstructionBlockerDto
            {
                Id = t.Id,
                Title = t.Title,
                PhaseName = t.Phase?.Name ?? string.Empty,
                Status = t.Status,
            })
            .ToList();
    }
    // ── 3. DOSSIER FILTRÉ PAR PHASE ───────────────────────────────────────

    public async Task<List<MilestoneInstalmentDto>> GetMilestoneInstalmentSnapshotAsync(
        Guid projectId, Guid milestoneId)
    {
        // Instalments with no milestone are included for any requested milestone.
        var rows = await _instalments.GetAll()
            .AsNoTracking()
            .Include(i => i.Apartment).ThenInclude(a => a.Floor)
            .Include(i => i.Client)
            .Where(i => i.IsLatestSchedule
                && i.PaymentStatus == CytaVex.InstalmentPaymentStatus.Unpaid
                && i.Apartment != null
                && _blocs.GetAll().Any(b => b.ProjectId == projectId
                    && b.Id == i.Apartment.Floor.BlocId)
                && (i.MilestoneId == null || i.MilestoneId == milestoneId))
            .ToListAsync();
        // Sorting happens after mapping, so it uses the mapped label.
        return rows
            .Select(CreateMilestoneInstalment)
            .OrderBy(i => i.ApartmentLabel)
            .ToList();
    }
}
