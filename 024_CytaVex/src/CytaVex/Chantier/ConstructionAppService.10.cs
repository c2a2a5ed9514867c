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
    public async Task SetTaskDependenciesAsync(ConstructionTask task, IReadOnlyList<Guid> blockerIds)
    {
        var wanted = blockerIds.Where(id => id != Guid.Empty).Distinct().ToList();
        if (wanted.Contains(task.Id)) throw new AppException("TaskBlocksItself");

        // Les prédécesseurs doivent appartenir au même chantier…
        if (wanted.Count > 0)
        {
            var sameSite = await _tasks.GetAll().AsNoTracking()
                .Where(t => wanted.Contains(t.Id)).ToListAsync();
            // A shorter result means at least one id matches no task; duplicates and empty ids
            // were removed earlier, so counts compare one to one.
            if (sameSite.Count != wanted.Count)
                throw new AppException("TaskBlockerNotFound");
            if (sameSite.Any(t => t.SiteId != task.SiteId))
                throw new AppException("TaskBlockerOtherSite");

            // …et ne pas fermer de cycle (parcours en aval du graphe existant).
            var allDeps = await _dependencies.GetAll().AsNoTracking()
                .Select(l => new { l.TaskId, l.BlockedByTaskId }).ToListAsync();
            // The task's own current links are left out, so the walk only follows edges that will
            // survive the update; its old blockers cannot trigger a false cycle.
            var downstream = allDeps.Where(l => l.TaskId != task.Id).GroupBy(l => l.TaskId)
                .ToDictionary(g => g.Key, g => g.Select(l => l.BlockedByTaskId).ToList());
            var seen = new HashSet<Guid>();
            var queue = new Queue<Guid>(wanted);
            while (queue.Count > 0)
            {
                var id = queue.Dequeue();
                // Reaching the task from any wanted blocker means the new link would close a loop,
                // e.g. A blocked by B while B already waits on A.
                if (id == task.Id) throw new AppException("TaskDependencyCycle");
                // Shared ancestors are expanded once, which keeps the walk finite and linear in
                // the number of links.
                if (!seen.Add(id)) continue;
                foreach (var next in downstream.GetValueOrDefault(id, new List<Guid>()))
                    queue.Enqueue(next);
            }
        }

        // Mise à jour différentielle : on retire les liens qui ne sont plus voulus, on ajoute les nouveaux.
        var existing = await _dependencies.GetAll()
            .Where(d => d.TaskId == task.Id).ToListAsync();
        // Links already present and still wanted are kept untouched; only removed and new blockers
        // cause writes.
        foreach (var d in existing.Where(l => !wanted.Contains(l.BlockedByTaskId)))
            await _dependencies.DeleteAsync(d);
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
    /// The project's unpaid, current instalments that are not yet triggered by this milestone.
    /// </summary>
    public async Task<List<MilestoneInstalmentDto>> GetLinkableInstalmentsAsync(Guid projectId, Guid milestoneId)
    {
        var rows = await _instalments.GetAll().AsNoTracking()
            .Include(i => i.Apartment)
            .Include(i => i.Client)
            .Where(i => i.Apartment.Floor.Bloc.ProjectId == projectId
                        && i.IsLatestSchedule
                        && i.PaymentStatus != PaymentStatus.Paid
                        && i.MilestoneId != milestoneId)
            .ToListAsync();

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
            })
            .OrderBy(i => i.ApartmentLabel)
            .ToList();
    }

    /// <summary>
    /// The other open tasks of the same site, which the task may be made to wait for.
    /// </summary>
    public async Task<List<ConstructionBlockerDto>> GetBlockerCandidatesAsync(Guid taskId)
    {
        var task = await _tasks.GetAll().AsNoTracking().FirstOrDefaultAsync(t => t.Id == taskId)
            ?? throw new AppException("TaskNotFound");
        var candidates = await _tasks.GetAll().AsNoTracking()
            .Where(t => t.Id != taskId && t.SiteId == task.SiteId
                        && t.Status != ConstructionTaskStatus.Done
                        && t.Status != ConstructionTaskStatus.Cancelled)
            .ToListAsync();
        var phaseIds = candidates.Select(t => t.PhaseId).Distinct().ToList();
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

    public async Task<ConstructionMilestoneDto> ClearMilestoneReachedAsync(Guid id)
    {
        var milestone = await _milestones.GetAll().FirstOrDefaultAsync(m => m.Id == id);
        if (milestone == null) throw new AppException("Jalon introuvable.");
        if (milestone.ReachedDate == null) throw new AppException("Ce jalon n'est pas atteint.");

        var apartments = await _instalments.GetAll().Where(i => i.MilestoneId == id).ToListAsync();
        // Any collected payment blocks the reset, even if other instalments are still unpaid.
        if (apartments.Any(i => i.PaymentDate != null))
            throw new AppException("Des règlements ont été encaissés sur ce jalon : son atteinte ne peut plus être annulée.");

        milestone.ReachedDate = null;
        // Pending payment dates depend on the milestone being reached, so they are cleared with it
        // in the same save.
        foreach (var i in apartments) i.PendingPaymentDate = null;
        await _unitOfWork.SaveChangesAsync();

        var all = await GetMilestonesAsync(SiteOfMilestone(milestone));
        return all.First(m => m.Id == id);
    }
}
