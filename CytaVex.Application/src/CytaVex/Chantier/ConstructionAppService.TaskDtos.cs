/*
 * Converts a batch of construction tasks into DTOs. Related data is loaded in a few bulk queries:
 * carrier names, dependency rows, the blocking tasks with their phases, and assigned user names.
 * Each task is then mapped in memory using dictionary lookups. Each task must arrive with Phase
 * loaded, because the mapping reads t.Phase.Name directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Carriers;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier
{
    public partial class ConstructionAppService : CytaVex.AppServiceBase, IConstructionAppService
    {
        /// <summary>
        /// Returns one DTO per input task, in the input order.
        /// </summary>
        private async Task<List<ConstructionTaskDto>> BuildTaskDtos(IReadOnlyList<ConstructionTask> tasks)
        {
            // Null carriers are skipped and ids are deduplicated, so each carrier is looked up
            // once. The result is only read through TryGetValue below.
            var carrierNames = await _carriers.NamesAsync(tasks.Select(t => t.Carrier).Where(c => c.HasValue).Select(c => c!.Value).Distinct().ToList());
            var taskIds = tasks.Select(t => t.Id).ToList();

            // Anything blocking a task: its explicit dependency rows.
            var deps = await _dependencies.GetAll().AsNoTracking().Where(d => taskIds.Contains(d.TaskId)).ToListAsync();
            // Several tasks can share a blocker; deduplicating keeps the IN list short.
            var blockerIds = deps.Select(d => d.BlockedByTaskId).Distinct().ToList();
            // Skips the query when no task has dependencies.
            var blockerRows = blockerIds.Count == 0
                ? new List<ConstructionTask>()
                : await _tasks.GetAll().AsNoTracking().Include(t => t.Phase).Where(t => blockerIds.Contains(t.Id)).ToListAsync();
            // Groups blockers under the blocked task's id. A dependency whose blocker row was not
            // found still appears, with "—" as both name and phase. Each dependency does a linear
            // FirstOrDefault over blockerRows.
            var blockersByTask = deps.GroupBy(d => d.TaskId)
                .ToDictionary(g => g.Key, g => g.Select(d => blockerRows.FirstOrDefault(r => r.Id == d.BlockedByTaskId) is { } b
                        ? new ConstructionBlockerDto { TaskId = b.Id, Name = b.Name, PhaseName = b.Phase.Name }
                        : new ConstructionBlockerDto { TaskId = d.BlockedByTaskId, Name = "—", PhaseName = "—" })
                    .ToList());

            // Unassigned tasks are excluded. Ids are deduplicated so each user is fetched once.
            var userIds = tasks.Where(t => t.AssignedUserId.HasValue).Select(t => t.AssignedUserId!.Value).Distinct().ToList();
            // Skips the user query when no task has an assignee.
            var names = userIds.Count == 0
                ? new Dictionary<long, string>()
                : await _users.GetAll().AsNoTracking().Where(u => userIds.Contains(u.Id)).ToDictionaryAsync(u => u.Id, u => u.FullName);

            // A task with no dependency rows gets an empty TaskDependencies list rather than null.
            // An assignee id with no matching user gives a null name. Trim drops the space left by
            // a missing name part: a null LastName turns "Ana " into "Ana".
            return tasks.Select(t => new ConstructionTaskDto
            {
                Id = t.Id,
                PhaseId = t.PhaseId,
                PhaseName = t.Phase.Name,
                ParentId = t.ParentId,
                Type = t.Type,
                Name = t.Name,
                Order = t.Order,
                StartOffsetDays = t.StartOffsetDays,
                DurationDays = t.DurationDays,
                Notes = t.Notes,
                AssignedKind = t.AssignedKind,
                AssignedUserId = t.AssignedUserId,
                AssignedUserName = t.AssignedUserId.HasValue && names.TryGetValue(t.AssignedUserId.Value, out var n) ? n : null,
                CustomAssignee = t.CustomAssignee,
                IsMilestone = t.IsMilestone,
                PredecessorId = t.PredecessorId,
                ProjectId = t.ProjectId,
                ClientId = t.ClientId,
                ClientName = t.Client == null ? null : $"{t.Client.FirstName} {t.Client.LastName}".Trim(),
                Status = t.Status,
                ActualStartDate = t.ActualStartDate,
                ActualEndDate = t.ActualEndDate,
                PercentComplete = t.PercentComplete,
                QuoteId = t.QuoteId,
                Carrier = t.Carrier,
                MandrelendId = t.MandrelendId,
                CarrierName = t.Carrier.HasValue && carrierNames.TryGetValue(t.Carrier.Value, out var cn) ? cn : null,
                PbsLevel = t.PbsLevel,
                PbsCode = t.PbsCode,
                Discipline = t.Discipline,
                Quantity = t.Quantity,
                Unit = t.Unit,
                Category = t.Category,
                PurchaseOrderId = t.PurchaseOrderId,
                SourceBackorderId = t.SourceBackorderId,
                ProcurementStatus = t.ProcurementStatus,
                IsActive = t.IsActive,
                TaskDependencies = blockersByTask.TryGetValue(t.Id, out var b) ? b : new(),
            }).ToList();
        }
    }
}
