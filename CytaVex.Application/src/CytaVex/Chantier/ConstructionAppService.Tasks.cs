/*
 * Manages construction tasks: status changes guarded by dependency blockers, a forced start that
 * records an override reason, an agenda entry mirrored from each task's dates, and paged or
 * per-user task lists. ForceStartAsync and SetTaskStatusAsync load the tracked task, check open
 * blockers through OpenBlockersAsync, change it and commit with one SaveChangesAsync call.
 * SyncAgendaAsync saves nothing itself, so its agenda changes are committed by the caller's save.
 * Once DependencyOverrideReason is set, later status changes skip the blocker check for that task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CytaVex.Agenda;
using CytaVex.Carriers;
using CytaVex.Domain;
using CytaVex.Projects;
using CytaVex.Authorization;
using CytaVex.Authorization.Users;
using CytaVex.Lists;
using CytaVex.Purchases;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

/// <summary>Suivi de chantier — RG-2 : l'avancement global est la moyenne pondérée de ses phases.</summary>
public partial class ConstructionAppService : AppServiceBase, IConstructionAppService
{
    /// <summary>
    /// Default order is Status, then higher Priority first, then earliest EndDate, with undated
    /// tasks last through DateTime.MaxValue; it is written once for queries and once for in-memory
    /// rows, and the two must stay identical.
    /// </summary>
    private static readonly SortKeyMap<ConstructionTask> Order = SortKeyMap<ConstructionTask>
        .KeyedBy("Queue", task => task.Id)
        .AddDefaultOrder(query => query.OrderBy(task => task.Status)
            .ThenByDescending(task => task.Priority)
            .ThenBy(task => task.EndDate ?? DateTime.MaxValue),
            rows => rows.OrderBy(task => task.Status)
            .ThenByDescending(task => task.Priority)
            .ThenBy(task => task.EndDate ?? DateTime.MaxValue))
        .Add("Title", task => task.Title)
        .Add("Phase", task => task.Phase.Name)
        .AddNullsLast("Period", task => task.StartDate)
        .Add("Status", task => task.Status);

    /// <summary>Override d'une tâche bloquée (RG-1) : trace du motif + passage en cours.</summary>
    public async Task ForceStartAsync(Guid taskId, string reason)
    {
        // The reason is checked before any database read, so a blank reason fails without loading
        // the task.
        if (string.IsNullOrWhiteSpace(reason))
            throw new AppException("TaskOverrideNeedsReason");

        var task = await _tasks.GetAll().FirstOrDefaultAsync(t => t.Id == taskId)
            ?? throw new AppException("Tâche introuvable.");

        if (task.Status == ConstructionTaskStatus.Done)
            throw new AppException("Une tâche faite est immuable (RG-3).");

        // A forced start is refused when nothing blocks the task, so the override trail is only
        // written when a blocker was really bypassed.
        var blockers = await OpenBlockersAsync(taskId);
        if (blockers.Count == 0)
            throw new AppException("TaskNotBlocked");

        // The blockers stay open; the override fields written here are what later let
        // SetTaskStatusAsync skip its blocker check.
        task.Status = ConstructionTaskStatus.InProgress;
        task.DependencyOverrideReason = reason.Trim();
        task.DependencyOverrideAt = DateTime.Now;
        task.DependencyOverrideBy = CurrentUser.UserName;
        // Syncing before the save puts the agenda change and the task change into the same commit.
        await SyncAgendaAsync(task);
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>Bloqueurs ouverts d'une tâche (ni faits ni annulés).</summary>
    private async Task<List<ConstructionTask>> OpenBlockersAsync(Guid taskId)
    {
        // Collects the ids of the tasks this one waits on.
        var ids = await _dependencies.GetAll()
            .AsNoTracking()
            .Where(d => d.TaskId == taskId)
            .Select(d => d.BlockedByTaskId)
            .ToListAsync();
        // Returning early skips a second query when the task has no dependencies.
        if (ids.Count == 0)
            return [];

        // Done or Cancelled blockers no longer count, so a task whose blockers were all cancelled
        // is free to start.
        return await _tasks.GetAll()
            .AsNoTracking()
            .Where(t => ids.Contains(t.Id)
                        && t.Status != ConstructionTaskStatus.Done
                        && t.Status != ConstructionTaskStatus.Cancelled)
            .ToListAsync();
    }

    /// <summary>
    /// Change le statut d'une tâche. Annuler exige un motif ; la tâche faite ou
    /// annulée retire son entrée d'agenda.
    /// </summary>
    public async Task SetTaskStatusAsync(Guid id, ConstructionTaskStatus status, string reason = null)
    {
        var task = await _tasks.GetAll().FirstOrDefaultAsync(t => t.Id == id)
            ?? throw new AppException("Tâche introuvable.");

        if (task.Status == ConstructionTaskStatus.Done)
            throw new AppException("Une tâche faite est immuable (RG-3).");

        // A reason is required only for Cancelled; for any other status it is ignored.
        if (status == ConstructionTaskStatus.Cancelled && string.IsNullOrWhiteSpace(reason))
            throw new AppException("L'annulation d'une tâche porte un motif (RG-3).");

        // RG-1 : démarrer ou terminer une tâche attend la fin de ses bloqueurs — sauf si un
        // override en a laissé la trace (startée telle quelle, bloqueurs restés ouverts).
        if (status is ConstructionTaskStatus.InProgress or ConstructionTaskStatus.Done
            && task.DependencyOverrideReason == null)
        {
            // For example, open blockers titled "Dalle" and "Murs" give a message listing "Dalle,
            // Murs".
            var blockers = await OpenBlockersAsync(id);
            if (blockers.Count > 0)
                throw new AppException("Cette tâche attend "
                    + string.Join(", ", blockers.Select(t => t.Title))
                    + " : terminez-la, ou démarrez celle-ci malgré tout en donnant le motif.");
        }

        task.Status = status;
        // Moving a task out of Cancelled clears its old reason.
        task.CancelReason = status == ConstructionTaskStatus.Cancelled ? reason.Trim() : null;

        // Reads as (Done or Cancelled) and an agenda id is present; a move to InProgress here does
        // not resync the agenda.
        if (status is ConstructionTaskStatus.Done or ConstructionTaskStatus.Cancelled
            && task.AgendaEntryId is { } agendaId)
        {
            var agenda = await _agendas.GetAll().FirstOrDefaultAsync(a => a.Id == agendaId);
            if (agenda != null)
                await _agendas.DeleteAsync(agenda);
            // The id is cleared even when the entry was already gone, so no dangling reference is
            // kept.
            task.AgendaEntryId = null;
        }

        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>RG-4 : la tâche miroite son entrée d'agenda (créée, mise à jour ou retirée).</summary>
    private async Task SyncAgendaAsync(ConstructionTask task)
    {
        // Without a start date the task has no agenda slot, and any entry it still points to is
        // removed.
        if (task.StartDate == null)
        {
            if (task.AgendaEntryId is { } orphan)
            {
                var entry = await _agendas.GetAll().FirstOrDefaultAsync(a => a.Id == orphan);
                if (entry != null)
                    await _agendas.DeleteAsync(entry);
                task.AgendaEntryId = null;
            }

            return;
        }

        var begin = task.StartDate.Value;
        // A missing EndDate gives a one-hour slot: a start at 08:00 ends at 09:00.
        var end = task.EndDate ?? begin.AddHours(1);

        Agenda.Agenda agenda = null;
        if (task.AgendaEntryId is { } existing)
            agenda = await _agendas.GetAll().FirstOrDefaultAsync(a => a.Id == existing);

        // Also covers a stored id whose entry no longer exists: a new entry is created and the
        // task's id replaced.
        if (agenda == null)
        {
            // The Id is generated here so the task can reference the entry before anything is
            // saved.
            agenda = new Agenda.Agenda { Id = Guid.NewGuid() };
            await _agendas.InsertAsync(agenda);
            task.AgendaEntryId = agenda.Id;
        }

        // These fields are rewritten on every sync, so the entry follows the task's current dates,
        // title and carrier.
        agenda.BeginTime = begin;
        agenda.EndTime = end;
        agenda.Description = task.Title;
        agenda.AgendaType = AgendaType.Technical;
        agenda.SetCarrier(task.Carrier);
    }

    public async Task<PagedResultDto<ConstructionTaskDto>> GetPagedAsync(PagedConstructionTaskRequestDto input)
    {
        var query = _tasks.GetAll().AsNoTracking().Include(t => t.Phase).AsQueryable();

        // The carrier filter must match both the kind and the id.
        if (input.Carrier is { } carrier)
            query = query.Where(t => t.CarrierType == carrier.Kind && t.CarrierId == carrier.Id);
        if (input.PhaseId is { } phaseId)
            query = query.Where(t => t.PhaseId == phaseId);
        if (input.AssigneeUserId is { } assignee)
            query = query.Where(t => t.AssigneeUserId == assignee);
        if (input.Status is { } status)
            query = query.Where(t => t.Status == status);
        if (!string.IsNullOrWhiteSpace(input.Search))
        {
            // Both sides are lowercased for a case-insensitive match; a null Description is
            // guarded so the Title alone can match.
            var search = input.Search.Trim().ToLower();
            query = query.Where(t => t.Title.ToLower().Contains(search)
                                     || (t.Description != null && t.Description.ToLower().Contains(search)));
        }

        // Counted before Skip and Take, so TotalCount is the whole filtered set, not the page.
        var total = await query.CountAsync();
        var items = await Order.Apply(query, input)
            .Skip(input.SkipCount)
            .Take(input.MaxResultCount)
            .ToListAsync();

        return new PagedResultDto<ConstructionTaskDto>
        {
            TotalCount = total,
            Items = await WithNamesAsync(items)
        };
    }

    /// <summary>Compteur des tâches ouvertes de l'utilisateur courant (Mes à faire).</summary>
    public Task<int> GetOpenCountForCurrentUserAsync()
    {
        // With no session user the id falls back to 0, so only tasks assigned to id 0 are counted.
        var me = AppSession.UserId ?? 0;
        return _tasks.GetAll().AsNoTracking()
            .CountAsync(t => t.AssigneeUserId == me
                             && (t.Status == ConstructionTaskStatus.Todo || t.Status == ConstructionTaskStatus.InProgress));
    }

    /// <summary>Tâches ouvertes de l'utilisateur courant, urgentes d'abord.</summary>
    public async Task<List<ConstructionTaskDto>> GetOpenForCurrentUserAsync()
    {
        var me = AppSession.UserId ?? 0;
        // Same open-task filter as the counter, but capped at 20 with the nearest deadline first,
        // so the count can exceed the list length.
        var tasks = await _tasks.GetAll()
            .AsNoTracking()
            .Include(t => t.Phase)
            .Where(t => t.AssigneeUserId == me
                        && (t.Status == ConstructionTaskStatus.Todo
                            || t.Status == ConstructionTaskStatus.InProgress))
            .OrderBy(t => t.EndDate ?? DateTime.MaxValue)
            .Take(20)
            .ToListAsync();

        return await WithNamesAsync(tasks);
    }
}
